/*
 * Adds readings from a FightingHandler to running totals on each counted step, and turns them into
 * averages by dividing by the number of steps counted. SetUp must come first, since it stores the
 * handler, fetches ML-Agents' StatsRecorder and zeroes everything. After that, each
 * HandleFixedUpdateCustomDataCalculation call adds one step to every category.
 * SendCustomDataToTensorboard posts total / updateCounter for each metric under keys grouped by
 * category and agent name, and ResetCustomData starts a new window. The Current_ string methods
 * read the handler live, while the Average_ ones read the same totals that are sent to the
 * recorder.
 */
using UnityEngine;
using Unity.MLAgents;

namespace GALVOTIA.Video.V012 {
    /// <summary>
    /// A plain class, not a component: it has no Unity callbacks of its own, so nothing here runs
    /// unless another object calls its methods.
    /// </summary>
    public class FightingAgentCustomDataTracker {
        /// <summary>
        /// Null until SetUp assigns Academy.Instance.StatsRecorder; every
        /// SendCustomDataToTensorboard_ method writes through it.
        /// </summary>
        private StatsRecorder statsRecorder;

        [Header("Components")]
        public FightingHandler agentHandler;

        [Header("Fighting Agent Custom Data")]
        private float _updateCounter;

        #region Performance
        /// <summary>
        /// Each Performance total is a sum over counted steps: float readings are added as they
        /// come, and yes/no checks add 1 for each step on which they hold.
        /// </summary>
        [Header("Performance")]
        public float totalAgentChestHeight;
        public float totalAverageUpperBodyUpAlignmentWithCubeUp;
        public float totalLegsAlignmentWithCubeUp;
        public float totalOnlyFeetTouchingGround;
        public float totalFootCornersTouchingGround;
        public float totalAverageFeetUpAlignmentWithCubeUp;
        public float totalUpperBodyFacingTarget;
        public float totalLegsFacingTarget;
        public float totalFeetFacingTarget;
        public float totalCubeDistanceToTarget;
        public float totalLeftFeetDistanceToTarget;
        public float totalRightFeetDistanceToTarget;
        public float totalStandingUpright;
        public float totalStandingUprightAndFacingTarget;
        public float totalStandingUprightAndFacingTargetAndNearTarget;
        #endregion Performance

        #region TouchingGround
        /// <summary>
        /// Touching Ground totals are all step counts that rise by at most 1 per step, so their
        /// averages are fractions of steps between 0 and 1, e.g. 30 of 120 steps gives 0.25.
        /// </summary>
        [Header("Touching Ground")]
        public float totalBodyTouchingGround;
        public float totalArmTouchingGround;
        public float totalLegTouchingGround;
        public float totalOnlyLegsTouchingGround;
        public float totalInAir;
        #endregion TouchingGround
        #region Straightness
        /// <summary>
        /// Upright totals sum the up-alignment reading of each body part plus the spacing between
        /// the feet, one sample per counted step.
        /// </summary>
        [Header("Upright")]
        public float totalHeadUpAlignmentWithCubeUp;
        public float totalChestUpAlignmentWithCubeUp;
        public float totalWaistUpAlignmentWithCubeUp;
        public float totalHipUpAlignmentWithCubeUp;
        public float totalLeftFootUpAlignmentWithCubeUp;
        public float totalRightFootUpAlignmentWithCubeUp;
        public float totalDistanceBetweenFeet;
        #endregion Straightness
        #region Movement
        /// <summary>
        /// Facing Target totals sum the forward-alignment reading of each body part, one sample per
        /// counted step.
        /// </summary>
        [Header("Facing Target Data")]
        public float totalHeadForwardAlignmentWithCubeForward;
        public float totalChestForwardAlignmentWithCubeForward;
        public float totalWaistForwardAlignmentWithCubeForward;
        public float totalHipForwardAlignmentWithCubeForward;
        public float totalLeftFootForwardAlignmentWithCubeForward;
        public float totalRightFootForwardAlignmentWithCubeForward;
        #endregion Movement

        /// <summary>
        /// The getter returns 1 whenever the raw count is zero or below, so every total /
        /// updateCounter division stays finite: with no steps counted the totals are 0 and the
        /// averages read 0 / 1 = 0. The setter stores the value unchanged in the raw field.
        /// </summary>
        public float updateCounter {       
            get {
                if (_updateCounter <= 0f) {
                    return 1f;
                }
                return _updateCounter;
            }        
            set => _updateCounter = value; 
        }

        

