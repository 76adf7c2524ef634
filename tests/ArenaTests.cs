/*
 * Builds arena components in code, advances the engine with EngineLoop.Step (a number of frames)
 * or EngineLoop.Run (seconds of simulated time), and asserts on the state that results. The tests
 * cover throwers, projectiles, prop and walk sounds, benchmark timers, video config collection,
 * room start triggers, pressure plates, the dynamic floor, the wind pool, camera culling, the
 * object pooler and the simulator keys. The helpers CubeRoom, Sounds, Plate, DynamicFloor and
 * WindShooter build shared fixtures. CubeRoom returns its room inactive, so each test adds
 * components and moves objects first, then calls SetActive(true), then steps. Components added to
 * already-active objects get their Start on the first step.
 */
using System.Linq;
using Cinemachine;
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Dev;
using GALVOTIA.Games.AgentSimulator;
using GALVOTIA.Scene;
using GALVOTIA.Scene.Entities;
using GALVOTIA.Tools;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using UnityEngine;
using Xunit;

namespace GALVOTIA.Tests
{
    /// <summary>Area 13: fall from sky, props, sound and tools, built as a scene would hold them.</summary>
    public class ArenaTests : SceneTest
    {
        /// <summary>
        /// Forwards to CubeBuild.Set, so a test can assign a component field by its string name. It
        /// is used for fields such as shouldFireTest, endRoomOnPress, isDynamic and tmp, which the
        /// tests set by name rather than through member access.
        /// </summary>
        private static void Set(object target, string field, object value) => CubeBuild.Set(target, field, value);

        /// <summary>
        /// The thrower sits at height 10. After the throw, the prop must no longer be kinematic,
        /// must move at 15 units/s, and must lie within 1.001 units of the point half a unit above
        /// the thrower. The extra 0.001 gives float slack on a one-unit bound.
        /// </summary>
        [Fact]
        public void NewObjectThrowerThrowsTheBodyAtItsSpeedFromItsDisc()
        {
            var thrower = new GameObject("Thrower").AddComponent<NewObjectThrower>();
            thrower.transform.position = new Vector3(0, 10, 0);
            var rb = new GameObject("Prop").AddComponent<Rigidbody>();
            rb.isKinematic = true;

            thrower.MoveAndThrow(rb);

            Assert.False(rb.isKinematic);
            Assert.Equal(15f, rb.linearVelocity.magnitude, 3);
            Assert.InRange(Vector3.Distance(rb.position, new Vector3(0, 10.5f, 0)), 0f, 1.001f);
            // One simulated frame after the throw, the body must still have a nonzero velocity
            // once the engine has integrated it.
            EngineLoop.Step(1);
            Assert.NotEqual(Vector3.zero, rb.linearVelocity);
        }

        /// <summary>
        /// The bullet object serves as the prefab. It carries its own Projectile, so the test has
        /// to tell that one apart from the fired copy.
        /// </summary>
        [Fact]
        public void LaserBlastFiresAProjectileThatFliesToItsTarget()
        {
            var bullet = new GameObject("Bullet");
            bullet.AddComponent<Projectile>();
            var target = new GameObject("Target");
            target.transform.position = new Vector3(0, 0, 4);
            var gun = new GameObject("Gun").AddComponent<LaserBlast>();
            gun.bulletPrefab = bullet;
            gun.testTarget = target;
            Set(gun, "shouldFireTest", true);
            bullet.transform.position = new Vector3(100, 0, 0); // the prefab, never fired itself

            EngineLoop.Step(1); // Start fires at the test target
            // The predicate leaves out the prefab's own Projectile, so exactly one spawned copy
            // must exist after the first step.
            var fired = Assert.Single(Object.FindObjectsOfType<Projectile>(), p => p.gameObject != bullet);
            EngineLoop.Step(25); // 20 units/s for half a second covers the 4 units

            // Exact equality means the copy ends on the target rather than short of it or past it.
            Assert.Equal(target.transform.position, fired.transform.position);
            // The prefab must keep its (100, 0, 0) position, so firing has to spawn a copy rather
            // than move the template.
            Assert.Equal(new Vector3(100, 0, 0), bullet.transform.position);
        }

