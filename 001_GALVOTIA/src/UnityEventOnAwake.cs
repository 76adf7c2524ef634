/*
 * Invokes OnEnableEvent every time this component becomes enabled, including re-enables.
 */
using UnityEngine;
using UnityEngine.Events;

public class UnityEventOnAwake : MonoBehaviour
{
    public UnityEvent OnEnableEvent;

    void OnEnable()
    {
        if (OnEnableEvent != null)
        { OnEnableEvent.Invoke(); }
    }
}
