using System.Reflection;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Video.V010;
using UnityEngine;
using Xunit;

namespace GALVOTIA.Tests
{
    /// <summary>Issue 9: hide and seek (Video/V010, SeekerKillHidersDeathray).</summary>
    public class HideAndSeekTests : SceneTest
    {
        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .SetValue(target, value);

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
            FightPlatesBuild.Managers();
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

        private static GrabAbility Abilities(GALVOTIAAgentController agent, out FreezeAbility freeze)
        {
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