        #region FormattedString
        /// <summary>
        /// Reads the count through the property, so a freshly reset tracker prints 1 rather than 0,
        /// because the property reports 1 for a zero count.
        /// </summary>
        public string GetUpdateCounterAsString() {
            if (updateCounter == 0f) {
                return "";
            }
            string str = "";
            str += string.Format("Update Counter: {0}\n", updateCounter);
           
            str += "\n";
            return str;
        }
        #endregion FormattedString

        #region Performance
        /// <summary>
        /// Zeroes only the Performance totals; ResetCustomData calls it together with the other
        /// three category resets and the counter reset, so totals and count start over together.
        /// </summary>
        private void Reset_Performance() {
            totalAgentChestHeight = 0f;
            totalAverageUpperBodyUpAlignmentWithCubeUp = 0f;
            totalLegsAlignmentWithCubeUp = 0f;
            totalOnlyFeetTouchingGround = 0f;
            totalFootCornersTouchingGround = 0f;
            totalAverageFeetUpAlignmentWithCubeUp = 0f;
            totalUpperBodyFacingTarget = 0f;
            totalLegsFacingTarget = 0f;
            totalFeetFacingTarget = 0f;
            totalCubeDistanceToTarget = 0f;
            totalLeftFeetDistanceToTarget = 0f;
            totalRightFeetDistanceToTarget = 0f;
            totalStandingUpright = 0f;
            totalStandingUprightAndFacingTarget = 0f;
            totalStandingUprightAndFacingTargetAndNearTarget = 0f;
        }

        /// <summary>
        /// Adds one sample of each Performance reading. It runs in the same call as the counter
        /// increment, so each total holds exactly one sample per counted step.
        /// </summary>
        private void HandleFixedUpdate_Performance() {
            totalAgentChestHeight += agentHandler.GetChestHeight();
            totalAverageUpperBodyUpAlignmentWithCubeUp += agentHandler.GetAverageUpperBodyUpAlignmentWithCubeUp();
            totalLegsAlignmentWithCubeUp += agentHandler.GetAverageLegUpAlignmentWithCubeUp();
            // Boolean checks add 1 only on steps where they hold, so dividing by the step count
            // gives the share of steps, e.g. true on 45 of 60 steps averages 0.75.
            if (agentHandler.OnlyFeetTouchingGround()) {
                totalOnlyFeetTouchingGround += 1;
            }
            // Adds the number of foot corners in contact on this step, so its average is a mean
            // corner count per step rather than a fraction.
            totalFootCornersTouchingGround += agentHandler.GetNumFootCornersTouchingGround();
            totalAverageFeetUpAlignmentWithCubeUp += agentHandler.GetAverageFeetUpAlignmentWithCubeUp();
            totalUpperBodyFacingTarget += agentHandler.GetAverageUpperBodyForwardAlignmentWithCubeForward();
            totalLegsFacingTarget += agentHandler.GetAverageLegsForwardAlignmentWithCubeForward();
            totalFeetFacingTarget += agentHandler.GetAverageFeetForwardAlignmentWithCubeForward();
            totalCubeDistanceToTarget += agentHandler.CubeDistanceToTheTarget;
            totalLeftFeetDistanceToTarget += agentHandler.GetLeftFootDistanceToTheTarget();
            totalRightFeetDistanceToTarget += agentHandler.GetRightFootDistanceToTheTarget();
            // The same 1f argument is passed here and in the Current_ string, so the live value
            // and the averaged value use the same test; changing one without the other makes them
            // disagree.
            if (agentHandler.IsStandingUpright(1f)) {
                totalStandingUpright += 1;
            }
            if (agentHandler.IsStandingUprightAndFacingTarget(1f)) {
                totalStandingUprightAndFacingTarget += 1;
            }
            if (agentHandler.IsStandingUprightAndFacingTargetAndNearTarget(1f)) {
                totalStandingUprightAndFacingTargetAndNearTarget += 1;
            }
        }

