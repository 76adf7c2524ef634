/*
 * Plays a hit sound from the shared SoundProfile when the prop collides, with the clip picked by
 * propType.
 */
using UnityEngine;

public class PropPlayAudioFight : MonoBehaviour {
    public enum PropType {
        Metal,
        Cupcake,
        Girder
    }
    public PropType propType;

    void OnCollisionEnter(Collision other) {
        // Kinematic props make no sound. A Rigidbody must be on the same object, because it is
        // fetched on every collision.
        if (GetComponent<Rigidbody>().isKinematic) {
            return;
        }
        switch (propType) {
            case PropType.Cupcake:
                var clip = SoundProfile.Instance.cupcakeHit;
                clip.PlayWithPitch();
                break;
            case PropType.Metal:
                clip = SoundProfile.Instance.metalHit;
                clip.PlayWithPitch();
                break;
            case PropType.Girder:
                clip = SoundProfile.Instance.girderHit;
                clip.PlayWithPitch();
                break;
        }
    }
}
