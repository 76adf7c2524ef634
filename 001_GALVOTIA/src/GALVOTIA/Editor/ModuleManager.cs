/*
 * Empty MonoBehaviour that adds no fields or behaviour of its own.
 */
using UnityEngine;

namespace GALVOTIA.Editor
{
    public class ModuleManager : MonoBehaviour
    {
    }
}
