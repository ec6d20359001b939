// Stand-in for UnityEngine (Unity engine): Animator, ParticleSystem, AudioSource, AudioListener (state recorded; nothing animates, plays or sounds).
namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        // What was asked for last: a state name or hash, the layer, the normalized time, the game time run since, the last trigger.
        public string StandInStateName { get; private set; }
        public int StandInStateHash { get; private set; }
        public int StandInLayer { get; private set; }
        public float StandInNormalizedTime { get; private set; }
        public float StandInTime { get; private set; }

        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer, float normalizedTime) { Record(stateName, 0, layer, normalizedTime); }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, 0f); }
        public void Play(int stateNameHash, int layer, float normalizedTime) { Record(null, stateNameHash, layer, normalizedTime); }

        void Record(string name, int hash, int layer, float normalizedTime)
        {
            StandInStateName = name; StandInStateHash = hash; StandInLayer = layer; StandInNormalizedTime = normalizedTime; StandInTime = 0f;
        }

        // Advances the recorded time (the code calls it with 0 to apply a pose at once).
        public void Update(float deltaTime) { StandInTime += deltaTime; }
    }

    public sealed class ParticleSystem : Component { }

    public sealed class AudioSource : Behaviour
    {
        bool m_Playing;
        float m_StartTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }

        // Playing from Play() until Stop(), or until a clip of known length ends (unless looping).
        public bool isPlaying
        {
            get
            {
                if (m_Playing && !loop && clip != null && clip.length > 0f && Time.time - m_StartTime >= clip.length) m_Playing = false;
                return m_Playing;
            }
        }

        // The last clip passed to PlayOneShot, and the last 32 of them, oldest first (recorded only).
        public AudioClip StandInLastOneShot { get; private set; }
        public System.Collections.Generic.List<AudioClip> StandInOneShots { get; } = new System.Collections.Generic.List<AudioClip>();

        public void Play() { m_Playing = true; m_StartTime = Time.time; }
        public void Stop() { m_Playing = false; }
        public void PlayOneShot(AudioClip clip) { StandInLastOneShot = clip; StandInOneShots.Add(clip); if (StandInOneShots.Count > 32) StandInOneShots.RemoveAt(0); }
    }

    public sealed class AudioListener : Behaviour { }
}
