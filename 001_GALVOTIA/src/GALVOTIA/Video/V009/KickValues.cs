/*
 * A continuous action ability whose activation only stores the incoming value in Value. Execute is
 * empty, so nothing acts on the value here, and type marks it as the x, y or strength part of a
 * kick.
 */
using GALVOTIA.Agent.Abilities;
using System;

namespace GALVOTIA.Video.V009
{
    public class KickValues : AgentValueAbility
    {
        public enum Type
        {
            x,
            y,
            strength
        }

        public Type type;

        public override AbilityInfo AbilityInfo { get; } =
            new(GALVOTIA.Agent.ActionBufferType.Continuous, "Kick Value");

        protected override void OnContinuousActivate(float value) => Value = value;

        protected override void Execute(float value)
        {
        }
    }
}
