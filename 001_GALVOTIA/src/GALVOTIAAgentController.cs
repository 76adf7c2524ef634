using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Agent.Helpers;
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Modules;
using GALVOTIA.Recording.Replay.Types;
using GALVOTIA.Scene;
using GALVOTIA.Scripts.Utils;
using GALVOTIA.Utils.Signals;
using MEC;
using Sirenix.OdinInspector;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using Unity.MLAgents.Sensors;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The main controller for the GALVOTIA agent, orchestrating abilities, rewards, behaviors, and interactions within the environment.
/// </summary>
public class GALVOTIAAgentController : Agent
{
    /// <summary>
    /// Indicates whether debug mode is enabled for the agent.
    /// </summary>
    public bool debug;

    #region Settings

    [field: Header("Settings")]
    /// <summary>
    /// Information about the agent, such as its name and rig type.
    /// </summary>
    [field: SerializeField]
    public GALVOTIAAgentInfo AgentInfo { get; set; }

    /// <summary>
    /// The name of the agent.
    /// </summary>
    public string AgentName => AgentInfo.AgentName;

    /// <summary>
    /// Indicates whether the agent uses a cube rig type.
    /// </summary>
    public bool IsCube => AgentInfo.RigType == RigType.Cube;

    /// <summary>
    /// Indicates whether the agent is currently disabled.
    /// </summary>
    public bool Disabled => Helper.IsDisabled;

    /// <summary>
    /// Disables the agent for debugging purposes.
    /// </summary>
    public void DebugDisabled() => Helper.DisableAgent();

    /// <summary>
    /// Controls whether the agent's actions are randomized.
    /// Randomized also means, that the model isn't in control, but the random number generator.
    /// </summary>
    public bool Randomized
    {
        get => _randomized;
        set => _randomized = value;
    }

    /// <summary>
    /// Serialized backing field controlling whether this agent gets randomized behavior.
    /// </summary>
    [SerializeField]
    private bool _randomized = false;

    #endregion

    #region TotalReward

    /// <summary>
    /// Indicates whether rewards should be withheld for this agent.
    /// </summary>
    [field: SerializeField]
    public bool StifleReward { get; private set; }

    /// <summary>
    /// The total accumulated reward for this agent.
    /// </summary>
    public float TotalReward { get; private set; }

    /// <summary>
    /// Keyed by the reward module's runtime type name, so two modules of the same class share one
    /// entry and their reports are summed.
    /// </summary>
    private Dictionary<string, RewardReport> totalRewardReports = new();

    /// <summary>
    /// Stores reward reports accumulated during training, keyed by reward module name.
    /// </summary>
    private IReadOnlyDictionary<string, RewardReport> TotalRewardReports => totalRewardReports;

    #endregion

    #region Handlers

    private readonly Dictionary<Type, AgentHandler> handlers = new();

    /// <summary>
    /// Try to get a handler of a certain type on this agent.
    /// </summary>
    public T GetHandlerOfType<T>() where T : AgentHandler
    {
        // Lookup is by exact type; a handler registered under a subclass is not found when asking
        // for its base type.
        return handlers.TryGetValue(typeof(T), out var handler) ? handler as T : null;
    }

    /// <summary>
    /// Try to get a handler of a certain type on this agent.
    /// </summary>
    /// <param name="agentHandler">The handler to return, if one exists</param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public bool TryGetHandlerOfType<T>(out T agentHandler) where T : AgentHandler
    {
        // A true result can still hand back null only if the stored value is not a T, which the
        // exact-type key prevents.
        if (handlers.TryGetValue(typeof(T), out var handler))
        {
            agentHandler = handler as T;
            return true;
        }

        agentHandler = null;
        return false;
    }

    /// <summary>
    /// Registers a custom component with the agent, adding handlers if needed
    /// </summary>
    /// <param name="handler">The handler to register</param>
    /// <returns>True if the handler was added, False if a handler of this type already exists</returns>
    public bool RegisterComponent(AgentHandler handler)
    {
        // The key is the concrete runtime type, so only one handler per concrete class is kept; a
        // second one of that class is refused, not replaced.
        var type = handler.GetType();

        if (!handlers.ContainsKey(type))
        {
            handlers[type] = handler;
            return true;
        }

        return false;
    }


