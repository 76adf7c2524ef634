using System.Collections.Generic;
using System.Linq;
using GALVOTIA.Agent.Abilities;
using Unity.MLAgents.Actuators;
using UnityEngine;

namespace GALVOTIA.Agent
{
    /// <summary>
    /// Sits below the agent and above its abilities. It links every ability to its place in the
    /// action buffers and hands the actions of each step to the abilities.
    /// <para>Layout: the abilities in hierarchy order, discrete and continuous slots counted
    /// separately. A single ability takes one slot of its buffer type; a multi ability takes
    /// NumDiscreteBranches discrete and NumContinuousActions continuous slots, starting at the
    /// counters' values when it is reached. Example: Move (discrete), Spin (continuous), Jump
    /// (discrete) give Move discrete 0, Spin continuous 0, Jump discrete 1. The agent's Heuristic
    /// fills the buffers in the same order, and the behavior's action spec must match.</para>
    /// </summary>
    public class AgentAbilityController : MonoBehaviour
    {
        [SerializeField, HideInInspector] private List<ActionAbilityLink> abilityLinks = new();

        /// <summary>
        /// One link per ability, in buffer layout order. Built by Initialize.
        /// </summary>
        public IEnumerable<ActionAbilityLink> AbilityLinks => abilityLinks;

        /// <summary>
        /// Every ability of this controller, registered under its own type by Initialize.
        /// </summary>
        public AbilityMediator AbilityMediator { get; private set; } = new();

        #region Initialization

        /// <summary>
        /// Called by the agent after its rig and modules. Links the child abilities (inactive ones
        /// too, so the layout does not shift), gives each the agent and the mediator, registers it,
        /// initializes it, and then assigns the buffer indices (a multi ability's slot counts may
        /// depend on its initialization). Calling it again rebuilds everything.
        /// </summary>
        public void Initialize()
        {
            var agent = GetComponentInParent<GALVOTIAAgentController>(true);
            var abilities = GetComponentsInChildren<AgentAbility>(true);

            AbilityMediator = new AbilityMediator();
            // Built before the abilities initialize, so they can look each other up through
            // TryGetAgentAbilityOfType while initializing.
            abilityLinks = abilities.Select(ability => new ActionAbilityLink(this) { Ability = ability }).ToList();

            foreach (var ability in abilities)
            {
                ability.SetAgent(agent);
                ability.SetAbilityMediator(AbilityMediator);
                AbilityMediator.RegisterAbility(ability);
            }

            foreach (var ability in abilities)
            {
                ability.Initialize();
            }

            AssignBufferIndices();
        }

        private void AssignBufferIndices()
        {
            var discreteIndex = 0;
            var continuousIndex = 0;

            foreach (var link in abilityLinks)
            {
                var ability = link.Ability;

                if (ability is AgentAbilityMulti multiAbility)
                {
                    multiAbility.SetBufferIndices(discreteIndex, continuousIndex);
                    link.actionBufferIndex = multiAbility.MultiAbilityInfo.NumDiscreteBranches > 0 ? discreteIndex : continuousIndex;
                }
                else
                {
                    link.actionBufferIndex = ability.BufferType == ActionBufferType.Discrete ? discreteIndex : continuousIndex;
                }

                discreteIndex += ability.AbilityInfo.NumDiscreteBranches;
                continuousIndex += ability.AbilityInfo.NumContinuousActions;
            }
        }

        #endregion

        #region Actions

        /// <summary>
        /// Hands one step's actions to the abilities: a discrete ability gets its slot through
        /// Activate(int), a continuous one through Activate(float), and a multi ability its slices
        /// through ActivateDiscrete and ActivateContinuous. Nothing happens for a disabled agent. A
        /// randomized agent ignores the buffers: each slot gets a random value instead, a discrete
        /// one from 0 to its branch size - 1, a continuous one from -1 to 1.
        /// </summary>
        public void ProcessIncomingActionBuffers(ActionBuffers actionBuffers, ActionBufferData actionBufferData)
        {
            if (actionBufferData.IsDisabled)
                return;

            var randomized = actionBufferData.IsRandomized;
            var discreteActions = actionBuffers.DiscreteActions;
            var continuousActions = actionBuffers.ContinuousActions;

            // The same running counters as in AssignBufferIndices.
            var discreteIndex = 0;
            var continuousIndex = 0;

            foreach (var link in abilityLinks)
            {
                var ability = link.Ability;
                var info = ability.AbilityInfo;

                if (ability is AgentAbilityMulti multiAbility)
                {
                    var discreteValues = new int[info.NumDiscreteBranches];
                    for (var i = 0; i < discreteValues.Length; i++)
                    {
                        if (randomized)
                            discreteValues[i] = RandomDiscrete(multiAbility.MultiAbilityInfo.DiscreteBranches[i].size);
                        else if (discreteIndex + i < discreteActions.Length)
                            discreteValues[i] = discreteActions[discreteIndex + i];
                    }

                    var continuousValues = new float[info.NumContinuousActions];
                    for (var i = 0; i < continuousValues.Length; i++)
                    {
                        if (randomized)
                            continuousValues[i] = RandomContinuous();
                        else if (continuousIndex + i < continuousActions.Length)
                            continuousValues[i] = continuousActions[continuousIndex + i];
                    }

                    multiAbility.ActivateDiscrete(discreteValues);
                    multiAbility.ActivateContinuous(continuousValues);
                }
                else if (ability.BufferType == ActionBufferType.Discrete)
                {
                    if (randomized)
                        ability.Activate(RandomDiscrete(ability.BranchSize));
                    else if (discreteIndex < discreteActions.Length)
                        ability.Activate(discreteActions[discreteIndex]);
                    else
                        Debug.LogError($"Discrete index {discreteIndex} of {ability.FriendlyName} out of range!", this);
                }
                else
                {
                    if (randomized)
                        ability.Activate(RandomContinuous());
                    else if (continuousIndex < continuousActions.Length)
                        ability.Activate(continuousActions[continuousIndex]);
                    else
                        Debug.LogError($"Continuous index {continuousIndex} of {ability.FriendlyName} out of range!", this);
                }

                discreteIndex += info.NumDiscreteBranches;
                continuousIndex += info.NumContinuousActions;
            }
        }

        private static int RandomDiscrete(int branchSize)
        {
            return branchSize > 0 ? Random.Range(0, branchSize) : 0;
        }

        private static float RandomContinuous()
        {
            return Random.Range(-1f, 1f);
        }

        #endregion

        #region Lookup

        /// <summary>
        /// The first linked ability that is a T (subclasses included).
        /// </summary>
        public bool TryGetAgentAbilityOfType<T>(out T ability) where T : AgentAbility
        {
            ability = abilityLinks.Select(link => link.Ability).OfType<T>().FirstOrDefault();
            return ability != null;
        }

        /// <summary>
        /// Every linked ability that is a T (subclasses included), in layout order. The list is
        /// empty, not null, when there is none.
        /// </summary>
        public bool TryGetAgentAbilitiesOfType<T>(out List<T> abilities) where T : AgentAbility
        {
            abilities = abilityLinks.Select(link => link.Ability).OfType<T>().ToList();
            return abilities.Count > 0;
        }

        #endregion
    }
}