        /// <summary>
        /// Builds a text block from live handler readings at call time. It uses no totals and does
        /// not depend on the step count, so it works right after SetUp. The heading is wrapped in a
        /// bold rich-text tag, and blank lines separate the groups.
        /// </summary>
        public string GetCustomDataAsString_Current_Performance() {
            string str = "";
            str += "<b>Current Performance</b>\n";
            str += string.Format("Agent Chest Height: {0}\n", agentHandler.GetChestHeight());
            str += string.Format("Upper Body Up Alignment With Cube Up: {0}\n", agentHandler.GetAverageUpperBodyUpAlignmentWithCubeUp());
            str += string.Format("Legs Alignment With Cube Up: {0}\n", agentHandler.GetAverageLegUpAlignmentWithCubeUp());
            str += "\n";
            str += string.Format("Only Feet Touching Ground: {0}\n", agentHandler.OnlyFeetTouchingGround());
            str += string.Format("Foot Corners Touching Ground: {0}\n", agentHandler.GetNumFootCornersTouchingGround());
            str += string.Format("Feet Up Alignment With Cube Up: {0}\n", agentHandler.GetAverageFeetUpAlignmentWithCubeUp());
            str += "\n";
            str += string.Format("Upper Body Facing Target: {0}\n", agentHandler.GetAverageUpperBodyForwardAlignmentWithCubeForward());
            str += string.Format("Legs Facing Target: {0}\n", agentHandler.GetAverageLegsForwardAlignmentWithCubeForward());
            str += string.Format("Feet Facing Target: {0}\n", agentHandler.GetAverageFeetForwardAlignmentWithCubeForward());
            str += "\n";
            str += string.Format("Cube Distance To Target: {0}\n", agentHandler.CubeDistanceToTheTarget);
            str += string.Format("Left Feet Distance To Target: {0}\n", agentHandler.GetLeftFootDistanceToTheTarget());
            str += string.Format("Right Feet Distance To Target: {0}\n", agentHandler.GetRightFootDistanceToTheTarget());
            str += "\n";
            str += string.Format("Standing Upright: {0}\n", agentHandler.IsStandingUpright(1f));
            str += string.Format("Standing Upright And Facing Target: {0}\n", agentHandler.IsStandingUprightAndFacingTarget(1f));
            str += string.Format("Standing Upright And Facing Target And Near Target: {0}\n", agentHandler.IsStandingUprightAndFacingTargetAndNearTarget(1f));
            str += "\n";

            return str;
        }

        /// <summary>
        /// Posts one average per Performance total under Performance/&lt;agent name&gt;/Average
        /// ..., using the controller only for its name, so two agents with the same name write to
        /// the same keys. With its default aggregation, ML-Agents' StatsRecorder averages repeated
        /// Add calls to one key within a summary period.
        /// </summary>
        private void SendCustomDataToTensorboard_Performance(GALVOTIAAgentController agentController) {
            statsRecorder.Add("Performance/" + agentController.AgentName + "/Average Agent Chest Height", totalAgentChestHeight / updateCounter);
            statsRecorder.Add("Performance/" + agentController.AgentName + "/Average Upper Body Up Alignment With Cube Up", totalAverageUpperBodyUpAlignmentWithCubeUp / updateCounter);
            statsRecorder.Add("Performance/" + agentController.AgentName + "/Average Leg Alignment With Cube Up", totalLegsAlignmentWithCubeUp / updateCounter);
            statsRecorder.Add("Performance/" + agentController.AgentName + "/Average Only Feet Touching Ground", totalOnlyFeetTouchingGround / updateCounter);
            statsRecorder.Add("Performance/" + agentController.AgentName + "/Average Foot Corners Touching Ground", totalFootCornersTouchingGround / updateCounter);
            statsRecorder.Add("Performance/" + agentController.AgentName + "/Average Feet Up Alignment With Cube Up", totalAverageFeetUpAlignmentWithCubeUp / updateCounter);
            statsRecorder.Add("Performance/" + agentController.AgentName + "/Average Upper Body Facing Target", totalUpperBodyFacingTarget / updateCounter);
            statsRecorder.Add("Performance/" + agentController.AgentName + "/Average Legs Facing Target", totalLegsFacingTarget / updateCounter);
            statsRecorder.Add("Performance/" + agentController.AgentName + "/Average Feet Facing Target", totalFeetFacingTarget / updateCounter);
            statsRecorder.Add("Performance/" + agentController.AgentName + "/Average Cube Distance To Target", totalCubeDistanceToTarget / updateCounter);
            statsRecorder.Add("Performance/" + agentController.AgentName + "/Average Left Feet Distance To Target", totalLeftFeetDistanceToTarget / updateCounter);
            statsRecorder.Add("Performance/" + agentController.AgentName + "/Average Right Feet Distance To Target", totalRightFeetDistanceToTarget / updateCounter);
            statsRecorder.Add("Performance/" + agentController.AgentName + "/Average Standing Upright", totalStandingUpright / updateCounter);
            statsRecorder.Add("Performance/" + agentController.AgentName + "/Average Standing Upright And Facing Target", totalStandingUprightAndFacingTarget / updateCounter);
            statsRecorder.Add("Performance/" + agentController.AgentName + "/Average Standing Upright And Facing Target And Near Target", totalStandingUprightAndFacingTargetAndNearTarget / updateCounter);
        }

