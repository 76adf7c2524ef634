// Stand-in for Unity Sentis' ModelAsset: an imported network asset; never loaded here, since no model runs.
namespace Unity.Sentis
{
    public class ModelAsset : UnityEngine.ScriptableObject { }
}
