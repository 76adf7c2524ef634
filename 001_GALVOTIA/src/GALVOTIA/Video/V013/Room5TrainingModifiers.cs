/*
 * Declares an empty MonoBehaviour component with no fields or methods.
 */
using UnityEngine;

namespace GALVOTIA.Video.V013
{
    public class Room5TrainingModifiers : MonoBehaviour
    {
    }
}