        /// <summary>
        /// Uses the same divisions as the Tensorboard method, so the text shows exactly the values
        /// that would be posted at this moment.
        /// </summary>
        public string GetCustomDataAsString_Average_Performance() {
            string str = "";
            str += "<b>Average Performance</b>\n";
            str += string.Format("Average Agent Chest Height: {0}\n", (totalAgentChestHeight / updateCounter));
            str += string.Format("Average Upper Body Up Alignment With Cube Up: {0}\n", (totalAverageUpperBodyUpAlignmentWithCubeUp / updateCounter));
            str += string.Format("Average Legs Alignment With Cube Up: {0}\n", (totalLegsAlignmentWithCubeUp / updateCounter));
            str += "\n";
            str += string.Format("Average Only Feet Touching Ground: {0}\n", (totalOnlyFeetTouchingGround / updateCounter));
            str += string.Format("Average Foot Corners Touching Ground: {0}\n", (totalFootCornersTouchingGround / updateCounter));
            str += string.Format("Average Feet Up Alignment With Cube Up: {0}\n", (totalAverageFeetUpAlignmentWithCubeUp / updateCounter));
            str += "\n";
            str += string.Format("Average Upper Body Facing Target: {0}\n", (totalUpperBodyFacingTarget / updateCounter));
            str += string.Format("Average Legs Facing Target: {0}\n", (totalLegsFacingTarget / updateCounter));
            str += string.Format("Average Feet Facing Targetp: {0}\n", (totalFeetFacingTarget / updateCounter));
            str += "\n";
            str += string.Format("Average Cube Distance To Target: {0}\n", (totalCubeDistanceToTarget / updateCounter));
            str += string.Format("Average Left Feet Distance To Target: {0}\n", (totalLeftFeetDistanceToTarget / updateCounter));
            str += string.Format("Average Right Feet Distance To Target: {0}\n", (totalRightFeetDistanceToTarget / updateCounter));
            str += "\n";
            str += string.Format("Average Standing Upright: {0}\n", (totalStandingUpright / updateCounter));
            str += string.Format("Average Standing Upright And Facing Target: {0}\n", (totalStandingUprightAndFacingTarget / updateCounter));
            str += string.Format("Average Standing Upright And Facing Target And Near Target: {0}\n", (totalStandingUprightAndFacingTargetAndNearTarget / updateCounter));
            str += "\n";

            return str;
        }
        #endregion Performance
        #region TouchingGround
        /// <summary>
        /// Zeroes the five step counters of the Touching Ground group.
        /// </summary>
        private void Reset_TouchingGround() {
            totalBodyTouchingGround = 0f;
            totalArmTouchingGround = 0f;
            totalLegTouchingGround = 0f;
            totalOnlyLegsTouchingGround = 0f;
            totalInAir = 0f;
        }

