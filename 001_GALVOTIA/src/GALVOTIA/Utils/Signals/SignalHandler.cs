using System.Collections.Generic;

namespace GALVOTIA.Utils.Signals
{
    /// <summary>
    /// Short-lived named signals of one agent, such as "died" or "jumped". A pushed signal stays
    /// active until the next ResetSignals; the agent resets them at the start of every action step
    /// and at the end of an episode, so a signal pushed during an action can be read until the next
    /// action arrives.
    /// </summary>
    public class SignalHandler
    {
        private readonly HashSet<string> activeSignals = new();

        /// <summary>
        /// Activates the signal. Pushing an active signal again changes nothing.
        /// </summary>
        public void PushSignal(string signal)
        {
            activeSignals.Add(signal);
        }

        /// <summary>
        /// Clears every active signal.
        /// </summary>
        public void ResetSignals()
        {
            activeSignals.Clear();
        }

        /// <summary>
        /// True when the signal was pushed since the last reset.
        /// </summary>
        public bool IsSignalActive(string signal)
        {
            return activeSignals.Contains(signal);
        }
    }
}
