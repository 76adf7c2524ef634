/// <summary>
/// Observation data shared by all handlers of one agent during a single CollectObservations call.
/// The agent builds a new one per call and hands it to every handler, in priority order, before
/// the vector observations are added.
/// </summary>
public class ObsData
{
}
