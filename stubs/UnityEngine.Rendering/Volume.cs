// Stand-in for the render pipeline's post-processing Volume: its weight is stored, nothing is rendered.
namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        [field: SerializeField] public float weight { get; set; } = 1f;
    }
}
