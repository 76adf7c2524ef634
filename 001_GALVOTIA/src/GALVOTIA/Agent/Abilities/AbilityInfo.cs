/*
 * Describes one ability's place in the action buffer: its buffer type, display name and branch
 * size. The base counts give one discrete branch for Discrete, one continuous action for
 * Continuous, and zero for any other type.
 */
namespace GALVOTIA.Agent.Abilities
{
    public class AbilityInfo
    {
        public ActionBufferType BufferType { get; }
        public string FriendlyName { get; }
        public int BranchSize { get; }
        
        public virtual int NumDiscreteBranches => BufferType == ActionBufferType.Discrete ? 1 : 0;
        public virtual int NumContinuousActions => BufferType == ActionBufferType.Continuous ? 1 : 0;

        public AbilityInfo(ActionBufferType bufferType, string friendlyName, int branchSize = 0)
        {
            BufferType = bufferType;
            FriendlyName = friendlyName;
            BranchSize = branchSize;
        }
    }
}
