/*
 * Scene tests for tweened and scripted prop movers, the room camera helper, the agent simulator's
 * mouse grab and the layer-masked instance raycast. Prop builds each prop on an inactive object
 * and lets the caller fill its fields before activation. The tests then advance EngineLoop and
 * check positions, rotations, scales, camera priorities or raycast hits.
 */
using Cinemachine;
using DG.Tweening;
using GALVOTIA.Games.AgentSimulator;
using GALVOTIA.Physic;
using GALVOTIA.Scene.Helpers;
using UnityEngine;
using Xunit;

namespace GALVOTIA.Tests
{
    /// <summary>Tweened props, room cameras, the simulator's grab cheat and the instance casts.</summary>
    public class PropsTests : SceneTest
    {
        /// <summary>A prop as a scene holds it: its component's fields set before it wakes.</summary>
        private static T Prop<T>(System.Action<T> set, Transform parent = null) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            // The object is switched off before the component is added. The set callback therefore
            // runs first, and SetActive(true) then wakes the component with those values.
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            var prop = go.AddComponent<T>();
            set(prop);
            go.SetActive(true);
            return prop;
        }

        [Fact]
        public void BothYoyosOfTheAdvancedMoveKeepRepeatingFromTheirOffsets()
        {
            var yoyo = Prop<AdvancedYoyoMove>(p =>
            {
                p.easeType1 = p.easeType2 = Ease.Linear;
                p.to = new Vector2(1f, 2f);
                p.duration2 = 2f;
                p.delay1 = 0.5f;
            });
            EngineLoop.Run(1.25f); // x: 1.75 s into its -1..1 cycle, on its way back
            Assert.InRange(yoyo.transform.position.x, -0.6f, -0.4f);
            // Three seconds have now passed in total. With duration2 of 2 and a linear ease, y is
            // 1 s into its return from 2 towards 0, which gives about 1.
            EngineLoop.Run(1.75f); // y: 3 s into its 0..2 cycle, on its way back
            Assert.InRange(yoyo.transform.position.y, 0.9f, 1.1f);
        }

        [Fact]
        public void ThePendulumSwingsOnlyBelowItsStart()
        {
            var pendulum = Prop<PendulumMove>(p => p.transform.position = new Vector3(0, 5, 0));
            float highest = float.MinValue;
            for (int i = 0; i < 50; i++) // one 0..pi sweep
            {
                EngineLoop.Step(1);
                highest = Mathf.Max(highest, pendulum.transform.position.y);
            }
            // The 0.0001 margin allows for float error. Any real rise above the start would exceed
            // it.
            Assert.True(highest <= 5.0001f, $"rose to {highest}");
        }

        [Fact]
        public void TheYoyoRotateTurnsAboutItsLocalAxisUnderATurnedParent()
        {
            var parent = new GameObject("Turned").transform;
            parent.rotation = Quaternion.Euler(0, 90, 0);
            var rotate = Prop<SimpleYoyoRotate>(p => p.axis = SimpleYoyoRotate.Axis.X, parent);
            EngineLoop.Step(1);
            // The local rotation is expected at −10° about local x, within half a degree, even
            // though the parent is turned 90° about y.
            Assert.True(Quaternion.Angle(Quaternion.Euler(-10, 0, 0), rotate.transform.localRotation) < 0.5f);
        }

        [Fact]
        public void KeepRelativeScaleCancelsOnlyTheParentsScaleUnderATurnedParent()
        {
            var parent = new GameObject("Turned").transform;
            parent.rotation = Quaternion.Euler(0, 90, 0);
            parent.localScale = Vector3.one * 2f;
            var keep = Prop<KeepRelativeScale>(p => p.desiredScale = new Vector3(2, 1, 1), parent);
            EngineLoop.Step(1);
            // Each desired component is divided by the parent's scale of 2: 2/2 = 1 and 1/2 = 0.5.
            // The 90° turn does not swap the axes.
            Assert.Equal(new Vector3(1f, 0.5f, 0.5f), keep.transform.localScale);
        }

