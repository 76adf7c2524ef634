/*
 * Kinds of action buffer an ability reads: discrete, continuous or multi.
 */
namespace GALVOTIA.Agent
{
    public enum ActionBufferType
    {
        Discrete = 0,
        Continuous = 1,
        Multi = 2
    }
}
