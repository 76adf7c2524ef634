using GALVOTIA.Agent;
using GALVOTIA.Scene;
using GALVOTIA.Scene.Helpers;
using GALVOTIA.Scripts.Utils;
using GALVOTIA.Utils;
using MEC;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using GALVOTIA.Recording.Replay;
using System.Collections;

/// <summary>
/// Helper and PhaseController are fetched lazily through GetComponent, so these required components
/// must exist on the same GameObject.
/// </summary>
[RequireComponent(typeof(RoomControllerHelper), typeof(RoomPhaseController))]
public abstract class RoomController : MonoBehaviour
{
    /// <summary>
    /// Base class for a room. It assigns and spawns its agents, runs the attempt timer, counts
    /// attempts, and reacts to its own phases through PhasePublisher.
    /// </summary>
    private RoomControllerHelper _helper;

    public RoomControllerHelper Helper
    {
        get
        {
            if (_helper == null)
                _helper = GetComponent<RoomControllerHelper>();

            return _helper;
        }
    }

    [HorizontalGroup("Main/Left")]
    [GroupAgent]
    [Tooltip("If true, the agent prototypes in the room manager will be overridden by the agent prototypes in this room.")]
    [SerializeField] private bool overrideAgentPrototypes;

    //FIELDS AND PROPERTIES
    #region Protected and private fields
    private FallFromSkyController fallFromSkyController;

    protected ExplodeController[] explodeControllers;
    private RoomPhaseController _phaseController;

    /// <summary>
    /// Set to MaxTimerTime on init and reset, and counted down in FixedUpdate. The value -9999 is
    /// exempt from firing OnTimerFinished.
    /// </summary>
    public float timerTimeRemaining;
    [SerializeField] private bool _roomDisabled;
    /// <summary>
    /// Counts every physical reset after the falling sequence, including retries of the first
    /// attempt. AttemptCount only advances once the retries are done.
    /// </summary>
    protected int attemptCountActual = 0;
    private int _attemptCount;
    private bool hasLateInitialized = false;

    [BoxGroup("Info and Debugging", false)]
    [SerializeField] private Transform _originReference;

    [SerializeField]
    public bool EndAfterOneAttempt = false;
    private Animator cameraAnimator;
    private bool hasInitializationStarted;
    #endregion
    #region Public properties
    [HideInInspector, HorizontalGroup("Main/Left")]
    public IReadOnlyList<GALVOTIAAgentController> Agents => agents;

    public IReadOnlyList<Target> Targets => targets;

    [field: VideoConfig("Room", false)]
    [HorizontalGroup("Main/Left")]
    [field: GroupRoom]
    [field: SerializeField] public float MaxTimerTime { get; set; } = 10;

    [HorizontalGroup("Main/Left")]
    [GroupRoom]
    [ShowIf("shouldKillAllAgentsOnTimerEnd")]
    public float ExtraTime = 4;

    //STATE
    /// <summary>
    /// if true, this room is completely disabled (for testing many rooms in the scene).
    /// </summary>
    // Public property for roomDisabled with default value
    public bool RoomDisabled { get => _roomDisabled;
        set => _roomDisabled = value;
    }

    public RoomPhaseController PhaseController {
        get
        {
            if (_phaseController == null)
                _phaseController = GetComponent<RoomPhaseController>();
            return _phaseController;
        }
        private set => _phaseController = value;
    }

    // Public property for currentPhase
    public Phases CurrentPhase => PhaseController.CurrentPhase;
    /// <summary>
    /// Example: MaxTimerTime 10 with 3.5 remaining gives an elapsed time of 6.5.
    /// </summary>
    public float TimeElapsed => MaxTimerTime - timerTimeRemaining;
    public bool RoomEndedByTimer { get; private set; }
    public bool TimerPaused { get; set; }

    public int AttemptCount {
        get => _attemptCount;
        // Every assignment fires OnSpecificAttemptReached, even when the value does not change.
        private set
        {
            _attemptCount = value;
            OnSpecificAttemptReached?.Invoke(_attemptCount);
        }
    }

    public bool HasInitialized { get; private set; }

    /// <summary>
    /// Returns either the <see cref="_originReference"/>, or if that's null, the transform of this object.
    /// </summary>
    public Transform Origin => _originReference == null ? transform : _originReference;
    #endregion

    //EVENTS
    #region Events and event handling
    public event Action OnTargetHit;
    #endregion

