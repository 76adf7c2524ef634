using GALVOTIA.Scene.Entities;

namespace GALVOTIA.Video.V008
{
    /// <summary>
    /// Shows one team's share of won attempts as a whole percentage, e.g. 2 wins in 3 attempts
    /// reads "67%".
    /// </summary>
    public class WinPercentageDisplay : TextDisplay
    {
        private int wins;
        private int attempts;

        /// <summary>
        /// Counts one finished attempt, won or lost, and refreshes the text.
        /// </summary>
        public void UpdateWinPercentageDisplay(bool won)
        {
            attempts++;
            if (won)
            {
                wins++;
            }

            DisplayText($"{100f * wins / attempts:0}%");
        }
    }
}
