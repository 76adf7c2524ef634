/*
 * Plays the assigned Animation's default clip whenever PlayMyAnimation is called.
 */
using UnityEngine;

public class OpenFloorAnim : MonoBehaviour
{
    public Animation anim;


    public void PlayMyAnimation()
    {
        anim.Play();
    }

}