    #region Event Handlers
    protected virtual void OnPhaseRoomStart() { }

    protected virtual void OnPhaseAttemptStart()
    {
        GetComponentsInChildren<IAttemptNumberListener>().ForEach(a => a.OnAttemptNumber(AttemptCount));
    }

    protected virtual void OnPhaseCooldownStart()
    {
        // Rooms end on cooldown only while recording. In training the room keeps cycling through
        // attempts and never reaches RoomEnd.
        if(SessionType.IsRecording && (EndAfterOneAttempt || CheckIfRoomOver()))
        {
            Helper.EndRoom(RoomControllerHelper.EndType.AfterAttempt);
        }
    }

    protected virtual void OnPhaseAttemptEnd() { }

    protected virtual void OnPhaseRoomEnd()
    {
        if (SessionType.IsTraining)
            Debug.LogError("Room Phases: Somehow OnPhaseRoomEnd was called during training. There is an error with the room phases flow.");
        // Requires a RoomEndSequencer on this GameObject; without one, GetComponent returns null
        // and the call throws.
        GetComponent<RoomEndSequencer>().DoEndRoomSequence();
    }

    protected virtual void OnTimerFinished()
    {
        // Set before the kill so that AgentKilledHandler returns early and does not reset the
        // attempt a second time.
        RoomEndedByTimer = true;
        Helper.KillAllAgents();
        Helper.ResetAttempt();
    }
    #endregion

