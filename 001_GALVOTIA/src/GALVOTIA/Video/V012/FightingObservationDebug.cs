/*
 * Builds a TextMeshPro readout of the selected agent's observations, with inspector toggles
 * choosing which parts to include. FightingAIDevDebug calls UpdateDebugText each frame with a
 * growing index. The index is wrapped over the Alberts and then the Kais, bounds-checked against
 * the chosen list, and handed to UpdateAgentDebugText. That method finds the agent's
 * FightingHandler and appends, in a fixed order, the whole-agent observations, each enabled limb's
 * observations, and then the muscle, foot-corner and foot-friction observations.
 */
using TMPro;

using UnityEngine;

namespace GALVOTIA.Video.V012
{
    public class FightingObservationDebug : MonoBehaviour
    {
        /// <summary>
        /// This label is taken from the same GameObject in Awake, and it is rewritten on every
        /// update.
        /// </summary>
        private TextMeshProUGUI text;

        [Header("Agent Observation")]
        [SerializeField]
        private bool AgentObservations;

        [Header("Upper Body Observation")]
        [SerializeField]
        private bool Head;
        [SerializeField]
        private bool Chest;
        [SerializeField]
        private bool Waist;
        [SerializeField]
        private bool Hips;

        [Header("Arms Observation")]
        [SerializeField]
        private bool Left_UpperArm;
        [SerializeField]
        private bool Right_UpperArm;
        [SerializeField]
        private bool Left_LowerArm;
        [SerializeField]
        private bool Right_LowerArm;
        [SerializeField]
        private bool Left_Hand;
        [SerializeField]
        private bool Right_Hand;

        [Header("Legs Observation")]
        [SerializeField]
        private bool Left_UpperLeg;
        [SerializeField]
        private bool Right_UpperLeg;
        [SerializeField]
        private bool Left_LowerLeg;
        [SerializeField]
        private bool Right_LowerLeg;
        [SerializeField]
        private bool Left_Foot;
        [SerializeField]
        private bool Right_Foot;

        [Header("Miscellaneous Observation")]
        [SerializeField]
        private bool MuscleStrengthRatios;
        [SerializeField]
        private bool FootCorner;
        [SerializeField]
        private bool FootFriction;

        private void Awake()
        {
            text = GetComponent<TextMeshProUGUI>();
        }

