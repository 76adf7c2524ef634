/*
 * Records a debris piece's local pose on Awake, so ResetDebris can put the piece back and stop it.
 * While audio is on, it sometimes plays one of three foot-hit sounds when the piece hits ground.
 */
using System;
using UnityEngine;

public class DebrisScript : MonoBehaviour
{
    private Vector3 spawnPos;
    private Quaternion spawnRot;

    [SerializeField]
    public Rigidbody rb;

    private void Awake()
    {
        if (!rb)
        {
            rb = GetComponent<Rigidbody>();
        }

        spawnPos = transform.localPosition;
        spawnRot = transform.localRotation;
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.collider.CompareTag("ground"))
        {
            if (RoomManager.Instance.GlobalRecordingSettings.UseAudio)
            {
                System.Random rand = new System.Random();
                // The upper bound of Next is exclusive, so the roll runs from 1 to 19 and a sound
                // plays on about one ground hit in 19.
                int soundChanceRoll = rand.Next(1, 20);
                if (soundChanceRoll == 1)
                {
                    // Gives 1 to 3, one value per sound.
                    int randomAudioIndex = rand.Next(1, 4);
                    if (randomAudioIndex == 1)
                        SoundProfile.Instance.footHit1.Play();
                    else if (randomAudioIndex == 2)
                        SoundProfile.Instance.footHit2.Play();
                    else
                        SoundProfile.Instance.footHit3.Play();
                }
            }
        }
    }

    public void ResetDebris()
    {
        if (!rb)
        {
            rb = GetComponent<Rigidbody>();
        }

        // The pose is local, so the piece returns to its place relative to its parent, wherever
        // the parent now is.
        transform.SetLocalPositionAndRotation(spawnPos, spawnRot);
        rb.linearVelocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
    }

    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset, which fills rb
    /// automatically.
    /// </summary>
    private void Reset()
    {
        rb = GetComponent<Rigidbody>();
    }
}
