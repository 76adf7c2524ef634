/*
 * Listens for the RoomStart phase and reacts only when the room that is starting is this module's
 * own parent RoomController and its GameObject has the configured name. In that case it switches
 * the assigned ability on, or off when shouldDisable is set.
 */
using GALVOTIA.Agent.Abilities;
using UnityEngine;
using UnityEngine.Serialization;

namespace GALVOTIA.Modules
{
    public class EnableAbilityOnSpecificRoom : Module
    {
        [Tooltip("The string name of the room's gameobject")]
        [SerializeField] private string roomGameObjectNameToEnableOn;
        [Tooltip("The ability to enable")]
        [SerializeField]
        private AgentAbility agentAbility;

        [SerializeField] private bool shouldDisable = false;
    
        protected override ModuleType GetModuleType() => ModuleType.Agent;
        /// <summary>
        /// The subscription follows the component's enabled state, so a disabled module ignores
        /// room starts.
        /// </summary>
        private void OnEnable()
        {
            PhasePublisher.Subscribe(Phases.RoomStart, EnableAbility);
        }

        private void OnDisable()
        {
            PhasePublisher.Unsubscribe(Phases.RoomStart, EnableAbility);
        }

        private void EnableAbility(RoomEventArgs args)
        {
            // Starts of other rooms also reach this handler through the static publisher, so they
            // are filtered out first.
            if(args.RoomController != GetComponentInParent<RoomController>()) return;
            if(args.RoomController.gameObject.name != roomGameObjectNameToEnableOn) return;
            
            agentAbility.SetActive(!shouldDisable);
        }
    }
}