        /// <summary>
        /// The girder and the wall both sit at the origin with overlapping box colliders, so the
        /// first step brings them into contact. Metal type selects profile.metalHit, which must
        /// play once with a pitch between 0.8 and 1.
        /// </summary>
        [Fact]
        public void PropHitPlaysItsSoundWithARandomPitch()
        {
            var sounds = new GameObject("Sounds");
            var profile = sounds.AddComponent<SoundProfile>();
            profile.metalHit = sounds.AddComponent<AudioSource>();

            var prop = new GameObject("Girder");
            prop.AddComponent<Rigidbody>();
            prop.AddComponent<BoxCollider>();
            prop.AddComponent<PropPlayAudioFight>().propType = PropPlayAudioFight.PropType.Metal;
            var wall = new GameObject("Wall");
            wall.AddComponent<BoxCollider>();

            EngineLoop.Step(1);

            Assert.Equal(1, profile.metalHit.PlayCount);
            Assert.InRange(profile.metalHit.pitch, 0.8f, 1f);
        }

        /// <summary>
        /// This uses the same overlap as the metal case, but the prop's body is kinematic, so
        /// cupcakeHit must not play at all.
        /// </summary>
        [Fact]
        public void KinematicPropStaysSilent()
        {
            var sounds = new GameObject("Sounds");
            var profile = sounds.AddComponent<SoundProfile>();
            profile.cupcakeHit = sounds.AddComponent<AudioSource>();
            var prop = new GameObject("Cupcake");
            prop.AddComponent<Rigidbody>().isKinematic = true;
            prop.AddComponent<BoxCollider>();
            prop.AddComponent<PropPlayAudioFight>().propType = PropPlayAudioFight.PropType.Cupcake;
            new GameObject("Wall").AddComponent<BoxCollider>();

            EngineLoop.Step(1);

            Assert.Equal(0, profile.cupcakeHit.PlayCount);
        }

        [Fact]
        public void BenchmarkCountsTheFramesBetweenStartAndStop()
        {
            Benchmark.StartTimer("load");
            EngineLoop.Step(5);
            var result = Benchmark.StopTimer("load", false);

            // Only a positive frame count is required. After stopping, the timer must no longer
            // report running, and its stored completed frames must equal what StopTimer returned.
            Assert.True(result.frames > 0);
            Assert.False(Benchmark.IsTimerRunning("load"));
            Assert.Equal(result.frames, Benchmark.GetCompletedFrames("load"));
        }

        /// <summary>
        /// Five steps run between StartTimer and StopTimer for "Items". GetAverage over that single
        /// run must report exactly 5 frames.
        /// </summary>
        [Fact]
        public void StatisticsOfABenchmarkWhoseNameHoldsMsReadItsRuns()
        {
            Benchmark.StartTimer("Items");
            EngineLoop.Step(3);
            Benchmark.StopTimer("Items", false);

            Assert.Equal(3, Benchmark.GetAverage("Items").frames);
        }

        /// <summary>
        /// Stopping a name that has no running timer returns a zeroed result, in both frames and
        /// milliseconds, rather than failing.
        /// </summary>
        [Fact]
        public void StoppingATimerThatNeverStartedGivesZero()
        {
            var result = Benchmark.StopTimer("never", false);
            Assert.Equal(0, result.frames);
            Assert.Equal(0f, result.milliseconds);
        }

        /// <summary>
        /// The test expects exactly one VideoConfig entry in the "AI" category during the first
        /// step. That entry must be TrainingResetter's shouldRandomizeSidelineObjects field, and it
        /// must keep a reference to the very component instance it came from.
        /// </summary>
        [Fact]
        public void VideoConfigManagerCollectsTheVideoConfigFieldsAtStart()
        {
            var room = new GameObject("Room");
            var resetter = room.AddComponent<TrainingResetter>();
            var manager = new GameObject("Config").AddComponent<VideoConfigManager>();

            EngineLoop.Step(1);

            var entry = Assert.Single(manager.Configs["AI"]);
            Assert.Equal("shouldRandomizeSidelineObjects", entry.FieldName);
            Assert.Same(resetter, entry.Component);
        }

        /// <summary>
        /// This behaviour exists only for the test. Its level field is marked VideoConfig in the
        /// "Shared" category, with the attribute's second argument set to true, which the following
        /// test treats as a global setting.
        /// </summary>
        private class SharedSetting : MonoBehaviour
        {
            [VideoConfig("Shared", true)] public int level;
        }

        /// <summary>
        /// The two instances hold 3 and 7. Both must be tracked in creation order, and both must
        /// end at 3, the value of the first one collected.
        /// </summary>
        [Fact]
        public void VideoConfigManagerTracksEveryComponentOfAGlobalSettingAtTheFirstValue()
        {
            var first = new GameObject("First").AddComponent<SharedSetting>();
            first.level = 3;
            var second = new GameObject("Second").AddComponent<SharedSetting>();
            second.level = 7;
            var manager = new GameObject("Config").AddComponent<VideoConfigManager>();
            EngineLoop.Step(1);

            Assert.Equal(new Object[] { first, second }, manager.Configs["Shared"].Select(c => c.Component));
            Assert.Equal(3, first.level);
            Assert.Equal(3, second.level);
        }

