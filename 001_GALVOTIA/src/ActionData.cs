/// <summary>
/// Pairs a predicted strength value with the body segment it applies to.
/// </summary>
public struct ActionData
{
    public float strengthPred;
    public BodySegment segment;
}
