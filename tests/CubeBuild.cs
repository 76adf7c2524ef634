using System;
using System.Reflection;
using GALVOTIA.Agent;
using GALVOTIA.Scene;
using GALVOTIA.Scene.Helpers;
using GALVOTIA.Utils.Scene;
using TMPro;
using Unity.MLAgents.Policies;
using UnityEngine;

namespace GALVOTIA.Tests
{
    /// <summary>
    /// Builds what a cube-agent scene (soccer, dodgeball) holds: rooms under the RoomManager, cube
    /// agents with a rigid body rig and an ability controller, spawn choosers, and sets serialized
    /// fields as the inspector would.
    /// </summary>
    internal static class CubeBuild
    {
        /// <summary>Sets a serialized field (or an auto-property's backing field) of the object or its bases.</summary>
        public static void Set(object target, string name, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
                var field = type.GetField(name, flags) ?? type.GetField($"<{name}>k__BackingField", flags);
                if (field == null) continue;
                field.SetValue(target, value);
                return;
            }
            throw new ArgumentException($"{target.GetType().Name} has no field {name}");
        }

        public static T Get<T>(object target, string name)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (field != null) return (T)field.GetValue(target);
            }
            throw new ArgumentException($"{target.GetType().Name} has no field {name}");
        }

        public static GALVOTIAAgentInfo Info(string agentName)
        {
            var info = ScriptableObject.CreateInstance<GALVOTIAAgentInfo>();
            info.AgentName = agentName;
            info.RigType = RigType.Cube;
            return info;
        }

        /// <summary>A child object at a local position.</summary>
        public static GameObject Child(string name, Transform parent, Vector3 localPosition)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            return go;
        }

        /// <summary>An inactive room object under the manager; the caller activates it when built.</summary>
        public static T Room<T>(RoomManager manager) where T : RoomController
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            go.transform.SetParent(manager.transform, false);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// An inactive 30-second Albert-versus-Kai room under fresh managers, both teams on one reward
        /// profile (an empty one when none is given).
        /// </summary>
        public static T TeamRoom<T>(RewardProfile profile = null) where T : RoomController
        {
            profile ??= ScriptableObject.CreateInstance<RewardProfile>();
            var room = Room<T>(FightPlatesBuild.Managers(false, null, ("Albert", profile), ("Kai", profile)));
            room.MaxTimerTime = 30;
            return room;
        }

        /// <summary>A spawn chooser for one agent type with one small spawn area around the point.</summary>
        public static SpawnChooser Spawn(GALVOTIAAgentInfo info, Transform room, Vector3 localPosition)
        {
            var go = Child("Spawn " + info.AgentName, room, localPosition);
            var chooser = go.AddComponent<SpawnChooser>();
            chooser.GalvotiaAgentInfo = info;
            var area = Child("Area", go.transform, Vector3.zero);
            area.transform.localScale = new Vector3(0.01f, 0.2f, 0.01f);
            area.AddComponent<SpawnArea>();
            chooser.spawnAreas = new[] { area.GetComponent<SpawnArea>() };
            return chooser;
        }

        /// <summary>
        /// A cube agent: controller and behaviour on the root, a rig with a rigid body and a unit box
        /// collider (on the root itself with rigOnRoot, as the dodgeball cubes hold it), and an "Abilities" child holding the ability controller, where the caller adds
        /// abilities and handlers.
        /// </summary>
        public static GALVOTIAAgentController Cube(GALVOTIAAgentInfo info, Transform room, Vector3 localPosition,
            out GameObject abilities, bool rigOnRoot = false)
        {
            var root = Child(info.AgentName, room, localPosition);
            root.AddComponent<BehaviorParameters>();
            var agent = root.AddComponent<GALVOTIAAgentController>();
            agent.AgentInfo = info;

            var rig = rigOnRoot ? root : Child("Rig", root.transform, Vector3.zero);
            rig.AddComponent<Rigidbody>();
            rig.AddComponent<BoxCollider>();
            rig.AddComponent<AgentRigSimple>();

            abilities = Child("Abilities", root.transform, Vector3.zero);
            abilities.AddComponent<AgentAbilityController>();
            return agent;
        }

        /// <summary>A wide ground whose top is at the room's height, tagged and layered as the cube scenes hold it.</summary>
        public static GameObject Ground(Transform room)
        {
            var ground = Child("Ground", room, new Vector3(0, -1f, 0));
            ground.tag = "ground";
            ground.layer = LayerMask.NameToLayer("Ground");
            ground.AddComponent<BoxCollider>().size = new Vector3(40, 1, 40);
            return ground;
        }

        /// <summary>A ground detector trigger under the bottom of a unit cube rig.</summary>
        public static DetectGroundedController Feet(GameObject rig)
        {
            var feet = Child("Ground Detector", rig.transform, new Vector3(0, -0.5f, 0));
            var box = feet.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(0.9f, 0.2f, 0.9f);
            return feet.AddComponent<DetectGroundedController>();
        }

        /// <summary>A ball of radius 0.25 with a rigid body, as the soccer and dodgeball rooms hold it.</summary>
        public static GameObject Ball(Transform room, Vector3 localPosition)
        {
            var ball = Child("Ball", room, localPosition);
            ball.AddComponent<Rigidbody>();
            ball.AddComponent<SphereCollider>().radius = 0.25f;
            return ball;
        }

        /// <summary>What a recording room holds for its end: the default end sequencer, its floor and its start and end cameras.</summary>
        public static RoomCameraHelper EndSequence(RoomController room)
        {
            room.gameObject.AddComponent<DefaultRoomEndSequencer>();
            Child("Floor", room.transform, Vector3.zero).AddComponent<FloorOpener>();
            var cameras = Child("Cameras", room.transform, Vector3.zero).AddComponent<RoomCameraHelper>();
            Set(cameras, "roomStartCameraContainer", Child("Start", cameras.transform, Vector3.zero));
            Set(cameras, "roomEndCameraContainer", Child("End", cameras.transform, Vector3.zero));
            return cameras;
        }

        public static TMP_Text Text(Transform parent) => Child("Text", parent, Vector3.zero).AddComponent<TextMeshProUGUI>();
    }
}