        /// <summary>
        /// Each check is separate, so one step can add to several counters; for example, an arm and
        /// a leg touching together add 1 to both totals. The left-or-right checks count a step once
        /// even when both limbs touch.
        /// </summary>
        private void HandleFixedUpdate_TouchingGround() {
            if (agentHandler.UpperBodyTouchingGround()) {
                totalBodyTouchingGround += 1;
            }
            if (agentHandler.LeftArmTouchingGround() || agentHandler.RightArmTouchingGround()) {
                totalArmTouchingGround += 1;
            }
            if (agentHandler.LeftLegTouchingGround() || agentHandler.RightLegTouchingGround()) {
                totalLegTouchingGround += 1;
            }
            if (agentHandler.OnlyLegsTouchingGround()) {
                totalOnlyLegsTouchingGround += 1;
            }
            if (agentHandler.NoLimbsTouchingGround()) {
                totalInAir += 1;
            }
        }

        /// <summary>
        /// Reports live contact checks for the current step as True/False text. It uses the same
        /// left-or-right combinations as the accumulation, so the live and averaged views match.
        /// </summary>
        public string GetCustomDataAsString_Current_TouchingGround() {
            string str = "";
            str += "<b>Current Touching Ground</b>\n";
            str += string.Format("Current Body Touching Ground: {0}\n", agentHandler.UpperBodyTouchingGround());
            str += string.Format("Current Arm Touching Ground: {0}\n", (agentHandler.LeftArmTouchingGround() || agentHandler.RightArmTouchingGround()));
            str += string.Format("Current Leg Touching Ground: {0}\n", (agentHandler.LeftLegTouchingGround() || agentHandler.RightLegTouchingGround()));
            str += string.Format("Current Only Legs Touching Ground: {0}\n", agentHandler.OnlyLegsTouchingGround());
            str += string.Format("Current In Air: {0}\n", agentHandler.NoLimbsTouchingGround());
            str += "\n";

            return str;
        }

        /// <summary>
        /// Each value posted here is the share of counted steps on which the check held, under the
        /// Touching Ground/&lt;agent name&gt;/ prefix.
        /// </summary>
        private void SendCustomDataToTensorboard_TouchingGround(GALVOTIAAgentController agentController) {

            statsRecorder.Add("Touching Ground/" + agentController.AgentName + "/Average Body Touching Ground", totalBodyTouchingGround / updateCounter);
            statsRecorder.Add("Touching Ground/" + agentController.AgentName + "/Average Arm Touching Ground", totalArmTouchingGround / updateCounter);
            statsRecorder.Add("Touching Ground/" + agentController.AgentName + "/Average Leg Touching Ground", totalLegTouchingGround / updateCounter);
            statsRecorder.Add("Touching Ground/" + agentController.AgentName + "/Average Only Legs Touching Ground", totalOnlyLegsTouchingGround / updateCounter);
            statsRecorder.Add("Touching Ground/" + agentController.AgentName + "/Average In Air", totalInAir / updateCounter);
        }

        /// <summary>
        /// Same step fractions that the Tensorboard method posts, formatted as text.
        /// </summary>
        public string GetCustomDataAsString_Average_TouchingGround() {
            string str = "";
            str += "<b>Average Touching Ground</b>\n";
            str += string.Format("Average Body Touching Ground: {0}\n", (totalBodyTouchingGround / updateCounter));
            str += string.Format("Average Arm Touching Ground: {0}\n", (totalArmTouchingGround / updateCounter));
            str += string.Format("Average Leg Touching Ground: {0}\n", (totalLegTouchingGround / updateCounter));
            str += string.Format("Average Only Legs Touching Ground: {0}\n", (totalOnlyLegsTouchingGround / updateCounter));
            str += string.Format("Average In Air: {0}\n", (totalInAir / updateCounter));
            str += "\n";

            return str;
        }
        #endregion TouchingGround

        #region Straightness
        /// <summary>
        /// Zeroes the seven Upright totals, including the distance between the feet, which is a
        /// length rather than an alignment.
        /// </summary>
        private void Reset_Upright() {
            totalHeadUpAlignmentWithCubeUp = 0f;
            totalChestUpAlignmentWithCubeUp = 0f;
            totalWaistUpAlignmentWithCubeUp = 0f;
            totalHipUpAlignmentWithCubeUp = 0f;
            totalLeftFootUpAlignmentWithCubeUp = 0f;
            totalRightFootUpAlignmentWithCubeUp = 0f;
            totalDistanceBetweenFeet = 0f;
        }

