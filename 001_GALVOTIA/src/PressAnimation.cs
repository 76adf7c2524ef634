/*
 * Sets the "isPress" bool on every assigned Animator, true in Press and false in UnPress, skipping
 * a null array or null entries; the animations themselves come from each Animator's controller.
 */
using UnityEngine;
using UnityEngine.Events;

public class PressAnimation : MonoBehaviour
{
    [Header("The Press is activated usually by a pressure plate that")]
    [Header("sends on activation 'Press' to start the press and")]
    [Header("'UnPress' to properly make it ready again")]
    [Header("for another press within around 2 seconds.")]
    [Header("---")]
    [Header("In Front are 2 Corners that can be deactivated (or deleted if unpacked)")]
    public Animator[] animators;


    public void Press()
    {
        if (animators != null)
        {
            foreach (var animator in animators)
            {
                if (animator != null)
                {
                    // SetBool finds the parameter by name, so each controller needs a bool
                    // parameter spelled exactly "isPress" for Press and UnPress to reach it.
                    animator.SetBool("isPress", true);
                }
            }
        }
    }

    public void UnPress()
    {
        if (animators != null)
        {
            foreach (var animator in animators)
            {
                if (animator != null)
                {
                    animator.SetBool("isPress", false);
                }
            }
        }
    }
}
