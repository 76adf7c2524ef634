using System.Linq;
using System.Reflection;
using DG.Tweening;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Video.V010;
using TMPro;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace GALVOTIA.Tests
{
    /// <summary>Issue 9: hide and seek (Video/V010, SeekerKillHidersDeathray).</summary>
    public class HideAndSeekTests : SceneTest
    {
        private static void Set(object target, string field, object value) => CubeBuild.Set(target, field, value);

        /// <summary>
        /// A hide-and-seek room under the managers, as the V010 scene holds it: three cube hiders
        /// (Albert, Bailey, Calvin) and the seeker Kai, whose rig has eyes and a vision cone, the
        /// barrier, the win panels, and the given reward modules for every agent.
        /// </summary>
        internal static HideAndSeekRoom Round(out GALVOTIAAgentController[] hiders, out GALVOTIAAgentController kai,
            System.Action<GALVOTIAAgentController, GameObject> equip = null, params RewardModule[] modules)
        {
            string[] names = { "Albert", "Bailey", "Calvin", "Kai" };
            var profiles = new (string, RewardProfile)[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                profiles[i] = (names[i], ScriptableObject.CreateInstance<RewardProfile>());
                if (i < modules.Length && modules[i]) profiles[i].Item2.rewardModules.Add(modules[i]);
            }
            var manager = FightPlatesBuild.Managers(false, null, profiles);
            Keyboard.current = new Keyboard(); // the movement heuristics read it
            var room = CubeBuild.Room<HideAndSeekRoom>(manager);
            room.MaxTimerTime = 3;
            CubeBuild.Set(room, "seekerPauseOnStartTimeInSeconds", 1f);
            CubeBuild.Set(room, "winsToWinGame", 2);
            var barrier = CubeBuild.Child("ForceField", room.transform, new Vector3(0, 1, 3));
            barrier.AddComponent<MeshRenderer>();
            CubeBuild.Set(room, "forceFieldVFX", barrier);
            CubeBuild.Set(room, "panelAnimator", CubeBuild.Child("Panel", room.transform, Vector3.zero).AddComponent<Animator>());
            foreach (var who in new[] { "albert", "bailey", "calvin", "kai" })
            {
                CubeBuild.Set(room, who + "WinsText", CubeBuild.Text(room.transform));
                CubeBuild.Set(room, who + "WinsImage", CubeBuild.Child("Bar", room.transform, Vector3.zero).AddComponent<Image>());
            }

            var agents = new GALVOTIAAgentController[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                agents[i] = CubeBuild.Cube(CubeBuild.Info(names[i]), room.transform, new Vector3(3 * i - 4, 0.5f, 0), out var abilities);
                equip?.Invoke(agents[i], abilities);
            }
            kai = agents[3];
            var kaiRig = kai.GetComponentInChildren<AgentRigSimple>(true).gameObject;
            var eyes = CubeBuild.Child("Eyes", kaiRig.transform, new Vector3(0, 0.2f, 0.5f));
            eyes.AddComponent<Animator>();
            eyes.AddComponent<GALVOTIAAgentBodyEyeController>();
            var cone = CubeBuild.Child("Vision", kaiRig.transform, new Vector3(0, 0, 3));
            var coneBox = cone.AddComponent<BoxCollider>();
            coneBox.isTrigger = true;
            coneBox.size = new Vector3(4, 1, 5);
            cone.AddComponent<LineOfSightCone>();
            cone.SetActive(false);

            room.hiderInfos = new[] { agents[0].AgentInfo, agents[1].AgentInfo, agents[2].AgentInfo };
            room.seekerInfos = new[] { kai.AgentInfo };
            hiders = new[] { agents[0], agents[1], agents[2] };
            room.gameObject.SetActive(true);
            return room;
        }

        private static void KillHiders(GALVOTIAAgentController[] hiders)
        {
            foreach (var hider in hiders) hider.KillAgent();
        }

        // Job 1
        [Fact]
        public void ARoundPausesTheSeekerCountsStreaksAndEndsTheGame()
        {
            var room = Round(out var hiders, out var kai);
            EngineLoop.Step(5);
            var kaiRb = kai.GetComponentInChildren<AgentRigSimple>().Rb;
            var eyes = kai.GetComponentInChildren<GALVOTIAAgentBodyEyeController>();
            var cone = kai.GetComponentInChildren<LineOfSightCone>(true);
            Assert.Equal(Phases.AttemptStart, room.CurrentPhase);

            // The seeker waits blind and frozen behind the barrier, then looks.
            Assert.Equal(RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ
                         | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ,
                kaiRb.constraints);
            Assert.False(eyes.enabled);
            Assert.False(cone.gameObject.activeSelf);
            EngineLoop.Run(1.1f);
            Assert.Equal(RigidbodyConstraints.None, kaiRb.constraints);
            Assert.True(eyes.enabled);
            Assert.True(cone.gameObject.activeSelf);

            // Attempt 1: time runs out with Bailey caught after one second; the others survive.
            int attempt = room.AttemptCount;
            hiders[1].KillAgent();
            EngineLoop.Run(2.5f);
            Assert.Equal(attempt + 1, room.AttemptCount);
            Assert.Equal(1, CubeBuild.Get<int>(room, "albertWins"));
            Assert.Equal(0, CubeBuild.Get<int>(room, "baileyWins"));
            Assert.Equal(1, CubeBuild.Get<int>(room, "calvinWins"));
            Assert.InRange(CubeBuild.Get<float[]>(room, "agentSurviveTime")[1], 1.1f, 1.2f); // caught at 1.14 s
            Assert.False(cone.gameObject.activeSelf); // hidden once the attempt is decided

            // Attempts 2 and 3: every hider is caught before time is up; the seeker's streak wins the game.
            EngineLoop.Run(1.5f);
            Assert.False(hiders[0].isDead);
            KillHiders(hiders);
            EngineLoop.Run(0.6f); // the cooldown, then the next attempt
            Assert.Equal(attempt + 2, room.AttemptCount);
            Assert.Equal(1, CubeBuild.Get<int>(room, "kaiWins"));
            Assert.Equal(0, CubeBuild.Get<int>(room, "albertWins")); // a seeker win resets every hider streak
            EngineLoop.Run(1.5f);
            KillHiders(hiders);
            EngineLoop.Run(0.6f);

            Assert.True(CubeBuild.Get<bool>(room, "gameOver"));
            Assert.Equal(2, CubeBuild.Get<int>(room, "kaiWins"));
            Assert.Equal(attempt + 2, room.AttemptCount); // no new attempt once the game is over
            Assert.Same(kai, CubeBuild.Get<GALVOTIAAgentController>(room, "winningAgent"));
            Assert.True(CubeBuild.Get<Animator>(room, "panelAnimator").IsTriggerSet("_GameOver"));
            EngineLoop.Run(8f); // the winner grows for show, then is removed
            Assert.Equal(10f, kai.Rig.transform.localScale.x, 2);
            Assert.True(kai.isDead);
        }

        [Fact]
        public void CalvinsStreakWinsTheGameForCalvin()
        {
            var room = Round(out var hiders, out _);
            EngineLoop.Step(5);
            for (int i = 0; i < 2; i++) // Albert and Bailey caught, Calvin survives the time twice
            {
                hiders[0].KillAgent();
                hiders[1].KillAgent();
                EngineLoop.Run(3.6f);
            }
            Assert.True(CubeBuild.Get<bool>(room, "gameOver"));
            Assert.False(hiders[2].isDead); // crowned, not killed as a loser
            Assert.Equal(0, CubeBuild.Get<int>(room, "baileyWins"));
        }

        [Fact]
        public void TwoStreaksReachingTheTargetTogetherCrownTheFirstHiderOnly()
        {
            var room = Round(out var hiders, out _);
            EngineLoop.Step(5);
            for (int i = 0; i < 2; i++) // Calvin caught, Albert and Bailey survive the time twice
            {
                hiders[2].KillAgent();
                EngineLoop.Run(3.6f);
            }
            Assert.Same(hiders[0], CubeBuild.Get<GALVOTIAAgentController>(room, "winningAgent"));
            Assert.False(hiders[0].isDead);
            Assert.True(hiders[1].isDead);
        }

        [Fact]
        public void AHiderCaughtOnceThenSurvivingIsTimedForTheWholeAttempt()
        {
            var room = Round(out var hiders, out _);
            EngineLoop.Step(5);
            hiders[1].KillAgent(); // Bailey caught at once
            EngineLoop.Run(3.6f);
            hiders[0].KillAgent(); // then the only one to outlast the second attempt
            hiders[2].KillAgent();
            EngineLoop.Run(3.2f);
            Assert.Equal(3f, CubeBuild.Get<float[]>(room, "agentSurviveTime")[1], 1);
        }

        /// <summary>
        /// What each V010 agent carries: movement and grab (its action spec and the interaction trigger in
        /// front that grabbing reads), its handlers and its noise module.
        /// </summary>
        private static void Equip(GALVOTIAAgentController agent, GameObject abilities)
        {
            abilities.AddComponent<CubeMovementAbility>();
            abilities.AddComponent<GrabAbility>();
            agent.GetComponent<BehaviorParameters>().BrainParameters.ActionSpec = new ActionSpec(0, new[] { 3, 2 });
            agent.gameObject.AddComponent<HideAndSeekHandler>();
            var rig = agent.GetComponentInChildren<AgentRigSimple>(true).transform;
            var front = CubeBuild.Child("Interaction Trigger", rig, new Vector3(0, 0, 0.75f));
            front.AddComponent<BoxCollider>().isTrigger = true;
            front.AddComponent<AgentInteractionTrigger>();
            if (agent.AgentName == "Kai")
            {
                agent.gameObject.AddComponent<SeekerHandler>();
                CubeBuild.Child("Ears", rig, Vector3.zero).AddComponent<MovementDetector>();
                return;
            }
            agent.gameObject.AddComponent<HiderHandler>();
            CubeBuild.Child("Noise", rig, Vector3.zero).AddComponent<MovementLevelCalculator>();
            CubeBuild.Child("RayPoints", rig, Vector3.zero).AddComponent<RayPointHandler>();
        }

        // Job 2
        [Fact]
        public void HidersSeeTheSeekerThroughTheirRaysAndTheSeekerSeesWhoIsCaught()
        {
            var room = Round(out var hiders, out var kai, Equip);
            EngineLoop.Run(1.2f);
            var albert = hiders[0];
            // Kai stands four units straight ahead of Albert, facing away from him.
            kai.Rig.transform.position = albert.Rig.transform.position + Vector3.forward * 4;
            hiders[1].KillAgent(); // Bailey
            EngineLoop.Step(1);

            var obs = albert.LastObservations.Observations;
            Assert.Equal(9 + 11 + 7 + 3 + 1 + 1, obs.Count); // room state, Kai, Kai's bearing, who, noise, one ray
            Assert.Equal(new[] { 0f, 0f, 1f }, new[] { obs[15], obs[16], obs[17] }); // Kai straight ahead
            Assert.Equal(4f, obs[18], 3); // distance
            Assert.Equal(-1f, obs[19], 3); // behind Kai: no danger
            Assert.Equal(new[] { 0f, 0.5f, 0.5f, 0f }, new[] { obs[21], obs[22], obs[23], obs[24] }.Select(v => (float)System.Math.Round(v, 3))); // 0 degrees lies between slots 2 and 3
            Assert.Equal(new[] { 1f, 0f, 0f }, new[] { obs[27], obs[28], obs[29] }); // Albert
            Assert.Equal(1f, obs[31]); // a clear ray to Kai

            var seen = kai.LastObservations.Observations;
            Assert.Equal(9 + 3 + 4, seen.Count); // room state, who is caught, the loudest hider's bearing and distance
            Assert.Equal(new[] { 0f, 0f, 1f }, new[] { seen[9], seen[10], seen[11] }); // Albert, Calvin alive; Bailey caught

            // A wall between them blocks the ray.
            var wall = CubeBuild.Child("Wall", room.transform, albert.Rig.transform.position + Vector3.forward * 2);
            wall.AddComponent<BoxCollider>().size = new Vector3(3, 3, 0.2f);
            EngineLoop.Step(1);
            Assert.Equal(0f, albert.LastObservations.Observations[31]);
            Assert.False(albert.GetHandlerOfType<HiderHandler>().bools[0]);
        }

        [Fact]
        public void TheSeekerHearsTheBearingAndDistanceOfTheLoudestHider()
        {
            Round(out var hiders, out var kai, Equip);
            EngineLoop.Run(1.2f);
            var albert = hiders[0].Rig.transform;
            albert.position = kai.Rig.transform.position - Vector3.forward * 4; // straight behind Kai
            EngineLoop.Step(1); // Albert's jump makes him the loudest
            var seen = kai.LastObservations.Observations;
            Assert.Equal(new[] { 0f, 0f, -1f, 4f }, new[] { seen[12], seen[13], seen[14], seen[15] });
        }

        private static HideAndSeekReward Reward(string role)
        {
            var module = ScriptableObject.CreateInstance<HideAndSeekReward>();
            var field = typeof(HideAndSeekReward).GetField("role", BindingFlags.NonPublic | BindingFlags.Instance);
            field.SetValue(module, System.Enum.Parse(field.FieldType, role));
            return module;
        }

        // Job 3
        [Fact]
        public void ASpottedHiderLosesWhatTheSeekerGainsAndAJumpCosts()
        {
            var rewards = new[] { Reward("ALBERT"), Reward("BAILEY"), Reward("CALVIN"), Reward("SEEKER") };
            Round(out var hiders, out var kai, (agent, abilities) =>
            {
                Equip(agent, abilities);
                abilities.AddComponent<JumpAbility>();
                agent.GetComponent<BehaviorParameters>().BrainParameters.ActionSpec = new ActionSpec(0, new[] { 3, 2, 2 });
            }, rewards);
            EngineLoop.Run(1.2f); // the seeker's cone opens after its pause
            var albert = hiders[0];

            // Albert stands inside Kai's cone, in plain sight; Bailey and Calvin stay outside it.
            albert.Rig.transform.position = kai.Rig.transform.position + Vector3.forward * 3;
            EngineLoop.Step(4); // entering, then seen at the end of each step and rewarded at the next
            Assert.Contains("total Spotted: -4\n", albert.GetRewardTotalsString(rewards[0]));
            Assert.Contains("total Spotted: 4\n", kai.GetRewardTotalsString(rewards[3]));
            Assert.DoesNotContain("Spotted", hiders[1].GetRewardTotalsString(rewards[1]));
            for (int i = 0; i < 3; i++) // each hider sees Kai along its clear ray: detected, penalised
                Assert.Contains("total Visual Detection Penalty: -", hiders[i].GetRewardTotalsString(rewards[i]));

            // A jump is paid once, on the step after it.
            var jump = albert.GetComponentInChildren<JumpAbility>();
            albert.isGrounded = true;
            jump.Activate(1);
            EngineLoop.Step(2);
            Assert.Contains("total Jumped: -4\n", albert.GetRewardTotalsString(rewards[0]));
        }

        [Fact]
        public void TheConeDoesNotSpotAHiderBehindAWallByItsGrabTrigger()
        {
            var rewards = new[] { Reward("ALBERT"), Reward("BAILEY"), Reward("CALVIN"), Reward("SEEKER") };
            var room = Round(out var hiders, out var kai, Equip, rewards);
            EngineLoop.Run(1.2f);
            var albert = hiders[0];
            // Albert, facing Kai, is pressed behind a wall past the end of Kai's cone; only his grab trigger reaches into it.
            albert.Rig.transform.SetPositionAndRotation(kai.Rig.transform.position + Vector3.forward * 6.55f, Quaternion.Euler(0, 180, 0));
            var wall = CubeBuild.Child("Wall", room.transform, Vector3.zero);
            wall.transform.position = kai.Rig.transform.position + Vector3.forward * 5.95f;
            wall.AddComponent<BoxCollider>().size = new Vector3(3, 3, 0.2f);
            EngineLoop.Step(4);
            Assert.DoesNotContain("Spotted", albert.GetRewardTotalsString(rewards[0]));
        }

        [Fact]
        public void WithOneHiderLeftTheSeekerIsPaidForClosingInClampedPerStep()
        {
            var rewards = new[] { Reward("ALBERT"), Reward("BAILEY"), Reward("CALVIN"), Reward("SEEKER") };
            Round(out var hiders, out var kai, Equip, rewards);
            EngineLoop.Run(1.2f);
            hiders[1].KillAgent();
            hiders[2].KillAgent(); // Albert is the last hider; the attempt goes on
            EngineLoop.Step(2);

            kai.Rig.transform.position -= Vector3.right * 0.5f; // 0.5 closer: 0.4 per unit
            EngineLoop.Step(2);
            Assert.Contains("total Incremental Toward Last Hider: 0.2", kai.GetRewardTotalsString(rewards[3]));

            kai.Rig.transform.position -= Vector3.right * 3f; // 3 closer pays no more than 0.4
            EngineLoop.Step(2);
            Assert.Contains("total Incremental Toward Last Hider: 0.6", kai.GetRewardTotalsString(rewards[3]));
        }

        [Fact]
        public void TheSeekersConeHoldsWhatLiesWithinHalfItsWidth()
        {
            // A 90-degree cone looking along +z: 40 degrees off axis is in, 50 degrees is out.
            Vector3 at40 = Quaternion.Euler(0, 40, 0) * Vector3.forward * 5f;
            Vector3 at50 = Quaternion.Euler(0, 50, 0) * Vector3.forward * 5f;
            Assert.True(SeekerKillHidersDeathray.IsPositionInCone3D(Vector3.zero, Vector3.forward, 90f, at40));
            Assert.False(SeekerKillHidersDeathray.IsPositionInCone3D(Vector3.zero, Vector3.forward, 90f, at50));

            // High above but straight ahead: out of the 3D cone, in the flattened one.
            Vector3 above = new Vector3(0, 10, 1);
            Assert.False(SeekerKillHidersDeathray.IsPositionInCone3D(Vector3.zero, Vector3.forward, 90f, above));
            Assert.True(SeekerKillHidersDeathray.IsPositionInConeXZ(Vector3.zero, Vector3.forward, 90f, above));
            // A vertical cone has no heading on the floor.
            Assert.False(SeekerKillHidersDeathray.IsPositionInConeXZ(Vector3.zero, Vector3.up, 90f, Vector3.forward));
        }

        [Fact]
        public void TheConeDirectionsFanEvenlyAcrossTwiceTheAngle()
        {
            var deathray = new GameObject("Seeker").AddComponent<SeekerKillHidersDeathray>();
            var dirs = deathray.GetConeDirections(45f);
            Assert.Equal(10, dirs.Length);
            Assert.Equal(90f, Vector3.Angle(dirs[0], dirs[9]), 2);
        }

        [Fact]
        public void MovingRaisesTheNoiseLevelAndStillnessLetsItFall()
        {
            FightPlatesBuild.Managers();
            var meter = new GameObject("Meter").AddComponent<MovementLevelCalculator>();

            for (int i = 0; i < 50; i++) // one second moving 0.1 per step
            {
                meter.transform.position += Vector3.forward * 0.1f;
                EngineLoop.Step(1);
            }
            Assert.Equal(1f, meter.DetectionLevel, 3); // 0.2 every 0.1 s, clamped at the maximum

            EngineLoop.Step(50); // one second still: 0.2 s delay, then 2 per second
            Assert.Equal(0f, meter.DetectionLevel, 3);
        }

        [Fact]
        public void TheDetectorNamesTheLoudestAndTheQuietestAgent()
        {
            var profile = ScriptableObject.CreateInstance<RewardProfile>();
            FightPlatesBuild.Managers(false, null, ("Albert", profile), ("Bailey", profile), ("Kai", profile));
            var albert = FightPlatesBuild.Humanoid("Albert", null, Vector3.zero, out _);
            var bailey = FightPlatesBuild.Humanoid("Bailey", null, Vector3.right * 5, out _);
            var kai = FightPlatesBuild.Humanoid("Kai", null, Vector3.right * -5, out _);
            var albertMeter = new GameObject("Noise").AddComponent<MovementLevelCalculator>();
            albertMeter.transform.SetParent(albert.transform, false);
            new GameObject("Noise").AddComponent<MovementLevelCalculator>().transform.SetParent(bailey.transform, false);
            var detector = new GameObject("Ears").AddComponent<MovementDetector>();
            detector.transform.SetParent(kai.transform, false);
            albert.gameObject.SetActive(true);
            bailey.gameObject.SetActive(true);
            kai.gameObject.SetActive(true);
            EngineLoop.Step(2);

            Assert.Null(detector.GetLoudestAgent()); // nobody has made a sound yet

            albert.transform.position += Vector3.forward;
            EngineLoop.Step(1);

            Assert.Same(albert, detector.GetLoudestAgent());
            Assert.Same(bailey, detector.GetQuietestAgent());
        }

        [Fact]
        public void FreezeLocksTheGrabbedObjectForTheTeamAndItsShadowFollows()
        {
            FightPlatesBuild.Managers();
            Keyboard.current = new Keyboard(); // the grab and freeze heuristics read it
            new GameObject("Sounds").AddComponent<SoundProfile>();
            var roomGo = new GameObject("Room");
            roomGo.SetActive(false);
            var room = roomGo.AddComponent<HideAndSeekRoom>();
            var frozenMesh = new GameObject("FrozenMesh");
            frozenMesh.AddComponent<MeshFilter>();
            frozenMesh.AddComponent<MeshRenderer>();
            new GameObject("ForceField").transform.SetParent(frozenMesh.transform, false);
            var lockSprite = new GameObject("Lock");
            lockSprite.AddComponent<MeshRenderer>();
            lockSprite.AddComponent<ProjectShadow>();
            room.frozenMeshPrefab = frozenMesh;
            room.lockSpritePrefab = lockSprite;

            var floor = new GameObject("Floor");
            floor.transform.SetParent(roomGo.transform, false);
            floor.AddComponent<BoxCollider>().size = new Vector3(20, 1, 20);
            var box = new GameObject("Box");
            box.transform.SetParent(roomGo.transform, false);
            box.transform.position = new Vector3(2, 3, 0);
            box.AddComponent<MeshFilter>();
            box.AddComponent<BoxCollider>();
            var body = box.AddComponent<Rigidbody>();
            var grabbable = box.AddComponent<Grabbable>();
            var freezable = box.AddComponent<FreezableObject>();

            var albert = FightPlatesBuild.Humanoid("Albert", roomGo.transform, Vector3.zero, out _);
            var kai = FightPlatesBuild.Humanoid("Kai", roomGo.transform, Vector3.right * -5, out _);
            var albertGrab = Abilities(albert, out var albertFreeze);
            var kaiGrab = Abilities(kai, out var kaiFreeze);
            room.hiderInfos = new[] { albert.AgentInfo };
            room.seekerInfos = new[] { kai.AgentInfo };
            roomGo.SetActive(true);
            albert.gameObject.SetActive(true);
            kai.gameObject.SetActive(true);
            EngineLoop.Step(2);

            albertGrab.grabbedObject = grabbable;
            albertFreeze.Activate(1); // FREEZE
            Assert.True(freezable.IsFrozen);
            Assert.True(body.isKinematic);
            Assert.Same(albert, freezable.LastAgentToFreeze);
            Assert.Null(albertGrab.grabbedObject); // dropped once frozen

            kaiGrab.grabbedObject = grabbable;
            kaiFreeze.Activate(2); // UNFREEZE refused: the lock belongs to the other team
            Assert.True(freezable.IsFrozen);

            albertGrab.grabbedObject = grabbable;
            albertFreeze.Activate(2);
            Assert.False(freezable.IsFrozen);
            Assert.False(body.isKinematic);

            // The lock's shadow sits on the floor under the box and follows it.
            var shadow = box.GetComponentInChildren<ProjectShadow>(true);
            shadow.gameObject.SetActive(true);
            box.transform.position = new Vector3(-3, 3, 1);
            EngineLoop.Step(1);
            Assert.Equal(-3f, shadow.transform.position.x, 3);
            Assert.Equal(1f, shadow.transform.position.z, 3);
            Assert.Equal(0.51f, shadow.transform.position.y, 2);
        }

        /// <summary>Grab and freeze, with their action spec and the interaction trigger grabbing reads.</summary>
        private static GrabAbility Abilities(GALVOTIAAgentController agent, out FreezeAbility freeze)
        {
            agent.GetComponent<BehaviorParameters>().BrainParameters.ActionSpec = new ActionSpec(0, new[] { 2, 3 });
            var hand = CubeBuild.Child("Interaction Trigger", agent.GetComponentInChildren<GALVOTIA.Agent.Humanoid.AgentRigHumanoid>(true).transform, Vector3.zero);
            hand.AddComponent<BoxCollider>().isTrigger = true;
            hand.AddComponent<AgentInteractionTrigger>();
            var abilities = agent.GetComponentInChildren<AgentAbilityController>(true).transform;
            var grabGo = new GameObject("Grab");
            grabGo.transform.SetParent(abilities, false);
            var grab = grabGo.AddComponent<GrabAbility>();
            var freezeGo = new GameObject("Freeze");
            freezeGo.transform.SetParent(abilities, false);
            freeze = freezeGo.AddComponent<FreezeAbility>();
            return grab;
        }
    }
}