    /// <summary>
    /// Unregisters a custom component with the agent, removing handlers if needed
    /// </summary>
    public void UnregisterComponent<T>() where T : AgentHandler
    {
        // Removes by the generic argument, so it must name the exact concrete type used at
        // registration.
        var type = typeof(T);

        if (handlers.ContainsKey(type))
        {
            handlers.Remove(type);
        }
    }


    /// <summary>
    /// Toggles the reward tracker.
    /// </summary>
    public void ToggleRewardTracker()
    {
        // Throws if rewardIndicator was never assigned.
        rewardIndicator.SetActive(!rewardIndicator.activeSelf);
    }

    /// <summary>
    /// A GameObject that indicates rewards visually.
    /// </summary>
    public GameObject rewardIndicator;

    #endregion

    /// <summary>
    /// Determines whether the agent should add rewards during training.
    /// </summary>
    [GroupAgent] public bool addingRewards = true;
    private GALVOTIA.Recording.Replay.ReplayableEntity agentReplayableEntity;
    
    public float moveSpeed = 1f;
    public float turnSpeed = 500f;
    public float jumpVelocity = 5.5f;

    #region Private & Protected Variables

    /// <summary>
    /// References to the essential components used by the agent, such as the rig, behavior parameters, and abilities.
    /// </summary>
    [SerializeField, HideInInspector]
    private GALVOTIAAgentControllerReferences _references;

    private AgentHelper _helper;

    #endregion


    [ShowIfDebug]
    public RoomController roomController;
    private bool readyForFixedUpdate = false;
    private GhostVisualizationEntity _ghostEntity;

    public bool isGrounded = false;
    
    public bool isHolding = false;

    [SerializeField]
    private bool selectAgentOnStart = true;

    [Obsolete("You are calling Agent.name, use AgentName instead. Did you mean to call GameObject.name?", true)]
    [HideInInspector]
    public new string name;

    /// <summary>
    /// Indicates whether the agent is dead.
    /// </summary>
    public bool isDead = false;

    /// <summary>
    /// Invoked when the agent is reset to a starting state.
    /// </summary>
    public Action OnAgentReset;

    /// <summary>
    /// Invoked when the agent is killed.
    /// </summary>
    public Action OnAgentKilled;

    private List<Module> _modules = new();

    /// <summary>
    /// Determines whether the agent is in heuristic mode.
    /// </summary>
    public bool IsHeuristic => !IsTraining && BehaviorParameters.Model == null;

    /// <summary>
    /// Determines whether the agent is in training mode.
    /// </summary>
    public bool IsTraining => Academy.Instance.IsCommunicatorOn;

    /// <summary>
    /// Indicates if all event triggers have been initialized,
    /// which includes subscribers already being set (but not Start and Destroy subscribers).
    /// </summary>
    public bool HasInitialized { get; private set; }

