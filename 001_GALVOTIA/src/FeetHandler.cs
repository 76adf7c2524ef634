/// <summary>
/// Handler with priority 3 and no behaviour of its own.
/// </summary>
public class FeetHandler : AgentHandler
{
    public override int GetPriority() => 3;
}
