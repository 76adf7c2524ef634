/// <summary>
/// Handler with priority 2 and no behaviour of its own.
/// </summary>
public class GrabHandler : AgentHandler
{
    public override int GetPriority() => 2;
}
