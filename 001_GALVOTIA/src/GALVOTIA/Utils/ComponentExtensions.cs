using UnityEngine;

namespace GALVOTIA.Utils
{
    /// <summary>
    /// Extension methods for looking up components.
    /// </summary>
    public static class ComponentExtensions
    {
        /// <summary>
        /// Like TryGetComponent, but searches this object and its active children, as
        /// GetComponentInChildren does.
        /// </summary>
        /// <returns>True when a component of type T was found.</returns>
        public static bool TryGetComponentInChildren<T>(this Component component, out T found)
        {
            found = component.GetComponentInChildren<T>();
            if (found is Object unityObject)
                return unityObject != null;
            return found != null;
        }
    }
}
