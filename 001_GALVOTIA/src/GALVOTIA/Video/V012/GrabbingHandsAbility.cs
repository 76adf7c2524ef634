/*
 * Lets an agent grab and release with each hand through one two-value discrete action branch per
 * hand limb. Initialize adds a trigger sphere with an AgentInteractionTrigger and a Grabber to
 * every hand limb, then collects those Grabbers. ActivateDiscrete passes the value of branch i to
 * the i-th Grabber. Branches are built from Rig.Limbs and Grabbers from GetLimbsOfType, so both
 * must list the hands in the same order.
 */
using System.Collections.Generic;
using System.Linq;
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Agent.Humanoid;
using UnityEngine;
using UnityEngine.InputSystem;

namespace GALVOTIA.Video.V012
{
    public class GrabbingHandsAbility : AgentAbilityMulti
    {
        [SerializeField] private Grabber[]          grabbingHands;
        private                  AgentRigHumanoid Rig => Agent.Rig as AgentRigHumanoid;

        protected override MultiAbilityInfo CreateMultiAbilityInfo()
        {
            // The limbs are validated before the hand limbs are read for the branch list.
            Rig?.ValidateLimbs();

            return new MultiAbilityInfo(GetDiscreteActionBranches(), 0, "Grabbing Hands Ability");
        }

        private DiscreteBranchInfo[] GetDiscreteActionBranches()
        {
            HumanoidLimb[] handLimbs = Rig.Limbs.Where
                (
                    l => l.LimbType == LimbType.Hand
                )
               .ToArray();

            var actionBranches = new List<DiscreteBranchInfo>();

            foreach (HumanoidLimb h in handLimbs)
            {
                // Each branch has two values, named Release and Grab in that order.
                actionBranches.Add
                (
                    new DiscreteBranchInfo
                    {
                        name          = $"Grab Ability ({h.gameObject.name})",
                        size          = 2,
                        actionIndices = new[] { "Release", "Grab" },
                    }
                );
            }
            return actionBranches.ToArray();
        }


        public override void Initialize()
        {
            base.Initialize();
            InitializeGrabScripts();
        }


        public override void ActivateDiscrete(int[] discreteValues)
        {
            // The branch count equals the hand count, so discreteValues[i] drives
            // grabbingHands[i].
            for (var i = 0; i < grabbingHands.Length; i++)
                grabbingHands[i].Execute(discreteValues[i]);
        }


        /// <summary>
        /// This collects the rigidbody held by each hand, so holding with both hands gives two
        /// entries; it returns false with an empty list when no hand holds anything.
        /// </summary>
        public bool IsGrabbingSomething(out List<Rigidbody> otherRbs)
        {
            otherRbs = new List<Rigidbody>();
            bool grabbing = false;
            foreach (Grabber hand in grabbingHands)
            {
                if (hand.GrabbedObject)
                {
                    otherRbs.Add(hand.GrabbedObject);
                    grabbing = true;
                }
            }
            return grabbing;
        }


        private void InitializeGrabScripts()
        {
            var handLimbs = Rig.GetLimbsOfType(LimbType.Hand);

            for (int i = 0; i < handLimbs.Length; i++)
            {
                handLimbs[i].Initialize();

                // A trigger sphere at the hand's center, at 1.2 times the hand's scale, feeds an
                // AgentInteractionTrigger that is filtered to rigidbodies.
                var grabTrigger = new GameObject("Grab Trigger", typeof(SphereCollider))
                {
                    transform =
                    {
                        parent = handLimbs[i].transform,
                        localScale = new Vector3(1.2f, 1.2f, 1.2f),
                        localPosition = Vector3.zero,
                    },
                };
                grabTrigger.GetComponent<SphereCollider>().isTrigger = true;
                var interactionTrigger = grabTrigger.AddComponent<AgentInteractionTrigger>();
                interactionTrigger.interactionFilterType = AgentInteractionTrigger.InteractionFilterType.Rigidbody;

                // The Grabber is added on the hand itself so the Select below finds one Grabber
                // per hand.
                handLimbs[i].gameObject.AddComponent<Grabber>();
            }

            grabbingHands = handLimbs.Select(h => h.GetComponent<Grabber>()).ToArray();
        }


        public override void HeuristicMultiDiscrete(int[] discreteOut)
        {
            if (Keyboard.current.pKey.isPressed)
                discreteOut[0] = (int)Grabber.GrabAction.Grab; //P grabs
            if (Keyboard.current.oKey.isPressed)
                discreteOut[1] = (int)Grabber.GrabAction.Grab; //O grabs

            // This is checked after P and O, so holding the left bracket releases both hands even
            // while P or O is down. Writing to index 1 needs at least two branches.
            if (Keyboard.current.leftBracketKey.isPressed)
            {
                discreteOut[0] = (int)Grabber.GrabAction.Release; //[ releases
                discreteOut[1] = (int)Grabber.GrabAction.Release; //[ releases
            }
        }
    }
}
