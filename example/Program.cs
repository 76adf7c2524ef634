/*
 * Builds one cube room in code, wakes it in a single activation, then drives it with a held key
 * and prints its progress. Every object is created under the inactive Managers object, so no
 * component runs before the floor, target, spawn, agent and abilities all exist. Phase events and
 * a line per second report the attempt count and position, and the reward totals close the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Utils.Scene;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using UnityEngine;

/// <summary>
/// Does what a scene holds for one cube room: a RoomManager, a RewardManager with the agent's reward
/// profile, a OneCubeRoom with a floor, one target and a spawn, and one cube agent with its rig, ability
/// controller, movement, rotation and jump abilities, a ground check, the body hidden on death and a handler. Then holds W, steps the loop
/// through a few attempts and prints the phases, the attempt count, the position and the rewards.
/// </summary>
public static class Program
{
    public static void Main()
    {
        // A fixed seed makes Random-based choices repeat from run to run.
        UnityEngine.Random.InitState(15);

        var managers = new GameObject("Managers");
        // Inactive from the start, so Unity defers Awake and OnEnable of everything below it until
        // Managers is activated at the end.
        managers.SetActive(false);
        var roomManager = managers.AddComponent<RoomManager>();
        var rewardManager = managers.AddComponent<RewardManager>();
        var profile = ScriptableObject.CreateInstance<RewardProfile>();
        profile.rewardModules.Add(ScriptableObject.CreateInstance<MazeRewards>());
        rewardManager.rewardProfiles.Add(new RewardManager.AgentRewardProfile { agentName = "Albert", rewardProfile = profile });

        var roomGo = Child("OneCubeRoom", managers.transform, Vector3.zero);
        roomGo.SetActive(false);
        var room = roomGo.AddComponent<OneCubeRoom>();
        // With a two-second limit, the six seconds run below outlast a single attempt.
        room.MaxTimerTime = 2f;
        var target = Child("Target", roomGo.transform, new Vector3(0f, 0f, 6f));
        // SetField looks the field up on OneCubeRoom's base type, since reflection on the derived
        // type does not return a base class's private fields.
        SetField(room, "targets", new[] { new Target { transform = target.transform } }.ToList());

        var floor = Child("Floor", roomGo.transform, new Vector3(0f, -1f, 0f));
        floor.transform.localScale = new Vector3(30f, 1f, 30f);
        floor.AddComponent<BoxCollider>();
        floor.tag = "ground";
        floor.layer = LayerMask.NameToLayer("Ground");

        var info = ScriptableObject.CreateInstance<GALVOTIAAgentInfo>();
        info.AgentName = "Albert";
        info.RigType = RigType.Cube;
        var spawn = Child("Spawn", roomGo.transform, Vector3.zero).AddComponent<SpawnChooser>();
        spawn.GalvotiaAgentInfo = info;
        spawn.spawnAreas = new[] { Child("Area", spawn.transform, Vector3.zero).AddComponent<SpawnArea>() };

        var agentGo = Child("Albert", roomGo.transform, Vector3.zero);
        // Zero continuous actions and three discrete branches of sizes 3, 3 and 2; the Agent sizes
        // its action buffer from this spec.
        agentGo.AddComponent<BehaviorParameters>().BrainParameters.ActionSpec = new ActionSpec(0, new[] { 3, 3, 2 });
        var agent = agentGo.AddComponent<GALVOTIAAgentController>();
        agent.AgentInfo = info;
        agentGo.AddComponent<Rigidbody>();
        agentGo.AddComponent<BoxCollider>();
        agentGo.AddComponent<AgentRigSimple>();
        agentGo.AddComponent<MazeHandler>();
        var groundCheck = Child("GroundCheck", agentGo.transform, new Vector3(0f, -0.5f, 0f));
        groundCheck.transform.localScale = new Vector3(0.9f, 0.2f, 0.9f);
        // A trigger at the bottom face of the unit body and slightly narrower than it, so it
        // overlaps only the floor beneath.
        groundCheck.AddComponent<BoxCollider>().isTrigger = true;
        groundCheck.AddComponent<DetectGroundedController>();
        var explode = agentGo.AddComponent<ExplodeController>();
        explode.agentPartsToHide = new List<GameObject> { groundCheck };
        explode.allDebris = Child("Debris", agentGo.transform, Vector3.zero);
        var abilities = Child("Abilities", agentGo.transform, Vector3.zero);
        abilities.AddComponent<AgentAbilityController>();
        abilities.AddComponent<CubeMovementAbility>();
        abilities.AddComponent<CubeRotateAbility>();
        abilities.AddComponent<JumpAbility>();

        // Prints the time, phase, attempt and position whenever any Phases value is published.
        foreach (Phases phase in Enum.GetValues(typeof(Phases)))
            PhasePublisher.Subscribe(phase, args =>
                Console.WriteLine($"t={Time.time,5:0.00}s  {args.Phase,-15} attempt {room.AttemptCount}  position {agentGo.transform.position}"), false);

        // W is held before activation, so the first step already sees it down.
        Input.SetKey(KeyCode.W, true);
        roomGo.SetActive(true);
        // roomGo was switched back on first, so activating Managers wakes the managers, room and
        // agent together.
        managers.SetActive(true);

        for (int second = 1; second <= 6; second++)
        {
            // Each pass advances one simulated second, so the six passes cover six seconds.
            EngineLoop.Run(1f);
            Console.WriteLine($"t={Time.time,5:0.00}s  attempt {room.AttemptCount}  position {agentGo.transform.position}  reward {agent.GetCumulativeReward():0.00}");
        }
        Console.Write(agent.GetRewardTotalsString());
    }

    private static GameObject Child(string name, Transform parent, Vector3 localPosition)
    {
        var go = new GameObject(name);
        // worldPositionStays false keeps the local transform, so the next line places the object
        // relative to its parent.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    /// <summary>Sets a private serialized field, as the scene's deserializer does.</summary>
    private static void SetField(object target, string name, object value) =>
        target.GetType().BaseType.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
