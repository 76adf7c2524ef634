/// <summary>
/// Reward call categories: TOTAL plus six call points such as fixed update and observation.
/// </summary>
public enum RewardCallType
{
    TOTAL,
    ATTEMPT_START,
    FIXED_UPDATE,
    OBSERVATION,
    ATTEMPT_END,
    AGENT_END,
    SEGMENT_ACTION,
}