        [Fact]
        public void TheCameraGroupWeighsEachAgentAndAnOverlappingBoostRestoresThePriorities()
        {
            var room = new GameObject("Room");
            room.SetActive(false);
            var helper = new GameObject("Cameras").AddComponent<RoomCameraHelper>();
            var start = CubeBuild.Child("Start", helper.transform, Vector3.zero);
            var vcam = start.AddComponent<CinemachineVirtualCamera>();
            CubeBuild.Set(helper, "roomStartCameraContainer", start);
            var agents = new[] { CubeBuild.Cube(CubeBuild.Info("Albert"), room.transform, Vector3.zero, out _) };
            var group = new GameObject("Group").AddComponent<CinemachineTargetGroup>();

            helper.SetVcamToFollowAgentTargetGroup(vcam, group, agents);
            Assert.True(group.m_Targets[0].weight > 0 && group.m_Targets[0].radius > 0);

            helper.EnableStartCameras(true, true, 20);
            EngineLoop.Run(1f);
            // The second call comes a second into the first boost to 20, so the two boosts
            // overlap. Ten seconds later the camera's priority is expected back at 10.
            helper.EnableStartCameras(true, true, 20);
            EngineLoop.Run(10f);
            Assert.Equal(10, vcam.Priority);
        }

        [Fact]
        public void AGrabbedBodysAnchorStaysAtItsHeightWhileDragged()
        {
            var cam = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            cam.transform.position = new Vector3(0, 10, 0);
            var ray = cam.ScreenPointToRay(Input.mousePosition);
            var box = new GameObject("Crate");
            box.AddComponent<Rigidbody>();
            box.AddComponent<BoxCollider>();
            // The crate is placed 4 units along the ray from the mouse position, so the same ray
            // hits it later.
            box.transform.position = ray.GetPoint(4f);
            var room = CubeBuild.Room<OneCubeRoom>(FightPlatesBuild.Managers(false, null, ("Albert", ScriptableObject.CreateInstance<RewardProfile>())));
            var info = CubeBuild.Info("Albert");
            CubeBuild.Spawn(info, room.transform, new Vector3(10, 0, -10));
            CubeBuild.Cube(info, room.transform, new Vector3(10, 0, -10), out _, rigOnRoot: true);
            CubeBuild.Child("Cheats", room.transform, Vector3.zero).AddComponent<AgentSimulatorCheats>();
            room.gameObject.SetActive(true);
            EngineLoop.Step(1);
            // Each key is held for one step and then released, in the listed order.
            foreach (var key in new[] { KeyCode.B, KeyCode.I, KeyCode.G, KeyCode.H, KeyCode.A, KeyCode.N, KeyCode.D })
            {
                Input.SetKey(key, true);
                EngineLoop.Step(1);
                Input.SetKey(key, false);
            }
            Assert.True(Physics.Raycast(ray, out var hit));

            Input.SetMouseButton(0, true);
            EngineLoop.Step(3);
            // Holding the left button for three steps must create exactly one ConfigurableJoint,
            // whose transform is the anchor. Its y is expected at the hit point's height.
            var anchor = Assert.Single(Object.FindObjectsOfType<ConfigurableJoint>()).transform;
            Assert.Equal(hit.point.y, anchor.position.y, 3);
        }

        [Fact]
        public void AnInstanceRaycastHitsOnlyTheMaskedLayers()
        {
            var wall = new GameObject("Wall") { layer = LayerMask.NameToLayer("Walls") };
            wall.AddComponent<BoxCollider>();
            wall.transform.position = new Vector3(0, 0, 2);
            var ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("Ground") };
            ground.AddComponent<BoxCollider>();
            ground.transform.position = new Vector3(0, 0, 5);
            // The wall at z = 2 is nearer along the ray than the ground at z = 5. Only the Ground
            // mask lets the hit land on the farther box.
            EngineLoop.Step(1);

            Assert.True(PhysicsExtensions.RaycastInstance(Vector3.zero, Vector3.forward, out var hit, LayerMask.GetMask("Ground"), 0));
            Assert.Same(ground, hit.collider.gameObject);
        }
    }
}
