/*
 * Rig kinds an agent can use: cube or humanoid, with Cube as default.
 */
namespace GALVOTIA.Agent
{
    public enum RigType
    {
        Cube = 0,
        Humanoid = 1,
    }
}
