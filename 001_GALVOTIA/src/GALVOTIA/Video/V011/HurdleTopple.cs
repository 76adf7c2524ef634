/*
 * Empty component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace GALVOTIA.Video.V011
{
    public class HurdleTopple : MonoBehaviour
    {
        
    }
}
