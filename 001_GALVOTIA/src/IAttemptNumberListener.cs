/// <summary>
/// Receives the current attempt number through a single callback.
/// </summary>
public interface IAttemptNumberListener
{
    public void OnAttemptNumber(int num);
}
