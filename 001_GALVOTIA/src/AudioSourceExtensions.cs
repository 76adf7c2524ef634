using UnityEngine;

public static class AudioSourceExtensions
{
    public static void PlayWithPitch(this AudioSource audioSource, float minPitch = 0.8f, float maxPitch = 1f)
    {
        // Play the audio source with random pitch
        audioSource.pitch = UnityEngine.Random.Range(minPitch, maxPitch);
        // PlayOneShot uses the pitch set just above. That pitch stays on the source for later
        // plays.
        audioSource.PlayOneShot(audioSource.clip);
    }
    
}