    #region Control Methods
    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }

    /// <summary>
    /// Subscribes to a specific phase, receiving only the action. only use when you know your code runs on its own room.
    /// This is typically true for all events except those that are called by room controllers, like OnAttemptEnd.
    /// Use this subscription method if you want to avoid reacting to phaes that are called by other room controllers.
    /// The action subscribed will be removed at the start of the next room.
    /// </summary>
    /// <param name="phase"></param>
    /// <param name="handler"></param>
    public void Subscribe(Phases phase, Action handler)
    {
        // Filters on this room explicitly, so the handler's Target does not need to sit under a
        // RoomController.
        PhasePublisher.Subscribe(phase, handler, this);
    }

    private void SubscribeToOwnPhaseControllerPhases()
    {
        // Passing this as the room keeps these handlers from firing when other rooms raise the
        // same phases.
        PhasePublisher.Subscribe(Phases.RoomStart, OnPhaseRoomStart, this);
        PhasePublisher.Subscribe(Phases.AttemptStart, OnPhaseAttemptStart, this);
        PhasePublisher.Subscribe(Phases.AttemptCooldown, OnPhaseCooldownStart, this);
        PhasePublisher.Subscribe(Phases.AttemptEnd, OnPhaseAttemptEnd, this);
        PhasePublisher.Subscribe(Phases.RoomEnd, OnPhaseRoomEnd, this);
    }

    protected virtual void Awake()
    {
        hasInitializationStarted = false;

        HasInitialized = false;
        // Subscribe to RoomStarted phases for any room, to startup this class
        PhasePublisher.Subscribe(Phases.RoomStart, OtherRoomStartedHandler, false);

        PhaseController = GetComponent<RoomPhaseController>();
        SubscribeToOwnPhaseControllerPhases();
    }

    protected virtual void Start()
    {
        if (RoomDisabled)
        {
            return;
        }

        var rewardManager = RewardManager.Instance;

        if (!rewardManager.Initialized)
        {
            rewardManager.Initialize();
        }

        // Indices are assigned only to targets that have a PressurePlateExample and count up from
        // 0 in list order, so other targets leave no gaps.
        int idxCount = 0;
        foreach (var target in targets)
        {
            if (target.transform.GetComponent<PressurePlateExample>() != null)
            {
                target.pressurePlateExample = target.transform.GetComponent<PressurePlateExample>();
                target.pressurePlateExample.idx = idxCount;
                idxCount++;
            }
        }


    }

    public event Action<int> OnSpecificAttemptReached;

    /// <summary>
    /// A pre-initialize method that is called just before the room and agent's initializations are started (after ProtoAgent is transformed into real Agent(s)
    /// This is typically done in the Initialize period of RoomController.Initialize.
    /// <seealso cref="LateInitialize"/>
    /// </summary>
    protected virtual void EarlyInitialize() { if (RoomDisabled) return; }
    protected virtual void LateInitialize()
    {
        if (RoomDisabled)
        {
            return;
        }

        hasLateInitialized = true;
    }

    //handles resetting the room after recording other rooms
    private void OtherRoomStartedHandler(RoomEventArgs args)
    {
        // Only while recording: when another room starts, this room resets its state and
        // resettables and hides its agents.
        if (SessionType.IsRecording && args.RoomController != this)
        {
            ResetRoom();
            var resettables = GetComponentsInChildren<IResettable>();
            foreach (var resettable in resettables)
            {
                resettable.OnReset();
            }
            DeleteOldAgents();

        }
    }

    protected virtual void FixedUpdate()
    {
        // The timer does not run until LateInitialize has completed, so a room that is disabled or
        // not yet initialized never times out.
        if (RoomDisabled || !hasLateInitialized || TimerPaused)
        {
            return;
        }


        if (timerTimeRemaining > 0)
        {
            // Tick down timer by delta time
            timerTimeRemaining = timerTimeRemaining - Time.fixedDeltaTime;
        }

        // OnTimerFinished runs on every FixedUpdate while the remaining time is at or below zero
        // and has not been set to -9999.
        if (timerTimeRemaining <= 0 && timerTimeRemaining != -9999f)
        {
            OnTimerFinished();
        }
    }
    #endregion
    [ShowInInspector, ReadOnly, SerializeField]
    private bool shouldKillAllAgentsOnTimerEnd = true;
    #region Main Methods
    /// <summary>
    /// Initializes the RoomController and any systems (agents, room components, etc). <para/>
    /// Common usage: <para/>
    /// 1) Call <c> RoomController._InitializeRoom() </c> on the RoomController before you do coroutines (or consider doing it all in a coroutine). <para/>
    /// 2)Subscribe an event to the RoomController.Subscribe(X) (or subscribe to the PhasePublisher), and call room.StartRoom() AFTER your subscription.<para/>
    /// 3) Do whatever you want in your event.<para/>
    /// Note: You can do many initializations successively (see RoomManager.InitializeRooms()), and end by calling Room.StartRoom() ONLY when all subscriptions have been built and all initializations are completed..
    /// </summary>
    /// <param name="callback">A callback function that is called on initialization completion.</param>
    /// <param name="startRoomAfterInit"> if true, starts the room automatically after initialization.  Otherwise, you must call room.StartRoom() to begin.</param>
    public IEnumerator<float> _InitializeRoom(Action callback = null, bool startRoomAfterInit = false)
    {
        // A second caller does not reinitialize. It waits until the first run finishes and then
        // receives its callback.
        if (hasInitializationStarted)
        {
            while (!HasInitialized)
            {
                // Yielding negative infinity in MEC waits one frame.
                yield return float.NegativeInfinity;
            }
            callback?.Invoke();
            yield break;
        }

        SystemsInitHelper.DebugLogInitStarted(gameObject?.name ?? "");
        hasInitializationStarted = true;

        // Starting initialization re-enables a room marked as disabled.
        RoomDisabled = false;

        // Call the methods for each task
        SystemsInitHelper.Try("RoomController.EarlyInitialize", EarlyInitialize);
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(SystemsInitHelper.Try("RoomController (initialize agents)", _HandleAgentsForRoomInit())));
        Helper.Cameras?.EnableStartCameras(true);

        // The timer is armed before HasInitialized becomes true and before LateInitialize, which
        // lets FixedUpdate begin ticking.
        timerTimeRemaining = MaxTimerTime; // Update timer to be set how much time it has left
        HasInitialized = true;

        SystemsInitHelper.Try("RoomController.LateInitialize", LateInitialize);
        SystemsInitHelper.DebugLogInitFinished(gameObject?.name ?? "");

        callback?.Invoke();
        // The callback runs before the room starts, so subscriptions made inside it are in place
        // before RoomStart is raised.
        if (startRoomAfterInit)
            Helper.StartRoom();
    }

    /// <summary>
    /// Initializes the room controller by assigning agents, initializing agents, and calling physics initialization functions.
    /// to call this during a coroutine (i.e. for chaining calls to _InitializeRoom() ), I recommend calling RoomController._InitializeRoom() before your next yield return. This will allow whatever after to be assigned back into your coroutine.
    /// This will be called for each room in each initialization, since each room has its own agent group that is tasked with training on the room.
    /// </summary>
    /// <returns></returns>
    private IEnumerator<float> _HandleAgentsForRoomInit()
    {
        // Spawn data comes from SpawnChoosers that exist before agents are assigned, including
        // inactive ones.
        foreach (var spawnChooser in GetComponentsInChildren<SpawnChooser>(true))
        {
            spawnPointDatas.Add(new AgentSpawnData(spawnChooser));
        }
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AssignAgents()));
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(_InitializeAgents()));

        foreach (var agent in agents)
        {
            // Spawning happens after all agents are initialized because it uses agent.Rig.
            GetNewAgentSpawnpoint(agent).MoveObjectToSpawn(agent.Rig.transform);
        }
    }


    /// <summary>
    /// A coroutine that initializes the agents under this RoomController in the hierarchy.
    /// During training it initializes the assigned agents, otherwise every agent found in the children (including inactive ones).
    /// Each agent is initialized in turn, waiting until it reports it has initialized.
    /// This coroutine is called by Initialize() and should not be called manually.
    /// </summary>
    /// <returns></returns>
    private IEnumerator<float> _InitializeAgents()
    {
        // Outside training this includes inactive children such as disabled prototypes, not only
        // the assigned agents.
        List<GALVOTIAAgentController> activeAgents = SessionType.IsTraining ? agents : GetComponentsInChildren<GALVOTIAAgentController>(true).ToList();

        foreach (GALVOTIAAgentController agent in activeAgents)
        {
            // Agents initialize one at a time; each must report HasInitialized before the next
            // starts.
            Timing.RunCoroutine(agent._Initialize(this));
            while (!agent.HasInitialized)
            {
                yield return Single.NegativeInfinity;
            }
        }
    }

    private IEnumerator<float> _AssignAgents()
    {
        // Only active agents count as prototypes. Prototypes disabled by an earlier assignment are
        // not picked up again.
        var includeInactive = false;
        // Find objects under this RoomController
        agents = new(); 
        var potentialAgents = GetComponentsInChildren<GALVOTIAAgentController>(includeInactive).ToList();

        if (potentialAgents.Count == 0)
        {
            Debug.LogError("No prototype agents found in children of this room", this.gameObject);
        }

        if (potentialAgents.Any())
        {
            // Check if we should run ghost visualization
            if (RoomManager.Instance.GlobalRecordingSettings.ShouldRunGhostVisualization &&
                this.TryGetComponentInChildren<GhostVisualizationController>(out var ghostVis))
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(ghostVis._InitializeGhostVisInstances(entities =>
                {
                    // With ghost visualization the agent list is replaced by the ghost entities
                    // that carry an agent controller.
                    agents = entities
                        .Where(entity => entity.GetComponent<GALVOTIAAgentController>()) // Check if the agent exists
                        .Select(e => e.GetComponent<GALVOTIAAgentController>()).ToList();
                })));
            }
            else
            {
                // Prototypes are grouped by AgentInfo so the override count applies per agent
                // type.
                var groupedAgentPrototypes = potentialAgents.GroupBy(a => a.AgentInfo);

                foreach (var group in groupedAgentPrototypes.ToList())
                {
                    int agentsNeededPerPrototype;
                    if(overrideAgentPrototypes)
                    {
                        // A type with no matching AgentPrototypesData spawns 0 agents.
                        agentsNeededPerPrototype = AgentPrototypeDatas.FirstOrDefault(d => d.AgentInfo == group.Key)?.NumberOfAgentsToSpawn ?? 0;
                    }
                    else
                    {
                        // this will create an instance for every existing instance in the scene.
                        foreach(var agentInGroup in group)
                        {
                            CreateAgentForRoom(agentInGroup, false);
                        }
                        // Without override every existing prototype is used in place, regardless
                        // of AgentPrototypeDatas.
                        continue;
                    }

                    int instanceCount = 0;
                    // With more than one replicated area, clones are used and the scene prototypes
                    // are disabled.
                    if (TrainingAreaReplicator.Instance.IsActive() && TrainingAreaReplicator.Instance.numAreas > 1)
                    {
                        // Make copies of existing instances first
                        foreach (GALVOTIAAgentController agent in group)
                        {
                            // At most one clone is made per existing prototype, so a count larger
                            // than the group size is capped at the group size. For example, 5
                            // requested with 2 prototypes gives 2 agents.
                            if (instanceCount < agentsNeededPerPrototype)
                            {
                                CreateAgentForRoom(agent, true);
                                instanceCount++; // Increment the count for each new agent created
                            }
                        }
                        foreach (GALVOTIAAgentController agent in group)
                        {
                            agent.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        // Only spawn additional instances if needed
                        foreach (GALVOTIAAgentController agent in group)
                        {
                            if (instanceCount < agentsNeededPerPrototype)
                            {
                                CreateAgentForRoom(agent, false);
                                instanceCount++; // Increment the count for each new agent created
                            }
                        }
                    }
                }
            }
        }

        yield return 0;
    }

    private void CreateAgentForRoom(GALVOTIAAgentController agent, bool instantiateNewAgent)
    {
        // In-place use: the prototype itself becomes a room agent and is activated.
        if (!instantiateNewAgent)
        {
            agent.InitializeRecordingComponents();
            agent.gameObject.SetActive(true);
            agents.Add(agent);
        }

        if (instantiateNewAgent)
        {
            // The clone is parented to the room, and the source prototype is hidden.
            var agentToAssign = InstantiateNewAgent(agent.gameObject);
            agents.Add(agentToAssign);
            agent.gameObject.SetActive(false);
        }
    }

    private GALVOTIAAgentController InstantiateNewAgent(GameObject agentGameObject)
    {
        var clonedAgent = Instantiate(agentGameObject, transform);

        return clonedAgent.GetComponent<GALVOTIAAgentController>();
    }

    private void AddGhostCopiesToAgents()
    {
        var newInstances = new List<GALVOTIAAgentController>();

        // Loop to create additional instances
        for (int i = 1; i < RoomManager.Instance.GlobalRecordingSettings.NumOfGhostInstances; i++)
        {
            foreach (GALVOTIAAgentController agentPrototype in agents)
            {
                // Create a new instance for each agentPrototype
                var clonedAgent = InstantiateNewAgent(agentPrototype.gameObject);
                newInstances.Add(clonedAgent);
            }
        }

        agents.AddRange(newInstances);
    }
     
    public bool GetIsDoneWithRetryFirstAttempt()
    {
        var gs = RoomManager.Instance.GlobalRecordingSettings;
        var retryFirstAttempt = gs.RetryFirstAttempt;
        var retryFirstAttemptAmt = gs.RetryFirstAttemptAmt;
        // check falling sequence first
        if (PhaseController.IsDoneWithFalling == false)
        {
            DebugEditor.Log("Room Controller: Retaking for falling sequence.  The scene will not progress and counter will not count up until this is done!");
            return false;
        }

        // Example: with RetryFirstAttemptAmt 3, the visible count only advances once
        // attemptCountActual reaches 3.
        if (attemptCountActual >= retryFirstAttemptAmt || !retryFirstAttempt)
        {
            return true;
        }

        DebugEditor.Log($"Room Controller: RetryFirstAttempt is active, finished attempt {attemptCountActual} out of {retryFirstAttemptAmt} retries. The scene will not progress and counter will not count up until this is done!");
        return false;
    }


    private bool IsReplayManagerReplaying => ReplayManager.Instance && ReplayManager.Instance.isReplaying;

    public void ResetRoom()
    {
        RoomEndedByTimer = false;
        // Attempts are not counted during the falling sequence or while a replay is playing.
        if (PhaseController.IsDoneWithFalling == true && !IsReplayManagerReplaying)
        {
            //track physical attempts for external sequenced events
            ++attemptCountActual;
            //Increment attempt - this will be the attempt number when agents spawn until next time its incremented, and determines agent death condition
            if(GetIsDoneWithRetryFirstAttempt()) 
                ++AttemptCount;
            
        }

        timerTimeRemaining = MaxTimerTime;

        if (RoomManager.Instance.GlobalRecordingSettings.UseAudio)
        {
            SoundProfile.Instance.resetSoundSFX.Play();
        }
    }

    public AgentSpawnData GetNewAgentSpawnpoint(GALVOTIAAgentController agent)
    {
        AgentSpawnData spawnData = GetAgentSpawnByName(agent.AgentName);

        if (spawnData == null)
        {
            Debug.LogWarning("No agent spawn with name " + agent.AgentName + " found. Using agent's current position as spawn point.");
            AgentSpawnData actualSpawnData = new AgentSpawnData
            {
                AgentName = agent.AgentName,
                SpawnPosition = agent.Rig.transform.position,
                SpawnRotation = agent.Rig.transform.rotation.eulerAngles
            };
            spawnPointDatas.Add(actualSpawnData);
            return actualSpawnData;
        }
        // Advances the spawn point after GetAgentSpawnByName has already advanced it once.
        spawnData.NewSpawnPosition();

        // The height offset adds up on each call when the returned data is reused.
        if (RoomManager.Instance.GlobalRecordingSettings.FallFromSky)
            spawnData.SpawnPosition.y += 5;

        return spawnData;
    }

    private void DeleteOldAgents()
    {
        foreach (var agent in this.agents)
        {
            agent.Helper.DisableAgent();
            agent.gameObject.SetActive(false);
        }
    }

    private AgentSpawnData GetAgentSpawnByName(string agentName)
    {
        // Digits are stripped so that numbered copies such as clones share the spawn of their base
        // name.
        string cleanAgentName = Regex.Replace(agentName, @"\d", "");

        if (spawnPointDatas == null || spawnPointDatas.Count == 0)
        {
            return null;
        }

        // First, search in spawnDatas
        foreach (var spawnData in spawnPointDatas)
        {
            // Spawn data without an active SpawnChooser is skipped here, including entries created
            // from agent positions.
            if (spawnData.SpawnChooser && spawnData.SpawnChooser.isActiveAndEnabled)
            {
                if (Regex.Replace(spawnData.AgentName, @"\d", "") == cleanAgentName)
                {
                    spawnData.NewSpawnPosition();
                    return spawnData;
                }
            }
        }

        // If not found, search in agents list
        var agent = agents.FirstOrDefault(a => Regex.Replace(a.AgentName, @"\d", "") == cleanAgentName);

        if (agent != null)
        {
            // Create a new AgentSpawnData object with data from the agent
            var actualSpawnData = new AgentSpawnData
            {
                AgentName = agent.AgentName,
                SpawnPosition = agent.gameObject.transform.position,
                SpawnRotation = agent.gameObject.transform.rotation.eulerAngles
            };
            spawnPointDatas.Add(actualSpawnData);
            return actualSpawnData;
        }

        Debug.LogError("No spawn data or agent found for " + agentName);
        return null;
    }


    public virtual void AgentKilledHandler(GALVOTIAAgentController agent)
    {
        // Kills caused by the timer are handled by OnTimerFinished, which already resets the
        // attempt.
        if (RoomEndedByTimer)
        {
            return;
        }

        if (CheckIfAttemptOver())
        {
            Helper.ResetAttempt();
        }
    }

    /// <summary>
    /// This method is expected to return true when the attempt ends.  The agents (in training only) will not be reset (killed) unless CheckIfAttemptOver returns true
    /// <para>This method is required to be overriden by children, not including base.CheckIfAttemptOver().</para>
    /// This method is expected to work for only one agent; during training, only one agent spawns per attempt
    /// <para> All agents will reset when this returns true. </para>
    /// </summary>
    /// <returns> returns true if this attempt has ended. if in training, all agents will be killed and reset to respawn locations. </returns>
    public virtual bool CheckIfAttemptOver()
    {
        // An attempt ends when one team remains or when no agent is alive.
        if (Helper.IsOneTeamLeft(out _) || Helper.GetAliveAgents().Length == 0) { return true; }
        return false;
	}

	/// <summary>
	/// Rooms may override this method to determine when the room ends. 
	/// Any room that may contain multiple attempts should implement this.
	/// This method is called at the end of each attempt (when the agent is killed) to see if the entire room is complete.
	/// If this returns true, the RoomEnd phase is triggered and the room eventually ends (transitions to next room in a sequence).
	/// </summary>
	/// <returns></returns>
	protected virtual bool CheckIfRoomOver()
    {
        return false;
    }

    #endregion

    //EVENT API
    #region Event API
    private void OnValidate()
    {
        void ConvertAgentOverridePrototypesIntoAgentPrototypesDataAndAreNotNullRef()
        {
            // Runs only while AgentPrototypeDatas is empty, so existing data is never overwritten
            // or duplicated.
            if (AgentOverridePrototypes.Count > 0 && AgentPrototypeDatas.Count == 0)
            {
                var agentInfoCounts = new Dictionary<GALVOTIAAgentInfo, int>();
                foreach (var prototype in AgentOverridePrototypes)
                {
                    if (prototype != null && prototype.AgentInfo != null)
                    {
                        var agentInfo = prototype.AgentInfo;

                        if (agentInfoCounts.ContainsKey(agentInfo))
                        {
                            agentInfoCounts[agentInfo]++;
                        }
                        else
                        {
                            agentInfoCounts[agentInfo] = 1;
                        }
                    }
                }

                // to make the agent overrides more consistent with the new agent prototype data, we will count instances of the agent overrides and add them to the agent prototype data
                foreach (var prototype in AgentOverridePrototypes)
                {
                    if (prototype != null && prototype.AgentInfo != null)
                    {
                        var agentInfo = prototype.AgentInfo;
                        agentInfoCounts.TryGetValue(agentInfo, out int count);

                        if (count != 0)
                        {
                            var newAgentPrototypeData = new AgentPrototypesData
                            {
                                AgentInfo = prototype.AgentInfo,
                                NumberOfAgentsToSpawn = count
                            };

                            AgentPrototypeDatas.Add(newAgentPrototypeData);
                            // Zeroing the count means each AgentInfo is added once, with the total
                            // number of its prototypes.
                            agentInfoCounts[prototype.AgentInfo] = 0; // Set the count to 0 to prevent re-adding the same agentInfo
                        }
                    }
                }
            }
        }

        ConvertAgentOverridePrototypesIntoAgentPrototypesDataAndAreNotNullRef();
    }

    [IncludeMyAttributes]
    private class GroupAgent : Attribute
    {
        // This can be used to identify fields with the [GroupAgent] attribute.
    }

    [IncludeMyAttributes]
    private class GroupRoom : Attribute
    {
        // This can be used to identify fields with the [GroupRoom] attribute.
    }

    [IncludeMyAttributes]
    protected class CustomRoomMembers : Attribute
    {
        // This can be used to identify fields with the [CustomRoomMembers] attribute.
    }

    [FoldoutGroup("Agent References", expanded: false)]

    [GroupAgent]
    [SerializeField]
    [HideInInspector]
    [Obsolete]
    public List<GALVOTIAAgentController> AgentOverridePrototypes = new();

    [BoxGroup("Agent References")]
    [GroupAgent]
    [SerializeField]
    [ListDrawerSettings(ShowFoldout = true, DraggableItems = false)]
    public List<AgentPrototypesData> AgentPrototypeDatas = new();

    [FoldoutGroup("Agent References")]
    [GroupAgent]
    [SerializeField]
    protected List<GALVOTIAAgentController> agents = new();

    private List<AgentSpawnData> spawnPointDatas = new();

    [BoxGroup("Main")]
    [GroupRoom, SerializeField, InfoBox("Place Target.cs components on goal objects and assign them here")]
    private List<Target> targets = new();

    // dictionary that references the explodeController for each agent rig inside a room      
    protected readonly Dictionary<GALVOTIAAgentController, ExplodeController> explodeAgentDict = new();

    // dictionary that contains events for any scene controller to subscribe and react to any agent event
    protected Dictionary<Type, Delegate> agentEventDictionary = new();

    /// <summary>
    /// An event that is called when an agent event is raised. This is used to determine how far along in a sequence a game is.
    /// <para> Note: In the context of sequences, attempts are one-time indexed at a time</para>
    /// </summary>
    /// <param name="listener"></param>
    public void AgentEventSubscribe<T>(Action<T> listener) where T : AgentEventData
    {
        if (agentEventDictionary.TryGetValue(typeof(T), out var thisEvent))
        {
            agentEventDictionary[typeof(T)] = Delegate.Combine(thisEvent, listener);
        }
        else
        {
            agentEventDictionary[typeof(T)] = listener;
        }
    }

    public void AgentEventUnsubscribe<T>(Action<T> listener) where T : AgentEventData
    {
        if (agentEventDictionary.TryGetValue(typeof(T), out var thisEvent))
        {
            var updatedEvent = Delegate.Remove(thisEvent, listener);
            if (updatedEvent == null)
            {
                agentEventDictionary.Remove(typeof(T));
            }
            else
            {
                agentEventDictionary[typeof(T)] = updatedEvent;
            }
        }
    }

    public void AgentEventPublish<T>(T eventData) where T : AgentEventData
    {
        // Stamps the publishing room on the event data before listeners receive it.
        eventData.OriginRoom = this;
        if (agentEventDictionary.TryGetValue(typeof(T), out var thisEvent))
        {
            (thisEvent as Action<T>)?.Invoke(eventData);
        }

        if (eventData is TargetEventData)
            OnTargetHit?.Invoke();
    }
    #endregion
}

public abstract class AgentEventData
{
    public RoomController OriginRoom;
}