        /// <summary>
        /// Adds one sample per body part per counted step; the distance between the feet is summed
        /// the same way, so its average is a mean spacing over the window.
        /// </summary>
        private void HandleFixedUpdate_Upright() {
            totalHeadUpAlignmentWithCubeUp += agentHandler.GetHeadUpAlignmentWithCubeUp();
            totalChestUpAlignmentWithCubeUp += agentHandler.GetChestUpAlignmentWithCubeUp();
            totalWaistUpAlignmentWithCubeUp += agentHandler.GetWaistUpAlignmentWithCubeUp();
            totalHipUpAlignmentWithCubeUp += agentHandler.GetHipsUpAlignmentWithCubeUp();
            totalLeftFootUpAlignmentWithCubeUp += agentHandler.GetLeftFootUpAlignmentWithCubeUp();
            totalRightFootUpAlignmentWithCubeUp += agentHandler.GetRightFootUpAlignmentWithCubeUp();
            totalDistanceBetweenFeet += agentHandler.GetDistanceBetweenFeet();
        }

        /// <summary>
        /// Live readings for this group, taken straight from the handler, so they describe only the
        /// current pose.
        /// </summary>
        public string GetCustomDataAsString_Current_Upright() {
            string str = "";
            str += "<b>Current Straightness</b>\n";
            str += string.Format("Current Head Up Alignment With Cube Up: {0}\n", agentHandler.GetHeadUpAlignmentWithCubeUp());
            str += string.Format("Current Chest Up Alignment With Cube Up: {0}\n", agentHandler.GetChestUpAlignmentWithCubeUp());
            str += string.Format("Current Waist Up Alignment With Cube Up: {0}\n", agentHandler.GetWaistUpAlignmentWithCubeUp());
            str += string.Format("Current Hip Up Alignment With Cube Up: {0}\n", agentHandler.GetHipsUpAlignmentWithCubeUp());
            str += string.Format("Current Left Foot Up Alignment With Cube Up: {0}\n", agentHandler.GetLeftFootUpAlignmentWithCubeUp());
            str += string.Format("Current Right Foot Up Alignment With Cube Up: {0}\n", agentHandler.GetRightFootUpAlignmentWithCubeUp());
            str += string.Format("Current Distance Between Feet: {0}\n", agentHandler.GetDistanceBetweenFeet());
            str += "\n";

            return str;
        }

        /// <summary>
        /// Posts under the Straightness/ prefix although the totals come from the Upright group;
        /// the key string, not the method name, decides the TensorBoard series.
        /// </summary>
        private void SendCustomDataToTensorboard_Upright(GALVOTIAAgentController agentController) {

            statsRecorder.Add("Straightness/" + agentController.AgentName + "/Average Head Up Alignment With Cube Up", totalHeadUpAlignmentWithCubeUp / updateCounter);
            statsRecorder.Add("Straightness/" + agentController.AgentName + "/Average Chest Up Alignment With Cube Up", totalChestUpAlignmentWithCubeUp / updateCounter);
            statsRecorder.Add("Straightness/" + agentController.AgentName + "/Average Waist Up Alignment With Cube Up", totalWaistUpAlignmentWithCubeUp / updateCounter);
            statsRecorder.Add("Straightness/" + agentController.AgentName + "/Average Hip Up Alignment With Cube Up", totalHipUpAlignmentWithCubeUp / updateCounter);
            statsRecorder.Add("Straightness/" + agentController.AgentName + "/Average Left Foot Up Alignment With Cube Up", totalLeftFootUpAlignmentWithCubeUp / updateCounter);
            statsRecorder.Add("Straightness/" + agentController.AgentName + "/Average Right Foot Up Alignment With Cube Up", totalRightFootUpAlignmentWithCubeUp / updateCounter);
            statsRecorder.Add("Straightness/" + agentController.AgentName + "/Average Distance Between Feet", totalDistanceBetweenFeet / updateCounter);
        }