        /// <summary>
        /// CubeRoom sets MaxTimerTime to 30. The manager must find that field on the room's base
        /// class under "Room" and read 30 from it. The room is activated only after the manager has
        /// been added.
        /// </summary>
        [Fact]
        public void VideoConfigManagerCollectsTheRoomTimerOfTheRoomBaseClass()
        {
            var room = CubeRoom(out _, out _);
            var manager = new GameObject("Config").AddComponent<VideoConfigManager>();
            room.gameObject.SetActive(true);
            EngineLoop.Step(1);

            var entry = Assert.Single(manager.Configs["Room"]);
            Assert.Same(room, entry.Component);
            Assert.Equal(30f, entry.Value);
        }

        [Fact]
        public void WhileRecordingAnAgentEnteringAWaitingRoomsTriggerStartsIt()
        {
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            // Recording is on, and Albert and Kai share one reward profile. Each room gets its own
            // spawn and cube for its agent.
            var manager = FightPlatesBuild.Managers(true, null, ("Albert", profile), ("Kai", profile));
            var recorded = CubeBuild.Room<OneCubeRoom>(manager);
            var waiting = CubeBuild.Room<OneCubeRoom>(manager);
            foreach (var (room, info) in new[] { (recorded, CubeBuild.Info("Albert")), (waiting, CubeBuild.Info("Kai")) })
            {
                CubeBuild.Spawn(info, room.transform, Vector3.zero);
                // The agent cube is placed on the Agent layer.
                CubeBuild.Cube(info, room.transform, Vector3.zero, out _, rigOnRoot: true).gameObject.layer = LayerMask.NameToLayer("Agent");
            }
            // The waiting room moves to z 20. Its module sits at the room's origin, so the trigger
            // 10 units behind it lies at world z 10, away from the recorded room at the origin.
            waiting.transform.position = new Vector3(0, 0, 20);
            var module = CubeBuild.Child("Start Trigger", waiting.transform, Vector3.zero).AddComponent<StartRoomOnTriggerEnterModule>();
            // Regardless: it need not wait for the recording room to end.
            Set(module, "startRequisite", System.Enum.Parse(module.GetType().GetNestedType("StartRequisite", System.Reflection.BindingFlags.NonPublic), "Regardless"));
            // The trigger is a trigger collider carrying StartRoomOnTriggerEnter, parented under
            // the module.
            var trigger = CubeBuild.Child("Trigger", module.transform, new Vector3(0, 0, -10));
            trigger.AddComponent<BoxCollider>().isTrigger = true;
            trigger.AddComponent<StartRoomOnTriggerEnter>();
            recorded.gameObject.SetActive(true);
            waiting.gameObject.SetActive(true);
            EngineLoop.Step(5);
            // Five steps with nothing entering the trigger must leave the waiting room unstarted.
            Assert.Equal(Phases.RoomNotStarted, waiting.CurrentPhase);

            trigger.transform.position = recorded.transform.position; // Albert walks into the next room
            EngineLoop.Step(2);

            // Two steps after the trigger overlaps Albert's room, the waiting room must have moved
            // on to AttemptStart.
            Assert.Equal(Phases.AttemptStart, waiting.CurrentPhase);
        }

