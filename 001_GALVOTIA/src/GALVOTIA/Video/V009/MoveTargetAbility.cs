/*
 * Nudges a chosen object 0.25 units along one world axis per discrete action: 1 steps negative, 2
 * steps positive and 0 leaves it in place. Keys read from ha.Simple drive the heuristic, and in
 * OnDiscreteActivate they also override whatever value arrived, so held keys win over the agent's
 * choice. Initialize stores the start position, and OnReset restores it.
 */
using GALVOTIA.Agent;
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Scene;
using DG.Tweening;
using Drawing;
using MEC;
using UnityEngine;
using Physics = UnityEngine.Physics;

namespace GALVOTIA.Video.V009
{
    public class MoveTargetAbility : AgentAbility, IResettable
    {
        public GameObject objectToMove;

        public Axis axis;

        public override AbilityInfo AbilityInfo { get; } = new AbilityInfo(ActionBufferType.Discrete, "Move", 3);

        private Vector3 movableInitialPosition;
        public enum Axis
        {
            X,
            Y,
            Z
        }
        public override void Initialize()
        {
            base.Initialize();
            movableInitialPosition = objectToMove.transform.position;
        }

        public override float Heuristics()
        {
            var ha = AgentAbility.ha.Simple;
            if (ha.Down.IsPressed() && axis == Axis.Z)
                return 1f;
            if (ha.Up.IsPressed() && axis == Axis.Z)
                return 2f;
            if (ha.Left.IsPressed() && axis == Axis.X)
                return 1f;
            if (ha.Right.IsPressed() && axis == Axis.X)
                return 2f;
        
            return 0f;
        }
        protected override void OnDiscreteActivate(int value)
        {
            var ha = AgentAbility.ha.Simple;
            // The checks run in order and later ones win, so Right overrides Left when both are
            // held. Axis.Y has no keys and always uses the incoming value.
            if (ha.Down.IsPressed() && axis == Axis.Z)
                value = 1;
            if (ha.Up.IsPressed() && axis == Axis.Z)
                value = 2;
            if (ha.Left.IsPressed() && axis == Axis.X)
                value = 1;
            if (ha.Right.IsPressed() && axis == Axis.X)
                value = 2;
            if (value == 1)
            {
                Debug.Log($"Agent test ability value 1 pressed! on axis {axis}");
            }
            else if(value == 2)
            {
                Debug.Log($"Agent test ability value 2 pressed! on axis {axis}");
            }
            Execute(value);
        }
        protected override void Execute(float value)
        {
            var dir = 0f;
            if (value == 1)
            {
                dir = -1f;
            }
            else if (value == 2)
            {
                dir = 1f;
            }

            var axisDirection = Vector3.zero;

            if (axis == Axis.X)
            {
                axisDirection = Vector3.right;
            }

            if (axis == Axis.Y)
            {
                axisDirection = Vector3.up;
            }

            if (axis == Axis.Z)
            {
                axisDirection = Vector3.forward;
            }

            // Each call moves exactly one step, so value 2 on Axis.X applied ten times moves the
            // object +2.5 in x.
            objectToMove.transform.position += axisDirection * dir * 0.25f;

            
        }

        public void OnReset()
        {
            objectToMove.transform.position = movableInitialPosition;
            // Also returns the first child Canvas to its parent's origin.
            GetComponentInChildren<Canvas>().transform.localPosition = Vector3.zero;
        }
    }
}
