/*
 * Keeps at most one ability object per concrete type and hands it back by the type the caller asks
 * for.
 */
using System;
using System.Collections.Generic;
using GALVOTIA.Agent.Abilities;

namespace GALVOTIA.Agent
{
    public class AbilityMediator
    {
        private Dictionary<Type, AgentAbility> _abilities = new();

        public void RegisterAbility<T>(T ability) where T : AgentAbility
        {
            _abilities ??= new Dictionary<Type, AgentAbility>();
            // The key is the runtime type rather than T, so a subclass registered through a
            // base-typed reference is found only by asking for the subclass; registering the same
            // type again replaces the earlier entry.
            _abilities[ability.GetType()] = ability;
        }

        public T GetAbility<T>() where T : AgentAbility
        {
            return _abilities.TryGetValue(typeof(T), out var ability) ? ability as T : null;
        }

        public bool TryGetAbility<T>(out T ability) where T : AgentAbility
        {
            if (_abilities.TryGetValue(typeof(T), out var requestedAbility))
            {
                ability = requestedAbility as T;
                return true;
            }
            else
            {
                ability = null;
                return false;
            }
        }
    }
}
