using UnityEngine;

/// <summary>
/// Scene-wide setting for replicated training areas. When it is active and numAreas is above 1,
/// rooms that override their agent prototypes make clones of their prototypes and disable the
/// originals (see RoomController._AssignAgents).
/// </summary>
public class TrainingAreaReplicator : MonoBehaviour
{
    private static TrainingAreaReplicator _instance;

    /// <summary>
    /// Set in Awake; before that, or after the instance was destroyed, the scene is searched.
    /// A scene with no replicator runs one area: a replicator with the defaults is made for it.
    /// </summary>
    public static TrainingAreaReplicator Instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<TrainingAreaReplicator>();
            if (_instance == null)
                _instance = new GameObject(nameof(TrainingAreaReplicator)).AddComponent<TrainingAreaReplicator>();
            return _instance;
        }
    }

    [Tooltip("The number of training areas the scene runs side by side.")]
    public int numAreas = 1;

    private void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// True while the replicator's component is enabled on an active object.
    /// </summary>
    public bool IsActive()
    {
        return isActiveAndEnabled;
    }
}