        /// <summary>
        /// Averages the Upright totals over the step count with the same divisions as the posted
        /// stats.
        /// </summary>
        public string GetCustomDataAsString_Average_Upright() {
            string str = "";
            str += "<b>Average Straightness</b>\n";
            str += string.Format("Average Head Up Alignment With Cube Up: {0}\n", (totalHeadUpAlignmentWithCubeUp / updateCounter));
            str += string.Format("Average Chest Up Alignment With Cube Up: {0}\n", (totalChestUpAlignmentWithCubeUp / updateCounter));
            str += string.Format("Average Waist Up Alignment With Cube Up: {0}\n", (totalWaistUpAlignmentWithCubeUp / updateCounter));
            str += string.Format("Average Hip Up Alignment With Cube Up: {0}\n", (totalHipUpAlignmentWithCubeUp / updateCounter));
            str += string.Format("Average Left Foot Up Alignment With Cube Up: {0}\n", (totalLeftFootUpAlignmentWithCubeUp / updateCounter));
            str += string.Format("Average Right Foot Up Alignment With Cube Up: {0}\n", (totalRightFootUpAlignmentWithCubeUp / updateCounter));
            str += string.Format("Average Distance Between Feet: {0}\n", (totalDistanceBetweenFeet / updateCounter));
            str += "\n";

            return str;
        }
        #endregion Straightness

        #region Movement
        /// <summary>
        /// Zeroes the six forward-alignment totals.
        /// </summary>
        private void Reset_FacingTarget() {
            totalHeadForwardAlignmentWithCubeForward = 0f;
            totalChestForwardAlignmentWithCubeForward = 0f;
            totalWaistForwardAlignmentWithCubeForward = 0f;
            totalHipForwardAlignmentWithCubeForward = 0f;
            totalLeftFootForwardAlignmentWithCubeForward = 0f;
            totalRightFootForwardAlignmentWithCubeForward = 0f;
        }

        /// <summary>
        /// Adds one forward-alignment sample per body part per counted step, in the same pattern as
        /// the up-alignment group.
        /// </summary>
        private void HandleFixedUpdate_FacingTarget() {
            totalHeadForwardAlignmentWithCubeForward += agentHandler.GetHeadForwardAlignmentWithCubeForward();
            totalChestForwardAlignmentWithCubeForward += agentHandler.GetChestForwardAlignmentWithCubeForward();
            totalWaistForwardAlignmentWithCubeForward += agentHandler.GetWaistForwardAlignmentWithCubeForward();
            totalHipForwardAlignmentWithCubeForward += agentHandler.GetHipForwardAlignmentWithCubeForward();
            totalLeftFootForwardAlignmentWithCubeForward += agentHandler.GetLeftFootForwardAlignmentWithCubeForward();
            totalRightFootForwardAlignmentWithCubeForward += agentHandler.GetRightFootForwardAlignmentWithCubeForward();
        }

        /// <summary>
        /// Live forward-alignment readings for the current step only; no totals are involved.
        /// </summary>
        public string GetCustomDataAsString_Current_FacingTarget() {
            string str = "";
            str += "<b>Current Facing Target</b>\n";
            str += string.Format("Current Head Forward Alignment With Cube Forward: {0}\n", agentHandler.GetHeadForwardAlignmentWithCubeForward());
            str += string.Format("Current Chest Forward Alignment With Cube Forward: {0}\n", agentHandler.GetChestForwardAlignmentWithCubeForward());
            str += string.Format("Current Waist Forward Alignment With Cube Forward: {0}\n", agentHandler.GetWaistForwardAlignmentWithCubeForward());
            str += string.Format("Current Hip Forward Alignment With Cube Forward: {0}\n", agentHandler.GetHipForwardAlignmentWithCubeForward());
            str += string.Format("Current Left Foot Forward Alignment With Cube Forward: {0}\n", agentHandler.GetLeftFootForwardAlignmentWithCubeForward());
            str += string.Format("Current Right Foot Forward Alignment With Cube Forward: {0}\n", agentHandler.GetRightFootForwardAlignmentWithCubeForward());
            str += "\n";

            return str;
        }

