/// <summary>
/// Pairs the agent's disabled and randomized flags, built on each action step and passed to ability
/// processing.
/// </summary>
public struct ActionBufferData
{
    public ActionBufferData(bool isDisabled, bool isRandomized)
    {
        IsDisabled = isDisabled;
        IsRandomized = isRandomized;
    }

    public bool IsDisabled { get; set; }

    public bool IsRandomized { get; set; }
}