        [Fact]
        public void SleepingRigidbodyHoldsItsBodyUntilWoken()
        {
            var prop = new GameObject("Cone");
            var rb = prop.AddComponent<Rigidbody>();
            var sleeping = prop.AddComponent<SleepingRigidbody>();
            // The body gets a forward velocity before any step. With SleepingRigidbody attached,
            // it must still be at the origin after five steps.
            rb.linearVelocity = Vector3.forward;

            EngineLoop.Step(5);
            Assert.Equal(Vector3.zero, prop.transform.position);

            // After WakeUp, the same body must move along positive z within five steps.
            sleeping.WakeUp();
            EngineLoop.Step(5);
            Assert.True(prop.transform.position.z > 0);
        }
        /// <summary>A 30-second one-cube training room with Albert on the ground at its centre, built inactive.</summary>
        private static OneCubeRoom CubeRoom(out GALVOTIAAgentController albert, out GameObject abilities, bool useAudio = false, bool recording = false)
        {
            // The recording flag goes straight to the managers. Albert is the only agent and gets
            // a fresh reward profile.
            var manager = FightPlatesBuild.Managers(recording, null, ("Albert", ScriptableObject.CreateInstance<RewardProfile>()));
            // Audio stays off unless the caller asks for it. Tests that count sound plays pass
            // useAudio true.
            manager.GlobalRecordingSettings.UseAudio = useAudio;
            var room = CubeBuild.Room<OneCubeRoom>(manager);
            // The 30 s timer is the value the Room config test reads. Tests that need quick
            // attempts lower MaxTimerTime after this returns.
            room.MaxTimerTime = 30;
            CubeBuild.Ground(room.transform);
            var info = CubeBuild.Info("Albert");
            CubeBuild.Spawn(info, room.transform, Vector3.zero);
            // The abilities object comes back through out, so a test can add abilities such as
            // CubeRotateAbility before activation. Feet are added to the agent after the cube
            // exists.
            albert = CubeBuild.Cube(info, room.transform, Vector3.zero, out abilities, rigOnRoot: true);
            CubeBuild.Feet(albert.gameObject);
            return room;
        }

        /// <summary>A sound profile with every sound assigned, as the scene's inspector holds it.</summary>
        private static SoundProfile Sounds()
        {
            var go = new GameObject("Sounds");
            var profile = go.AddComponent<SoundProfile>();
            // GetFields without flags returns public fields. Every public AudioSource field gets
            // its own source on this object, so any sound a test checks has a PlayCount to read.
            foreach (var field in typeof(SoundProfile).GetFields().Where(f => f.FieldType == typeof(AudioSource)))
                field.SetValue(profile, go.AddComponent<AudioSource>());
            return profile;
        }

        private static UniversalPressurePlate Plate(Transform room, bool endRoomOnPress)
        {
            var plate = new GameObject("Plate");
            // Parenting with worldPositionStays false puts the plate at the room's origin, where
            // Albert stands. Callers move it away first whenever it must not be pressed at
            // activation.
            plate.transform.SetParent(room, false);
            plate.AddComponent<BoxCollider>().isTrigger = true;
            var universal = plate.AddComponent<UniversalPressurePlate>();
            // An empty list means no tag is ignored.
            universal.tagsToIgnore = new System.Collections.Generic.List<string>();
            Set(universal, "endRoomOnPress", endRoomOnPress);
            return universal;
        }

        [Fact]
        public void AnAgentOnAnEndRoomPlatePressesItEndsTheRoomAndTheAttemptEndReleasesIt()
        {
            // The sound profile is built before the room so that button1 has a source. This room
            // has both audio and recording turned on.
            var sounds = Sounds();
            var room = CubeRoom(out _, out _, useAudio: true, recording: true);
            CubeBuild.EndSequence(room);
            var plate = Plate(room.transform, endRoomOnPress: true);
            // The plate is moved to x 10, away from Albert. Half a second of running must raise no
            // activation.
            plate.transform.position = new Vector3(10, 0, 0);
            int activated = 0, deactivated = 0;
            plate.onPressurePlateActivated.AddListener(() => activated++);
            plate.onPressurePlateDeactivated.AddListener(() => deactivated++);
            room.gameObject.SetActive(true);
            EngineLoop.Run(0.5f);
            Assert.Equal(0, activated);

            plate.transform.position = Vector3.zero; // the agent steps onto it
            EngineLoop.Step(2);

            // Within two steps, the press must fire once, play button1 once and start ending the
            // room. The room must reach AttemptCooldown, by which time the attempt end has fired
            // the deactivate event once.
            Assert.Equal(1, activated);
            Assert.Equal(1, sounds.button1.PlayCount);
            Assert.True(room.PhaseController.IsEndingRoom);
            Assert.Equal(Phases.AttemptCooldown, room.CurrentPhase);
            Assert.Equal(1, deactivated); // the attempt end released it
            // A further 0.6 s must carry the room from cooldown to RoomEnd.
            EngineLoop.Run(0.6f);
            Assert.Equal(Phases.RoomEnd, room.CurrentPhase);
        }

        /// <summary>
        /// Replaces the start coroutine with one that counts its runs and finishes at once.
        /// </summary>
        private class CountingStartSequencer : RoomStartSequencer
        {
            public int Runs;
            protected override System.Collections.Generic.IEnumerator<float> _DoStartRoom() { Runs++; yield break; }
        }

