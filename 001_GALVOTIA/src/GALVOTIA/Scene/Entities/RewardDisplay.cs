/*
 * A text display tagged with a public agent name.
 */
using UnityEngine;

namespace GALVOTIA.Scene.Entities
{
    public class RewardDisplay : TextDisplay
    {
        public string AgentName;
    }
}
