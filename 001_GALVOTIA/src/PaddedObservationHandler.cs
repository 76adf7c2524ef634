using UnityEngine;
using Unity.MLAgents.Sensors;

/// <summary>
/// Adds paddedObservations random values, so the observation size can be raised without changing
/// other handlers.
/// </summary>
public class PaddedObservationHandler : AgentHandler
{
    [Range(0, 200)] public int paddedObservations;
    private readonly float minObsValue;
    private readonly float maxObsValue;

    /// <summary>
    /// Very high priority: handlers run in ascending priority, so the padding comes last.
    /// </summary>
    public override int GetPriority() => 999999999;

    public override void Initialize(GALVOTIAAgentController a)
    {
        base.Initialize(a);
    }

    public override void AddObservation(VectorSensor sensor)
    {
        float obsVal;
        for (int i = 0; i < paddedObservations; i++)
        {
            // The bounds are never assigned, so every value is their default.
            obsVal = Random.Range(minObsValue, maxObsValue);
            sensor.AddObservation(obsVal);
        }
    }
}
