using System.Reflection;
using GALVOTIA.Dev;
using GALVOTIA.Scene;
using UnityEngine;
using Xunit;

namespace GALVOTIA.Tests
{
    /// <summary>Area 13: fall from sky, props, sound and tools, built as a scene would hold them.</summary>
    public class ArenaTests : SceneTest
    {
        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .SetValue(target, value);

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
            EngineLoop.Step(1);
            Assert.NotEqual(Vector3.zero, rb.linearVelocity);
        }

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
            var fired = Assert.Single(Object.FindObjectsOfType<Projectile>(), p => p.gameObject != bullet);
            EngineLoop.Step(25); // 20 units/s for half a second covers the 4 units

            Assert.Equal(target.transform.position, fired.transform.position);
            Assert.Equal(new Vector3(100, 0, 0), bullet.transform.position);
        }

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

            Assert.True(result.frames > 0);
            Assert.False(Benchmark.IsTimerRunning("load"));
            Assert.Equal(result.frames, Benchmark.GetCompletedFrames("load"));
        }

        [Fact]
        public void StoppingATimerThatNeverStartedGivesZero()
        {
            var result = Benchmark.StopTimer("never", false);
            Assert.Equal(0, result.frames);
            Assert.Equal(0f, result.milliseconds);
        }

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

        [Fact]
        public void SleepingRigidbodyHoldsItsBodyUntilWoken()
        {
            var prop = new GameObject("Cone");
            var rb = prop.AddComponent<Rigidbody>();
            var sleeping = prop.AddComponent<SleepingRigidbody>();
            rb.linearVelocity = Vector3.forward;

            EngineLoop.Step(5);
            Assert.Equal(Vector3.zero, prop.transform.position);

            sleeping.WakeUp();
            EngineLoop.Step(5);
            Assert.True(prop.transform.position.z > 0);
        }
    }
}
