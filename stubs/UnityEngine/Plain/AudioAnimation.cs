// Stand-in for UnityEngine's audio (AudioSource, AudioClip), animation (Animator, Animation) and effects (Light, ParticleSystem): values are kept readable, nothing sounds or moves.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        [field: SerializeField] public AudioClip clip { get; set; }
        [field: SerializeField] public float volume { get; set; } = 1f;
        [field: SerializeField] public float pitch { get; set; } = 1f;

        // Stand-in hook: how many times this source was asked to play (Play and PlayOneShot).
        public int PlayCount { get; private set; }

        public void Play() => PlayCount++;
        public void PlayOneShot(AudioClip clip) => PlayCount++;
        public void Stop() { }
    }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        private readonly HashSet<string> _triggers = new HashSet<string>();

        [field: SerializeField] public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetBool(string name, bool value) => _bools[name] = value;

        // With no controller to consume them, triggers stay set.
        public void SetTrigger(string name) => _triggers.Add(name);
        // Stand-in hook: whether SetTrigger was called with this name.
        public bool IsTriggerSet(string name) => _triggers.Contains(name);

        public void Play(string stateName) => CurrentState = stateName;
        // Stand-in hook: the state last passed to Play.
        public string CurrentState { get; private set; }
    }

    public class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }
        public bool Play() => isPlaying = true;
    }

    public class Light : Behaviour
    {
        [field: SerializeField] public Color color { get; set; } = Color.white;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }
}