        /// <summary>
        /// Keys use the FacingTarget/ prefix; renaming it starts a new series in TensorBoard rather
        /// than continuing the old one.
        /// </summary>
        private void SendCustomDataToTensorboard_FacingTarget(GALVOTIAAgentController agentController) {

            statsRecorder.Add("FacingTarget/" + agentController.AgentName + "/Average Head Forward Alignment With Cube Forward", totalHeadForwardAlignmentWithCubeForward / updateCounter);
            statsRecorder.Add("FacingTarget/" + agentController.AgentName + "/Average Chest Forward Alignment With Cube Forward", totalChestForwardAlignmentWithCubeForward / updateCounter);
            statsRecorder.Add("FacingTarget/" + agentController.AgentName + "/Average Waist Forward Alignment With Cube Forward", totalWaistForwardAlignmentWithCubeForward / updateCounter);
            statsRecorder.Add("FacingTarget/" + agentController.AgentName + "/Average Hip Forward Alignment With Cube Forward", totalHipForwardAlignmentWithCubeForward / updateCounter);
            statsRecorder.Add("FacingTarget/" + agentController.AgentName + "/Average Left Foot Forward Alignment With Cube Forward", totalLeftFootForwardAlignmentWithCubeForward / updateCounter);
            statsRecorder.Add("FacingTarget/" + agentController.AgentName + "/Average Right Foot Forward Alignment With Cube Forward", totalRightFootForwardAlignmentWithCubeForward / updateCounter);
        }

        /// <summary>
        /// Text form of the same forward-alignment averages that the Tensorboard method posts.
        /// </summary>
        public string GetCustomDataAsString_Average_FacingTarget() {
            string str = "";
            str += "<b>Average Facing Target</b>\n";
            str += string.Format("Average Head Forward Alignment With Cube Forward: {0}\n", (totalHeadForwardAlignmentWithCubeForward / updateCounter));
            str += string.Format("Average Chest Forward Alignment With Cube Forward: {0}\n", (totalChestForwardAlignmentWithCubeForward / updateCounter));
            str += string.Format("Average Waist Forward Alignment With Cube Forward: {0}\n", (totalWaistForwardAlignmentWithCubeForward / updateCounter));
            str += string.Format("Average Hip Forward Alignment With Cube Forward: {0}\n", (totalHipForwardAlignmentWithCubeForward / updateCounter));
            str += string.Format("Average Left Foot Forward Alignment With Cube Forward: {0}\n", (totalLeftFootForwardAlignmentWithCubeForward / updateCounter));
            str += string.Format("Average Right Foot Forward Alignment With Cube Forward: {0}\n", (totalRightFootForwardAlignmentWithCubeForward / updateCounter));
            str += "\n";

            return str;
        }
        #endregion Movement

        /// <summary>
        /// Must run before any other method: it stores the handler that every step and string
        /// method reads, fetches the shared StatsRecorder from the Academy singleton, and zeroes
        /// all totals. Reading Academy.Instance creates the Academy if none exists yet.
        /// </summary>
        public void SetUp(FightingHandler agentHandler) {
            this.agentHandler = agentHandler;

            statsRecorder = Academy.Instance.StatsRecorder;
            ResetCustomData();
        }

        /// <summary>
        /// Zeroes the counter and every category total together. Resetting only one side would
        /// divide old sums by a new count, e.g. a 100-step sum over a count of 10 reads ten times
        /// too high.
        /// </summary>
        public void ResetCustomData() {
            // Goes through the property setter, which stores 0 in the raw field.
            updateCounter = 0f;
            Reset_Performance();
            Reset_TouchingGround();
            Reset_Upright();
            Reset_FacingTarget();
        }

        /// <summary>
        /// Counts one step and takes one sample in every category. Call it once per step that
        /// should be averaged, since an extra call adds both a count and another sample.
        /// </summary>
        public void HandleFixedUpdateCustomDataCalculation() {
            // Increments the raw field, not the property: the property reads 1 when the count is
            // 0, so updateCounter += 1 would jump the first step from 0 to 2. That would skew
            // every average, e.g. 10 samples divided by 11.
            _updateCounter += 1;
            HandleFixedUpdate_Performance();
            HandleFixedUpdate_TouchingGround();
            HandleFixedUpdate_Upright();
            HandleFixedUpdate_FacingTarget();
        }

        /// <summary>
        /// Posts the averages of all four categories for this agent. The totals are left as they
        /// are, so later sends without a reset report averages over a longer window.
        /// </summary>
        public void SendCustomDataToTensorboard(GALVOTIAAgentController agentController) {
            if (updateCounter == 0f) {
                return;
            }
            SendCustomDataToTensorboard_Performance(agentController);
            SendCustomDataToTensorboard_TouchingGround(agentController);
            SendCustomDataToTensorboard_Upright(agentController);
            SendCustomDataToTensorboard_FacingTarget(agentController);            
        }
    }
}