        [Fact]
        public void ARecordingRoomRunsItsStartSequenceWhenItStarts()
        {
            var room = CubeRoom(out _, out _, recording: true);
            var sequencer = room.gameObject.AddComponent<CountingStartSequencer>();
            room.gameObject.SetActive(true);
            EngineLoop.Step(5);

            // Five steps after a recording room activates, it must be in AttemptStart, having run
            // the start sequence exactly once.
            Assert.Equal(Phases.AttemptStart, room.CurrentPhase);
            Assert.Equal(1, sequencer.Runs);
        }

        [Fact]
        public void APlateDisabledAndEnabledAgainStillResetsAtAttemptEnd()
        {
            var room = CubeRoom(out _, out _);
            // A 1 s timer ends the first attempt quickly. The loop further down steps until
            // AttemptCooldown.
            room.MaxTimerTime = 1;
            var plate = Plate(room.transform, endRoomOnPress: false);
            plate.transform.position = new Vector3(10, 0, 0);
            int deactivated = 0;
            plate.onPressurePlateDeactivated.AddListener(() => deactivated++);
            room.gameObject.SetActive(true);
            EngineLoop.Step(2);
            // Toggling the plate off and on before the press checks that its attempt-end reset
            // still fires once after re-enabling.
            plate.gameObject.SetActive(false);
            plate.gameObject.SetActive(true);

            plate.transform.position = Vector3.zero;
            EngineLoop.Step(2);
            Assert.True(plate.IsPressed());
            while (room.CurrentPhase != Phases.AttemptCooldown) EngineLoop.Step();

            Assert.Equal(1, deactivated);
        }

        [Fact]
        public void AnotherBodyLeavingThePlateLeavesItPressedUnderTheAgent()
        {
            // The plate stays at the origin, so Albert presses it from the start. A kinematic
            // crate then enters and leaves it.
            var room = CubeRoom(out _, out _);
            var plate = Plate(room.transform, endRoomOnPress: false);
            int deactivated = 0;
            plate.onPressurePlateDeactivated.AddListener(() => deactivated++);
            room.gameObject.SetActive(true);
            EngineLoop.Step(2);
            var crate = CubeBuild.Child("Crate", room.transform, Vector3.zero);
            crate.AddComponent<BoxCollider>();
            crate.AddComponent<Rigidbody>().isKinematic = true;
            EngineLoop.Step(2);

            crate.transform.position = new Vector3(10, 0, 0);
            EngineLoop.Step(2);

            // With Albert still on the plate, the crate leaving must keep it pressed and raise no
            // deactivate event.
            Assert.True(plate.IsPressed());
            Assert.Equal(0, deactivated);
        }

        [Fact]
        public void APlateWithoutEndRoomOnPressOnlyRaisesItsEvents()
        {
            var room = CubeRoom(out _, out _);
            var plate = Plate(room.transform, endRoomOnPress: false);
            plate.transform.position = new Vector3(10, 0, 0);
            room.gameObject.SetActive(true);
            EngineLoop.Run(0.5f);

            plate.transform.position = Vector3.zero;
            EngineLoop.Step(2);

            // Without endRoomOnPress, a press must leave the room neither ending nor past its
            // first attempt, since AttemptCount stays 0.
            Assert.True(plate.IsPressed());
            Assert.False(room.PhaseController.IsEndingRoom);
            Assert.Equal(0, room.AttemptCount);
        }

        /// <summary>A dynamic floor of four panels under a cube room with a 0.5 s timer, raising two panels from attempt 1; started.</summary>
        private OneCubeRoom DynamicFloor(out FloorPopupPanel[] panels, System.Action<FloorPopupController> configure)
        {
            // A fully assigned SoundProfile is created first. The returned object is not kept.
            Sounds();
            var room = CubeRoom(out _, out _);
            room.MaxTimerTime = 0.5f;
            // The floor sits 5 units below the room and also serves as the container for spawned
            // objects.
            var floor = CubeBuild.Child("Floor", room.transform, new Vector3(0, -5, 0));
            var popup = floor.AddComponent<FloorPopupController>();
            popup.spawnedObjectsContainer = floor;
            Set(popup, "isDynamic", true);
            Set(popup, "OnWhichAttemptToStartRaising", 1);
            Set(popup, "numOfIndividualPanelsToRaise", 2);
            Set(popup, "shouldAnimateFloor", true);
            Set(popup, "timeToRaiseMultiplier", 0.5f);
            // configure runs after the defaults, so each test can override fields before the
            // panels exist.
            configure(popup);
            panels = Enumerable.Range(0, 4).Select(i =>
            {
                // Four raisable panels sit half a unit apart along x, each at local height 0.
                var panel = CubeBuild.Child("Panel", floor.transform, new Vector3(i * 0.5f, 0, 0)).AddComponent<FloorPopupPanel>();
                panel.Raisable = true;
                return panel;
            }).ToArray();
            room.gameObject.SetActive(true);
            return room;
        }