        #region UpdateDebugText
        /// <summary>
        /// The list is read from the singleton's room on every call, so agents added or removed
        /// between frames are picked up.
        /// </summary>
        private void UpdateAlbertDebugText(int index = 0)
        {
            var alberts = FightingAIDevDebug.Instance.specificRoomController.alberts;

            // An index of Count or more means the agent is absent, and the label stays empty.
            if (alberts.Count < index+1)
                return;

            UpdateAgentDebugText("Albert", index, alberts);
        }
        private void UpdateKaiDebugText(int index = 0)
        {
            var kais = FightingAIDevDebug.Instance.specificRoomController.kais;

            if (kais.Count < index+1)
                return;

            UpdateAgentDebugText("Kai", index, kais);
        }
        private void UpdateAgentDebugText(string name, int index, System.Collections.Generic.List<GALVOTIAAgentController> agents)
        {
            // The header is assigned rather than appended, so each frame starts a fresh readout
            // with a blank line under the title.
            text.text = $"{FightingAIDevDebug.AddSectionTitle($"{name} {index}'s Observations")}\n";

            var agentHandler = agents[index].GetComponentInChildren<FightingHandler>();
            // When the agent has no FightingHandler, only the header is shown, without the
            // trailing newline added at the end.
            if (agentHandler == null)
                return;

            if (AgentObservations)
                text.text += agentHandler.GetObservationsAsString();

            #region Upper Body
            // Each limb toggle passes the handler's field for that limb to GetLimbData and appends
            // the string of the returned object. Upper-body limbs come in the order head, chest,
            // waist, hips.
            if (Head)
                text.text += agentHandler.GetLimbData(agentHandler.Head).GetObservationsAsString();
            if (Chest)
                text.text += agentHandler.GetLimbData(agentHandler.Chest).GetObservationsAsString();
            if (Waist)
                text.text += agentHandler.GetLimbData(agentHandler.Waist).GetObservationsAsString();
            if (Hips)
                text.text += agentHandler.GetLimbData(agentHandler.Hips).GetObservationsAsString();
            #endregion

            #region Arms
            // For the arms, left comes before right at each level, going upper arm, lower arm,
            // hand.
            if (Left_UpperArm)
                text.text += agentHandler.GetLimbData(agentHandler.Left_UpperArm).GetObservationsAsString();
            if (Right_UpperArm)
                text.text += agentHandler.GetLimbData(agentHandler.Right_UpperArm).GetObservationsAsString();

            if (Left_LowerArm)
                text.text += agentHandler.GetLimbData(agentHandler.Left_LowerArm).GetObservationsAsString();
            if (Right_LowerArm)
                text.text += agentHandler.GetLimbData(agentHandler.Right_LowerArm).GetObservationsAsString();

            if (Left_Hand)
                text.text += agentHandler.GetLimbData(agentHandler.Left_Hand).GetObservationsAsString();
            if (Right_Hand)
                text.text += agentHandler.GetLimbData(agentHandler.Right_Hand).GetObservationsAsString();
            #endregion

            #region Legs
            // The legs follow the same left-then-right order, going upper leg, lower leg, foot.
            if (Left_UpperLeg)
                text.text += agentHandler.GetLimbData(agentHandler.Left_UpperLeg).GetObservationsAsString();
            if (Right_UpperLeg)
                text.text += agentHandler.GetLimbData(agentHandler.Right_UpperLeg).GetObservationsAsString();

            if (Left_LowerLeg)
                text.text += agentHandler.GetLimbData(agentHandler.Left_LowerLeg).GetObservationsAsString();
            if (Right_LowerLeg)
                text.text += agentHandler.GetLimbData(agentHandler.Right_LowerLeg).GetObservationsAsString();

            if (Left_Foot)
                text.text += agentHandler.GetLimbData(agentHandler.Left_Foot).GetObservationsAsString();
            if (Right_Foot)
                text.text += agentHandler.GetLimbData(agentHandler.Right_Foot).GetObservationsAsString();
            #endregion

            // These miscellaneous strings come straight from the handler, not from per-limb data.
            if (MuscleStrengthRatios)
                text.text += agentHandler.GetMuscleStrengthRatioObservationsAsString();
            if (FootCorner)
                text.text += agentHandler.GetFootCornersObservationsAsString();
            if (FootFriction)
                text.text += agentHandler.GetFootFrictionObservationsAsString();

            // The readout ends with a newline after whatever sections were enabled.
            text.text += "\n";
        }

        public void UpdateDebugText(int agentIndex = 0, bool showDebug = true)
        {
            // The label is cleared first, so turning the toggle off blanks it at once.
            text.text = "";

            if (!showDebug)
                return;

            // With 1 Albert and 1 Kai, agentIndex 3 gives 3 % 2 = 1. That is not below 1, so it
            // selects Kai 0. The caller skips this when no agents exist, which avoids a modulo by
            // zero.
            var finalIndex = agentIndex % (FightingAIDevDebug.NumAlberts() + FightingAIDevDebug.NumKais());

            if (finalIndex < FightingAIDevDebug.NumAlberts())
            {
                UpdateAlbertDebugText(finalIndex);
                return;
            }

            // Subtracting the Albert count turns the flat index into a position in the Kai list.
            if (finalIndex < FightingAIDevDebug.NumAlberts() + FightingAIDevDebug.NumKais())
                UpdateKaiDebugText(finalIndex - FightingAIDevDebug.NumAlberts());
        }
        #endregion
    }
}
