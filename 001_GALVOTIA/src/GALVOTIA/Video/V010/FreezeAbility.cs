/*
 * Lets an agent freeze or unfreeze whatever object its GrabAbility holds, through a three-branch
 * discrete action: 0 does nothing, 1 freezes and 2 unfreezes. OnDiscreteActivate checks whether
 * the request is allowed and passes either that value or 0 to Execute, which calls the
 * FreezableObject. Initialize must run first, because it finds the room and the grab ability that
 * the later steps read. Both actions pass the same team check, so once an object is frozen, only
 * an agent on the same side as the last freezer can freeze or unfreeze it.
 */
using System.Linq;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Abilities;
using UnityEngine;
using UnityEngine.InputSystem;

namespace GALVOTIA.Video.V010
{
    public class FreezeAbility : AgentAbility
    {
        private const int NONE = 0;
        private const int FREEZE = 1;
        private const int UNFREEZE = 2;
        /// <summary>
        /// The branch count of 3 matches the NONE, FREEZE and UNFREEZE values.
        /// </summary>
        public override AbilityInfo AbilityInfo { get; } =
            new(ActionBufferType.Discrete, "Freeze", 3);


        private GrabAbility grabAbility;

        private HideAndSeekRoom room;

        public override float Heuristics()
        {
            // Shift is checked first, so holding Shift and Ctrl together gives FREEZE.
            if (Keyboard.current.shiftKey.isPressed)
                return FREEZE;
            if (Keyboard.current.ctrlKey.isPressed)
                return UNFREEZE;

            return NONE;
        }

        public override void Initialize()
        {

            room = GetComponentInParent<RoomController>() as HideAndSeekRoom;

            if (!Agent.Abilities.TryGetAbility(out grabAbility))
            {
                Debug.LogError($"{nameof(FreezeAbility)} requires a {nameof(GrabAbility)} on the same agent.", gameObject);
            }
        }

        protected override void OnDiscreteActivate(int value)
        {
            if (value == FREEZE)
            {
                if (grabAbility.grabbedObject)
                {
                    FreezableObject freezable = grabAbility.grabbedObject.GetComponent<FreezableObject>();
                    // An object with no recorded freezer always passes; see
                    // CheckIfAllowedToFreeze.
                    if (CheckIfAllowedToFreeze(freezable))
                    {
                        Execute(FREEZE);
                        return;
                    }
                }
            }
            else if (value == UNFREEZE)
            {
                if (grabAbility.grabbedObject)
                {
                    FreezableObject freezable = grabAbility.grabbedObject.GetComponent<FreezableObject>();
                    if (CheckIfAllowedToFreeze(freezable))
                    {
                        Execute(UNFREEZE);
                        return;
                    }
                }
            }

            // Reached when nothing is held or the request is refused; Execute has no NONE case, so
            // this call does nothing.
            Execute(NONE);
        }

        protected override void Execute(float value)
        {
            // The float value is compared against the integer constants, so 1f matches FREEZE and
            // 2f matches UNFREEZE.
            switch (value)
            {
                case FREEZE:
                    {
                        Freeze();
                        break;
                    }

                case UNFREEZE:
                    {
                        Unfreeze();
                        break;
                    }
            }
        }

        private void Freeze()
        {
            grabAbility.grabbedObject.GetComponent<FreezableObject>().Freeze(Agent);
            // The object is read from grabbedObject and frozen before Drop is called, then
            // released from the agent's grip.
            grabAbility.Drop();

            SoundProfile.Instance.freeze?.Play();
        }
        private void Unfreeze()
        {
            // Unlike Freeze, this leaves the object in the agent's grip.
            grabAbility.grabbedObject.GetComponent<FreezableObject>().Unfreeze();
        }

        /// <summary>
        /// Example: if a hider last froze the object, another hider gets true and a seeker gets
        /// false.
        /// </summary>
        private bool CheckIfAllowedToFreeze(FreezableObject freezableObject)
        {
            // LastAgentToFreeze is null when the object was never frozen or was last unfrozen.
            var lastAgent = freezableObject.LastAgentToFreeze?.AgentInfo;
            if (lastAgent == null)
                return true;

            if (room.hiderInfos.Contains(lastAgent) && room.hiderInfos.Contains(Agent.AgentInfo))
                return true;

            return room.seekerInfos.Contains(lastAgent) && room.seekerInfos.Contains(Agent.AgentInfo);
        }
    }
}