        [Fact]
        public void DynamicFloorRaisesItsPanelsFromTheConfiguredAttempt()
        {
            var room = DynamicFloor(out var panels, popup => Set(popup, "howManyLinesToRaise", 0));

            while (room.CurrentPhase != Phases.AttemptCooldown) EngineLoop.Step();
            // During the first attempt, every panel must stay at local y 0.
            Assert.All(panels, p => Assert.Equal(0f, p.transform.localPosition.y));
            // A 30 s timer keeps the next attempt running through the 1.5 s wait.
            room.MaxTimerTime = 30;

            while (room.CurrentPhase != Phases.AttemptStart) EngineLoop.Step();
            EngineLoop.Run(1.5f);

            // Exactly two of the four panels, matching numOfIndividualPanelsToRaise, must reach at
            // least 1 unit.
            Assert.Equal(2, panels.Count(p => p.transform.localPosition.y >= 1f));
        }

        [Fact]
        public async System.Threading.Tasks.Task DynamicFloorStopsRaisingOnceEveryHeightIsAtItsCap()
        {
            var room = DynamicFloor(out var panels, popup =>
            {
                // Lines of two tiles. The heights array is built through the nested non-public
                // PanelHeights type, with one entry per height.
                Set(popup, "numOfTilesInLine", 2);
                var heightType = typeof(FloorPopupController).GetNestedType("PanelHeights", System.Reflection.BindingFlags.NonPublic);
                var heights = System.Array.CreateInstance(heightType, 2); // one panel each at 1 and 2
                heights.SetValue(System.Activator.CreateInstance(heightType, 1f, 1), 0);
                heights.SetValue(System.Activator.CreateInstance(heightType, 2f, 1), 1);
                Set(popup, "heights", heights);
            });

            // Stepping runs in a separate task that is raced against a 10 s delay. The assertion
            // passes only if the stepping finishes first.
            var raise = System.Threading.Tasks.Task.Run(() =>
            {
                while (room.CurrentPhase != Phases.AttemptCooldown) EngineLoop.Step();
                room.MaxTimerTime = 30;
                while (room.CurrentPhase != Phases.AttemptStart) EngineLoop.Step();
            });
            Assert.Same(raise, await System.Threading.Tasks.Task.WhenAny(raise, System.Threading.Tasks.Task.Delay(10000))); // the raise ends
            EngineLoop.Run(1.5f);

            // Sorted heights of 0, 0, 1 and 2 mean two panels stay down, while the raised pair
            // stops at the caps of 1 and 2.
            Assert.Equal(new[] { 0f, 0f, 1f, 2f }, panels.Select(p => p.transform.localPosition.y).OrderBy(y => y));
        }

        /// <summary>A wind shooter whose pool holds two copies of an inactive prefab with a body.</summary>
        private static WindProjectileShooter WindShooter(out GameObject prefab)
        {
            prefab = new GameObject("WindPlane");
            prefab.AddComponent<Rigidbody>();
            var pool = new GameObject("Pool").AddComponent<WindPoolingSystem>();
            pool.windPlanePrefab = prefab;
            pool.poolSize = 2;
            // The prefab is deactivated only after the pool's fields point at it. The pool holds
            // two copies.
            prefab.SetActive(false);
            return new GameObject("Shooter").AddComponent<WindProjectileShooter>();
        }

        [Fact]
        public void WindShooterFiresPooledProjectilesUpAndReturnsThemAfterTheirLifetime()
        {
            var shooter = WindShooter(out var prefab);
            shooter.transform.position = new Vector3(0, 1, 0);
            shooter.projectileLifetime = 0.5f;
            // One step lets the pool and the shooter start before StartShooting is called.
            EngineLoop.Step(1);

            shooter.StartShooting();
            EngineLoop.Run(1.1f);

            // After 1.1 s there must be exactly one body other than the prefab. Its velocity must
            // be exactly 10 units/s upward, and its position must be above y 2, more than a unit
            // above the shooter at y 1.
            var shot = Assert.Single(Object.FindObjectsOfType<Rigidbody>(), rb => rb.gameObject != prefab);
            Assert.Equal(Vector3.up * 10f, shot.linearVelocity);
            Assert.True(shot.transform.position.y > 2f);
            // With a 0.5 s lifetime, another half second must leave the shot inactive.
            EngineLoop.Run(0.5f);
            Assert.False(shot.gameObject.activeSelf);
        }

