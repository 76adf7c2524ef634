using UnityEngine;
using Unity.MLAgents.Sensors;

/// <summary>
/// This class exists to implement custom and more generic behaviour for an agent or similar things
/// The ordering should be ensured via priority - higher priority ones are called first (if they override something)
/// Priority should be set once on initialization - dynamic priority updates are NOT SUPPORTED and will break stuff!
/// REMEMBER to call base methods when overriden
/// </summary>
public abstract class AgentHandler : MonoBehaviour
{
    /// <summary>
    /// Read for ordering; it must stay constant after initialization, because changing it is stated
    /// to break handler ordering.
    /// </summary>
    public abstract int GetPriority();
    
    /// <summary>
    /// Null until Initialize runs, so no handler method should use it earlier.
    /// </summary>
    protected GALVOTIAAgentController Agent { get; private set; }
    
    /// <summary>
    /// REFRAIN FROM OVERRIDING THIS and use it for your own init code in childs! Default arena handlers will get added before this is called and explicitly added ones after
    /// </summary>
    public virtual void Initialize(GALVOTIAAgentController a)
    {
        Agent = a;
    }
    
    public virtual void HandleStart()
    {
        
    }
    
    public virtual void HandleAttemptStart()
    {
        
    }
    
    public virtual void HandleAttemptEnd()
    {
        
    }
    
    public virtual void HandleFixedUpdate()
    {
        
    }
    
    public virtual void HandleActionPre()
    {
        
    }

    /// <summary>
    /// Marked obsolete; new handlers should put logic in HandleActionPre.
    /// </summary>
    [System.Obsolete]
    public virtual void HandleActionPost()
    {
        
    }

    public virtual void HandleObservation(ObsData obsData)
    {
        
    }
    
    public virtual void HandleDeath()
    {
        
    }
    
    public virtual void AddObservation(VectorSensor sensor)
    {
        
    }
}