    /// <summary>
    /// Agents placed under a RoomManager wait for the room to call _Initialize; only free-standing
    /// agents start it here, with no room supplied.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        
        //if we are in the room editor, we need to trigger the initialize ourselves, but first, we need to check whether this agent is within a room
        if (GetComponentInParent<RoomManager>() == null)
            Timing.RunCoroutine(_Initialize(null));
    }

    public void InitializeRecordingComponents()
    {
        // The component is added only once; if one already exists it is not reused or assigned to
        // agentReplayableEntity.
        if(SessionType.IsRecording && Rig is AgentRigSimple && GetComponent<AgentSimpleReplayableEntity>() == null)
        {
            agentReplayableEntity = gameObject.AddComponent<AgentSimpleReplayableEntity>();
            agentReplayableEntity.Initialize();
        }
        else if (SessionType.IsRecording && Rig is AgentRigHumanoid && GetComponent<AgentHumanoidReplayableEntity>() == null)
        {
            agentReplayableEntity = gameObject.AddComponent<AgentHumanoidReplayableEntity>();
            agentReplayableEntity.Initialize();
        }
    }

    /// <summary>
    /// Allows you to search the GALVOTIAAgentController for a module of type T.
    /// </summary>
    public T GetModuleOfType<T>() where T : Module
    {
        return Modules.Find(m => m is T) as T;
    }

    /// <summary>
    /// The attached agent modules. Searches all child gameObjects
    /// </summary>
    public List<Module> Modules
    {
        get
        {
            // Refreshes the cache whenever it is empty, so an agent with no modules searches its
            // children on every access.
            if (_modules == null || !_modules.Any())
                _modules = GetComponentsInChildren<Module>().ToList();

            return _modules;
        }
    }

    #region MonoBehaviour

    /// <summary>
    /// This runs in ML-Agents' own setup; with BypassRewardsForDebug the profile stays unset here
    /// and is fetched again in _Initialize.
    /// </summary>
    public override void Initialize()
    {
        var rewardManager = RewardManager.Instance;
        // Falls back to a scene search when the singleton is not set yet; if neither finds a
        // manager the next line throws.
        if (rewardManager == null)
            rewardManager = FindObjectOfType<RewardManager>();

        if (!rewardManager.Initialized)
            rewardManager.Initialize();

        if (rewardManager.BypassRewardsForDebug)
            return;

        _rewardProfile = rewardManager.GetRewardProfile(AgentName);
    }

    /// <summary>
    /// Initializes the agent, setting up references, components, and subscribing to events.
    /// </summary>
    public IEnumerator<float> _Initialize(RoomController room)
    {
        // Guards against a second run, since both Awake and a room may start this coroutine.
        if (HasInitialized)
            yield break;
        MimicLearning = new MimicLearning(this);
        
        roomController = GetComponentInParent<RoomController>();
        // A parent RoomController wins over the one passed in; the argument is used only when none
        // is found above this object.
        if(roomController == null) roomController = room;

        // Order matters: the rig must be ready before modules and abilities use it, and handlers
        // are set up last so they see a finished agent.
        SystemsInitHelper.Try("Agent.Rig", Rig.Initialize);
        SystemsInitHelper.Try("Agent.Modules", InitializeModules);
        SystemsInitHelper.Try("Agent.AbilitiesController", AbilitiesController.Initialize);


        var rewardManager = RewardManager.Instance;
        if (rewardManager == null)
            rewardManager = FindObjectOfType<RewardManager>();

        if (!rewardManager.Initialized)
            rewardManager.Initialize();

        _rewardProfile = rewardManager.GetRewardProfile(AgentName);

        if (!_rewardProfile && !RewardManager.Instance.BypassRewardsForDebug)
            Debug.LogError("No reward profile found for " + gameObject.name, gameObject);

        TryGetComponent(out _ghostEntity);


        SystemsInitHelper.Try("Agent.MimicLearning", MimicLearning.Initialize);

        SystemsInitHelper.Try("Agent.SetupHandlers", SetupHandlers);
        SystemsInitHelper.Try("Agent.Handlers", DoHandleInitializations);

        // Starts are sent right after initialization, before HasInitialized is set, so handlers
        // must not depend on that flag in HandleStart.
        DoHandleStarts();

        HasInitialized = true;
    }

    public override void OnEpisodeBegin()
    {
        // MimicLearning is created in _Initialize; an episode starting before that (the first
        // Academy step can come before the room initializes its agents) is not counted.
        if(RoomManager.Instance.GlobalMimicLearningSettings.EnableMimicLearning)
            MimicLearning?.UpdateAttempt();
    }

    /// <summary>
    /// Starts the agent's attempt: its room calls this at each AttemptStart, once the agent is
    /// initialized, in its room and at its spawn.
    /// </summary>
    public void BeginAttempt()
    {
        if (RewardManager.Instance.BypassRewardsForDebug)
            return;

        // The last attempt's totals were sent at its end and read by the room's resets.
        ClearTotalReward();

        // Retried here because the profile can be missing when the agent was initialized under the
        // debug bypass.
        if (!_rewardProfile)
            _rewardProfile = RewardManager.Instance.GetRewardProfile(AgentName);

        // Before its first attempt a humanoid rig has no averages yet: they are taken at the spawn.
        if (!readyForFixedUpdate && Rig is AgentRigHumanoid humanoidRig)
            humanoidRig.RefreshLimbAverages();

        DoHandleAttemptStarts();
        _rewardProfile?.RewardAttemptStart(this);

        // FixedUpdate does nothing until the first attempt has begun, so handlers and rewards get
        // no physics ticks before an attempt start.
        readyForFixedUpdate = true;
    }

    private void FixedUpdate()
    {
        if (!readyForFixedUpdate)
            return;
        if (RewardManager.Instance.BypassRewardsForDebug)
            return;

        DoHandleFixedUpdates();
        // Unlike the other calls to it, this has no null check and throws if no reward profile was
        // found.
        _rewardProfile.RewardFixedUpdate(this);
    }

    #endregion

    #region Initialization

    /// <summary>
    /// Initializes all modules attached to the agent.
    /// </summary>
    public void InitializeModules()
    {
        var modulesInChildren = GetComponentsInChildren<Module>();

        foreach (var module in modulesInChildren)
        {
            module.InitializeModule(this);
        }
    }

    #endregion

    #region Agent Updates

    /// <summary>
    /// Collects observations for the agent, including abilities and rewards.
    /// </summary>
    public override void CollectObservations(VectorSensor sensor)
    {
        if (RewardManager.Instance.BypassRewardsForDebug)
            return;

        var obsData = new ObsData();

        // Handlers fill the shared ObsData first; the vector observations are added afterwards in
        // handler priority order.
        DoHandleObservations(obsData);

        DoHandleAddObservations(sensor);

        // Like FixedUpdate, the profile waits for the agent's first attempt start.
        if (addingRewards && readyForFixedUpdate)
            _rewardProfile.RewardObservation(this);
    }

    /// <summary>
    /// Executes actions received from the agent's action buffers.
    /// </summary>
    public override void OnActionReceived(ActionBuffers actionBuffers)
    {
        // Signals are cleared at the start of each action step, so a pushed signal lasts until the
        // next one.
        AgentSignalHandler.ResetSignals();
        // During replay the recorded motion drives the agent and model actions are dropped.
        if (agentReplayableEntity && agentReplayableEntity.IsReplaying())
            return;

        // Actions arriving before initialization finishes, while disabled, after death or while
        // incoming actions are bypassed, are ignored.
        if (Disabled || isDead || !HasInitialized || BypassIncomingActions)
            return;
        var actionBufferData = new ActionBufferData(Disabled, Randomized);
        var actionData = new ActionData();
        DoHandleActionPres(actionData);
        AbilitiesController.ProcessIncomingActionBuffers(actionBuffers, actionBufferData);
        DoHandleActionPosts(actionData);
    }

    #endregion

    #region Reward System

    /// <summary>
    /// Ends the current episode for the agent.
    /// </summary>
    public void EndAgentEpisode()
    {
        // In bypass mode EndEpisode is not called either, so the ML-Agents episode does not end
        // through this method.
        if (RewardManager.Instance.BypassRewardsForDebug)
            return;

        // Handlers end first, then totals are sent, then the profile's end hook runs, and
        // EndEpisode is last so it sees the final values.
        DoHandleAttemptEnds();

        SendTotalRewardsToTensorboard();
        _rewardProfile.RewardAttemptEnd(this);

        AgentSignalHandler.ResetSignals();

        EndEpisode();
    }

    /// <summary>
    /// Sends accumulated total rewards to TensorBoard for analysis during training.
    /// </summary>
    public void SendTotalRewardsToTensorboard()
    {
        var statsRecorder = Academy.Instance.StatsRecorder;

        foreach (var pair in totalRewardReports)
        {
            foreach (var rewardInfo in pair.Value.RewardDict)
            {
                // Stat key is "<agent>/Reward/<sub-reward> (<module type>)", e.g.
                // "Runner/Reward/speed (MoveReward)".
                statsRecorder.Add(AgentName + "/Reward/" + rewardInfo.Key + " (" + pair.Key + ")", rewardInfo.Value);
            }
        }
    }

    /// <summary>
    /// Adds a reward to the agent for a specific action.
    /// </summary>
    public void AddTrackedReward(float reward)
    {
        AddReward(reward);

        // TotalReward only counts rewards given through this method, not direct AddReward calls.
        TotalReward += reward;
    }

    /// <summary>
    /// Stores a reward report for tracking purposes.
    /// </summary>
    /// <param name="rewardReport">The reward report to store.</param>
    /// <param name="rewardModule">The associated reward module.</param>
    public void AddRewardReport(RewardReport rewardReport, RewardModule rewardModule)
    {
        var rewardType = rewardModule.GetType().Name;

        // Retrieve the previous reward total in the dictionary
        totalRewardReports.TryGetValue(rewardType, out var prevReward);

        // A missing key gives the default report, so the first report is added to that; this
        // depends on RewardReport's + operator.
        totalRewardReports[rewardType] = prevReward + rewardReport;
    }

    /// <summary>
    /// Gets the cumulative reward for a specific reward module.
    /// </summary>
    public float GetCumulativeReward(RewardModule rewardModule)
    {
        var rewardType = rewardModule.GetType().Name;

        totalRewardReports.TryGetValue(rewardType, out var totalReward);

        // A module with no reports falls back to the default report's total.
        return totalReward.TotalReward;
    }

    /// <summary>
    /// Returns the current total value of a single reward type by its reward module and subreward name.
    /// </summary>
    /// <param name="rewardModule"></param>
    /// <param name="rewardName"></param>
    /// <param name="defaultValue">Default value in case value could not be found</param>
    /// <returns></returns>
    public float GetTotalRewardValue(RewardModule rewardModule, string rewardName, float defaultValue = 0f)
    {
        var rewardType = rewardModule.GetType().Name;

        if (!totalRewardReports.ContainsKey(rewardType))
            return defaultValue;

        return totalRewardReports[rewardType].RewardDict.TryGetValue(rewardName, out var value) ? value : defaultValue;
    }


    public string GetRewardTotalsString(RewardModule rewardModule = null, bool skip = true)
    {
        var rewardsStr = "";
        if (rewardModule == null)
        {
            foreach (var reward in totalRewardReports.Values)
            {
                rewardsStr += ConstructRewardTotalsString(reward.RewardDict, skip);
            }
        }
        else
        {
            var rewardType = rewardModule.GetType().Name;

            if (!totalRewardReports.ContainsKey(rewardType)) return "";
            var rewardReport = totalRewardReports[rewardType];
            rewardsStr += ConstructRewardTotalsString(rewardReport.RewardDict, skip);
        }

        return rewardsStr;
    }

    private string ConstructRewardTotalsString(IReadOnlyDictionary<string, float> rewardDict, bool skip)
    {
        // Sorted by absolute size so the largest effects show first whatever their sign; with
        // skip, zero values are left out.
        var sortedDictionary = rewardDict.OrderByDescending(r => Mathf.Abs(r.Value));

        var rewardsStr = "";
        foreach (var r in sortedDictionary)
        {
            if (skip && r.Value == 0) continue;
            rewardsStr += $"total {r.Key}: {r.Value}\n";
        }

        return rewardsStr;
    }

    /// <summary>
    /// Clears the total accumulated reward and resets reward reports.
    /// </summary>
    public void ClearTotalReward()
    {
        TotalReward = 0;

        // Swaps in a new dictionary instead of clearing, so a reference held to the old one keeps
        // the previous totals.
        totalRewardReports = new Dictionary<string, RewardReport>();
    }

    /// <summary>
    /// Logs the total accumulated reward for debugging purposes.
    /// </summary>
    public void LogTotalReward()
    {
        var sumReward = totalRewardReports.Values.Sum(rewardReport => rewardReport.TotalReward);
        Debug.Log($"Game Total Reward: {sumReward}");

        foreach (var rewardReport in totalRewardReports.Values)
        {
            rewardReport.Log();
        }
    }
    #endregion

    #region Death/Reset

    /// <summary>
    /// Resets the agent to a specified spawn location.
    /// </summary>
    public void ResetAgent(AgentSpawnData spawnData)
    {
        Rig?.ResetRig(spawnData);

        OnAgentReset?.Invoke();

        Helper.EnableAgent();

        isDead = false;
    }

    /// <summary>
    /// Kills the agent, applying a penalty and disabling it.
    /// </summary>
    public void KillAgent()
    {
        // Dying twice is ignored, and god mode blocks death fully, with no signal or penalty.
        if (Helper.HasGodMode || isDead) return;

        AgentSignalHandler?.PushSignal("died");

        // The death reward is given before handlers and listeners run, and isDead is set only
        // after them, so they still see the agent as alive.
        _rewardProfile?.RewardAgentEnd(this);

        DoHandleDeath();

        OnAgentKilled?.Invoke();

        isDead = true;

        Rig.OnAgentKilled();
        // The room is told last, after the rig has switched to its dead state.
        roomController?.AgentKilledHandler(this);
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Plays a random sound effect based on the specified type.
    /// </summary>
    public void PlayRandomSoundEffect(string type)
    {
        // Exit if audio not enabled or agent disabled
        if (!RoomManager.Instance.GlobalRecordingSettings.UseAudio || Disabled) return;

        var random = new System.Random();

        if (type == "hit")
        {
            // Next's upper bound is exclusive, so the headHit3 branch is never reached.
            var r = random.Next(1, 3); // Return 1 or 2

            if (r == 1)
                SoundProfile.Instance.headHit1.Play();
            else if (r == 2)
                SoundProfile.Instance.headHit2.Play();
            else
                SoundProfile.Instance.headHit3.Play();
        }

        if (type == "walk")
        {
            // Upper bound 5 is exclusive, so footHit5 is never played.
            var r = random.Next(1, 5); // Returns 1, 2, 3, or 4, 

            if (r == 1)
                SoundProfile.Instance.footHit1.Play();
            else if (r == 2)
                SoundProfile.Instance.footHit2.Play();
            else if (r == 3)
                SoundProfile.Instance.footHit3.Play();
            else if (r == 4)
                SoundProfile.Instance.footHit4.Play();
            else
                SoundProfile.Instance.footHit5.Play();
        }

        if (type == "hand")
        {
            // Only 1 or 2 come back, so handHit3 is never played, and unlike the other types no
            // fallback else exists.
            var r = random.Next(1, 3); // Returns 1 or 2
            if (r == 1)
                SoundProfile.Instance.handHit1.Play();
            else if (r == 2)
                SoundProfile.Instance.handHit2.Play();
            else if (r == 3)
                SoundProfile.Instance.handHit3.Play();
        }
    }

    #endregion

    #region Model Execution
    
    /// <summary>
    /// Handles heuristic behavior for actions when the agent isn't operating under AI guidance.
    /// </summary>
    public override void Heuristic(in ActionBuffers actionsOut)
    {
        // Leaving the buffers unwritten keeps whatever values ML-Agents already placed there.
        if (Disabled || Randomized) return;

        var discreteBranchIndex = 0;
        var continuousIndex = 0;

        // Discrete and continuous slots use separate running indices, filled in AbilityLinks
        // order; this order must match the action layout the behavior declares.
        foreach (var abilityLink in AbilitiesController.AbilityLinks)
        {
            if (abilityLink.Ability is AgentAbilityMulti multiAbility)
            {
                // Get dimensions from the ability itself
                int multiDiscreteBranchCount = multiAbility.MultiAbilityInfo.NumDiscreteBranches;
                int multiContinuousCount = multiAbility.MultiAbilityInfo.NumContinuousActions;
                
                // Allocate temporary arrays
                var multiDiscreteActions = new int[multiDiscreteBranchCount];
                var multiContinuousActions = new float[multiContinuousCount];

                // Call ability's multi heuristics
                multiAbility.HeuristicMultiDiscrete(multiDiscreteActions);
                multiAbility.HeuristicMultiContinuous(multiContinuousActions);

                // Write multi-discrete results
                for (int i = 0; i < multiDiscreteBranchCount; i++, discreteBranchIndex++)
                {
                    // Extra values past the buffer end are dropped quietly, but the index keeps
                    // counting.
                    if (discreteBranchIndex >= actionsOut.DiscreteActions.Length) break;
                    actionsOut.DiscreteActions[discreteBranchIndex] = multiDiscreteActions[i];
                }

                // Write multi-continuous results
                for (int i = 0; i < multiContinuousCount; i++, continuousIndex++)
                {
                    if (continuousIndex >= actionsOut.ContinuousActions.Length) break;
                    actionsOut.ContinuousActions[continuousIndex] = multiContinuousActions[i];
                }
            }
            else
            {
                // Skip abilities that provide no heuristic value
                var heuristicAction = abilityLink.Ability.Heuristics();
                // -1 means the ability has no input; its slot is left unwritten and skipped.
                if (Mathf.Approximately(heuristicAction, -1f))
                {
                    if (abilityLink.actionBufferType == ActionBufferType.Discrete) discreteBranchIndex++;
                    else continuousIndex++;
                    continue;
                }

                // Distinguish branching by abilityLink.actionBufferType 
                // (Discrete uses its own counter, Continuous uses its own counter)
                if (abilityLink.actionBufferType == ActionBufferType.Discrete)
                {
                    if (discreteBranchIndex >= actionsOut.DiscreteActions.Length)
                    {
                        Debug.LogError($"Discrete index {discreteBranchIndex} out of range!");
                        continue;
                    }

                    actionsOut.DiscreteActions[discreteBranchIndex] = (int)heuristicAction;
                    discreteBranchIndex++;
                }
                else // Continuous
                {
                    if (continuousIndex >= actionsOut.ContinuousActions.Length)
                    {
                        Debug.LogError($"Continuous index {continuousIndex} out of range!");
                        continue;
                    }

                    actionsOut.ContinuousActions[continuousIndex] = heuristicAction;
                    continuousIndex++;
                }
            }
        }

        // Hand-made inputs (e.g. DodgeballHeuristics) write their own slots last.
        foreach (var customHeuristics in GetComponentsInChildren<CustomHeuristics>())
            customHeuristics.ApplyHeuristics(actionsOut);
    }

    #endregion

    #region Handlers

    /// <summary>
    /// Executes a callback for all registered handlers.
    /// </summary>
    protected void HandleActionForAllHandlers(Action<AgentHandler> handlerAction)
    {
        if (RewardManager.Instance.BypassRewardsForDebug)
            return;

        // Lower priority values run first; the order among equal priorities is that of the
        // dictionary.
        var orderedHandlers = handlers.Values.OrderBy(handler => handler.GetPriority());

        foreach (var handler in orderedHandlers)
        {
            handlerAction(handler);
        }
    }

    /// <summary>
    /// Triggers initialization for all custom handlers.
    /// </summary>
    protected void DoHandleInitializations()
    {
        if (RewardManager.Instance.BypassRewardsForDebug)
            return;
        HandleActionForAllHandlers(handler => { handler.Initialize(this); });
    }

    /// <summary>
    /// Notifies all handlers that the agent has started.
    /// </summary>
    protected void DoHandleStarts()
    {
        if (RewardManager.Instance.BypassRewardsForDebug)
            return;
        HandleActionForAllHandlers(handler => { handler.HandleStart(); });
    }

    /// <summary>
    /// Notifies all handlers that an episode has started.
    /// </summary>
    protected void DoHandleAttemptStarts()
    {
        if (RewardManager.Instance.BypassRewardsForDebug)
            return;
        HandleActionForAllHandlers(handler => { handler.HandleAttemptStart(); });
    }

    /// <summary>
    /// Calls fixed update logic for all handlers.
    /// </summary>
    protected void DoHandleFixedUpdates()
    {
        if (RewardManager.Instance.BypassRewardsForDebug)
            return;
        HandleActionForAllHandlers(handler => { handler.HandleFixedUpdate(); });
    }

    /// <summary>
    /// Passes observation data to all handlers.
    /// </summary>
    protected void DoHandleObservations(ObsData obsData)
    {
        if (RewardManager.Instance.BypassRewardsForDebug)
            return;
        HandleActionForAllHandlers(handler => { handler.HandleObservation(obsData); });
    }

    /// <summary>
    /// Handles pre-action logic for all handlers.
    /// </summary>
    protected void DoHandleActionPres(ActionData actionData)
    {
        if (RewardManager.Instance.BypassRewardsForDebug)
            return;
        HandleActionForAllHandlers(handler => { handler.HandleActionPre(); });
    }

    /// <summary>
    /// Handles post-action logic for all handlers.
    /// </summary>
    protected void DoHandleActionPosts(ActionData actionData)
    {
        if (RewardManager.Instance.BypassRewardsForDebug)
            return;
        HandleActionForAllHandlers(handler => { handler.HandleActionPost(); });
    }

    /// <summary>
    /// Notifies all handlers that an episode has ended.
    /// </summary>
    protected void DoHandleAttemptEnds()
    {
        if (RewardManager.Instance.BypassRewardsForDebug)
            return;
        HandleActionForAllHandlers(handler => { handler.HandleAttemptEnd(); });
    }

    /// <summary>
    /// Adds extra observations to the sensor for all handlers.
    /// </summary>
    protected void DoHandleAddObservations(VectorSensor sensor)
    {
        if (RewardManager.Instance.BypassRewardsForDebug)
            return;
        HandleActionForAllHandlers(handler => { handler.AddObservation(sensor); });
    }

    /// <summary>
    /// Notifies all handlers that the agent has died.
    /// </summary>
    protected void DoHandleDeath()
    {
        if (RewardManager.Instance.BypassRewardsForDebug)
            return;
        HandleActionForAllHandlers(handler => { handler.HandleDeath(); });
    }

    private void SetupHandlers()
    {
        // Handlers on this object take precedence; children are searched only when this object has
        // none.
        var handlers = GetComponents<AgentHandler>();

        if (handlers.Length == 0)
            handlers = GetComponentsInChildren<AgentHandler>();

        foreach (var handler in handlers)
        {
            RegisterComponent(handler);
        }
    }

    #endregion

    #region Getters

    public GhostVisualizationEntity GhostEntity
    {
        get => _ghostEntity;
        set => _ghostEntity = value;
    }

    public bool IsInstanced => GhostEntity != null;

    /// <summary>
    /// Built lazily when the serialized reference is missing.
    /// </summary>
    public GALVOTIAAgentControllerReferences References => _references ??= new GALVOTIAAgentControllerReferences(this);

    private AgentAbilityController AbilitiesController => References.AbilitiesController;
    
    public AbilityMediator Abilities => AbilitiesController.AbilityMediator;

    public BehaviorParameters BehaviorParameters => References.BehaviorParameters;

    public AgentRig Rig => References.Rig;
    public bool BypassIncomingActions { get; set; }

    public AgentHelper Helper => _helper ??= new AgentHelper(this);

    #endregion

    #region Obsolete & Debug

    [Obsolete(
            "You are trying to access the agent's transform. Did you mean to access Agent.Rig.Transform?",
            false)]
    [HideInInspector]
    public new Transform transform => gameObject.transform;

    /// <summary>
    /// Manages mimic learning during training.
    /// </summary>
    public MimicLearning MimicLearning { get; private set; }
    
    public SignalHandler AgentSignalHandler { get; private set; } = new();

    private string Odin_ModulesLabel => $"Show Modules ({_modules?.Count ?? 0})";

    #endregion
    
    #region Reward Profile
    private RewardProfile _rewardProfile;
    [IncludeMyAttributes]
    private class GroupAgent : System.Attribute
    {
    }
     
    [IncludeMyAttributes]
    private class ShowIfDebug : System.Attribute
    {
    }
    #endregion
}