        [Fact]
        public void AWindShooterTurnedOffAndOnReturnsItsShotAndShootsAgain()
        {
            var shooter = WindShooter(out var prefab);
            shooter.projectileLifetime = 0.5f;
            EngineLoop.Step(1);
            shooter.StartShooting();
            EngineLoop.Run(1.1f);
            var shot = Assert.Single(Object.FindObjectsOfType<Rigidbody>(), rb => rb.gameObject != prefab);

            // Turning the shooter off and on must not stop the earlier shot from being returned. A
            // fresh StartShooting afterwards must again leave exactly one non-prefab body found.
            shooter.gameObject.SetActive(false);
            EngineLoop.Step(1);
            shooter.gameObject.SetActive(true);
            EngineLoop.Run(0.5f);
            Assert.False(shot.gameObject.activeSelf);
            shooter.StartShooting();
            EngineLoop.Run(1.1f);

            Assert.Single(Object.FindObjectsOfType<Rigidbody>(), rb => rb.gameObject != prefab);
        }

        [Fact]
        public void WindPushesOnlyTheTaggedPlayer()
        {
            var wind = new GameObject("Wind");
            wind.AddComponent<BoxCollider>().isTrigger = true;
            wind.AddComponent<Wind>();
            // Albert carries the "albert" tag, and both bodies overlap the wind trigger at the
            // origin. After three steps only the tagged body may move upward, while the other must
            // stay still.
            var player = new GameObject("Albert") { tag = "albert" };
            var body = player.AddComponent<Rigidbody>();
            player.AddComponent<BoxCollider>();
            var other = new GameObject("Other").AddComponent<Rigidbody>();
            other.gameObject.AddComponent<BoxCollider>();

            EngineLoop.Step(3);

            Assert.True(body.linearVelocity.y > 0);
            Assert.Equal(Vector3.zero, other.linearVelocity);
        }

        [Fact]
        public void ATurningAgentPlaysAWalkSound()
        {
            var sounds = Sounds();
            var room = CubeRoom(out var albert, out var abilities, useAudio: true);
            // This action spec has no continuous actions and one discrete branch with three
            // choices.
            albert.GetComponent<BehaviorParameters>().BrainParameters.ActionSpec = new ActionSpec(0, new[] { 3 });
            // A new keyboard is made the current device before the rotate ability is added.
            UnityEngine.InputSystem.Keyboard.current = new UnityEngine.InputSystem.Keyboard();
            abilities.AddComponent<CubeRotateAbility>();
            room.gameObject.SetActive(true);
            EngineLoop.Run(0.5f);

            // D is held for half a second after the room has already run half a second.
            Input.SetKey(KeyCode.D, true);
            EngineLoop.Run(0.5f);

            // Summed over the four foot sounds, exactly one play must occur.
            Assert.Equal(1, new[] { sounds.footHit1, sounds.footHit2, sounds.footHit3, sounds.footHit4 }.Sum(s => s.PlayCount));
        }

        [Fact]
        public void AttemptCounterShowsEachAttemptNumberWithItsNudge()
        {
            var room = CubeRoom(out _, out _);
            // Half-second attempts, with nudgeAmount set to 1.
            room.MaxTimerTime = 0.5f;
            var counter = CubeBuild.Child("Counter", room.transform, Vector3.zero).AddComponent<AttemptCounter>();
            Set(counter, "tmp", CubeBuild.Text(counter.transform));
            counter.nudgeAmount = 1;
            room.gameObject.SetActive(true);

            while (room.CurrentPhase != Phases.AttemptStart) EngineLoop.Step();
            // The counter must read "1" at the first AttemptStart and "3" at the AttemptStart
            // reached once AttemptCount is 2. After Freeze, it must still read "3" through the
            // next attempt.
            Assert.Equal("1", counter.Read());
            while (room.AttemptCount < 2 || room.CurrentPhase != Phases.AttemptStart) EngineLoop.Step();

            Assert.Equal("3", counter.Read());
            counter.Freeze();
            while (room.AttemptCount < 3 || room.CurrentPhase != Phases.AttemptStart) EngineLoop.Step();
            Assert.Equal("3", counter.Read());
        }

        [Fact]
        public void CameraCullingHidesTheInvisibleWallLayerWhileEnabled()
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            // The mask starts as all layers (~0). After the first step, only the bit for "Walls
            // Invisible ToCam2" may be cleared.
            camera.cullingMask = ~0;
            var culling = new GameObject("Culling").AddComponent<CameraCullingController>();
            int layer = LayerMask.NameToLayer("Walls Invisible ToCam2");

