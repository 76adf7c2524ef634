using UnityEngine;

namespace GALVOTIA.Recording.Replay
{
    /// <summary>
    /// Base for components whose state is recorded each frame and can be played back. While an
    /// entity replays, the recorded frames drive it; an agent with a replaying entity drops the
    /// actions of its model.
    /// </summary>
    public abstract class ReplayableEntity : MonoBehaviour
    {
        private bool isReplaying;

        /// <summary>
        /// Prepares the entity for recording. Subclasses declare their own Awake, so setup happens
        /// here, called by whoever adds the entity; overrides call base.
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// True while the entity plays back recorded frames.
        /// </summary>
        public bool IsReplaying()
        {
            return isReplaying;
        }
    }
}
