/// <summary>
/// Body segment categories; OTHER is zero, so it is the default value.
/// </summary>
public enum SegmentType
{
    OTHER,
    CHEST,
    HAND,
    FOOT,
}