            EngineLoop.Step(1);
            Assert.Equal(~(1 << layer), camera.cullingMask);

            // Disabling must restore the full mask at once, without a step.
            culling.enabled = false;
            Assert.Equal(~0, camera.cullingMask);
        }

        [Fact]
        public void PoolerHandsOutItsInactiveCopiesAndExpandsOnlyWhenAllowed()
        {
            var bullet = new GameObject("Bullet");
            var poolerGo = new GameObject("Pooler");
            // The pooler is created inactive so its fields can be set before it wakes. Activating
            // it then makes the pool.
            poolerGo.SetActive(false);
            var pooler = poolerGo.AddComponent<GALVOTIASimpleObjectPooler>();
            pooler.GameObjectToPool = bullet;
            pooler.PoolSize = 2;
            pooler.PoolCanExpand = false;
            poolerGo.SetActive(true);

            var first = pooler.GetAndMoveGameObject(new Vector3(1, 2, 3), Quaternion.identity);
            var second = pooler.GetAndMoveGameObject(Vector3.zero, Quaternion.identity);

            // Copies take the source's name with an index suffix, so the first is Bullet-0. The
            // first copy is also moved to the requested position, and both handed-out copies are
            // active.
            Assert.Equal("Bullet-0", first.name);
            Assert.Equal(new Vector3(1, 2, 3), first.transform.position);
            Assert.True(first.activeInHierarchy && second.activeInHierarchy);
            // With PoolSize 2 and PoolCanExpand false, a third request gets null from both
            // getters.
            Assert.Null(pooler.GetPooledGameObject());
            Assert.Null(pooler.GetAndMoveGameObject(Vector3.zero, Quaternion.identity));
            // Disabling the pool's copies makes the first copy available again. The source object
            // itself stays active.
            pooler.DisableObjectsInPool();
            Assert.Same(first, pooler.GetPooledGameObject());
            Assert.True(bullet.activeSelf);
        }

        [Fact]
        public void SimulatorKeysSwitchCamerasAndTheCannonCheatThrows()
        {
            // The main camera carries a CinemachineBrain, so the virtual cameras' priorities have
            // a brain to act on.
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>().gameObject.AddComponent<CinemachineBrain>();
            var listener = new GameObject("Keys").AddComponent<AgentSimulatorKeyboardListener>();
            listener.camera1 = new GameObject("Cam1").AddComponent<CinemachineVirtualCamera>();
            listener.camera2 = new GameObject("Cam2").AddComponent<CinemachineVirtualCamera>();
            listener.camera3 = new GameObject("Cam3").AddComponent<CinemachineVirtualCamera>();
            var prefab = new GameObject("Ball");
            prefab.AddComponent<Rigidbody>();
            var room = CubeRoom(out _, out _);
            var cheats = CubeBuild.Child("Cheats", room.transform, Vector3.zero).AddComponent<AgentSimulatorCheats>();
            room.gameObject.SetActive(true);
            Set(cheats, "ThrowPrefab", prefab);
            EngineLoop.Step(1);

            // Pressing 3 must give camera3 priority 10 and leave camera1 at 1.
            Input.SetKey(KeyCode.Alpha3, true);
            EngineLoop.Step(1);
            Assert.Equal(10, listener.camera3.Priority);
            Assert.Equal(1, listener.camera1.Priority);

            Input.SetMouseButton(0, true);
            EngineLoop.Step(1);
            // A click before the cheat word has been typed must spawn no Ball clone.
            Assert.DoesNotContain(Object.FindObjectsOfType<Rigidbody>(), rb => rb.name == "Ball(Clone)"); // no cheat typed yet
            Input.SetMouseButton(0, false);
            // The keys C, A, N, N, O, N are each pressed for one step and then released, spelling
            // CANNON. After that, a click must spawn exactly one Ball clone that is moving.
            foreach (var key in new[] { KeyCode.C, KeyCode.A, KeyCode.N, KeyCode.N, KeyCode.O, KeyCode.N })
            {
                Input.SetKey(key, true);
                EngineLoop.Step(1);
                Input.SetKey(key, false);
            }
            Input.SetMouseButton(0, true);
            EngineLoop.Step(1);

            var thrown = Assert.Single(Object.FindObjectsOfType<Rigidbody>(), rb => rb.name == "Ball(Clone)");
            Assert.NotEqual(Vector3.zero, thrown.linearVelocity);
        }
    }
}
