// Stand-in for UnityEngine (Unity engine): Animator, ParticleSystem, AudioSource, AudioListener (state recorded; nothing animates, plays or sounds).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        readonly Dictionary<int, object> m_Parameters = new Dictionary<int, object>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;

        // What was asked for last: a state name or hash, the layer and the normalized time, and the time run since.
        public string StandInStateName { get; private set; }
        public int StandInStateHash { get; private set; }
        public int StandInLayer { get; private set; }
        public float StandInNormalizedTime { get; private set; }
        public float StandInTime { get; private set; }

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            if (name != null) foreach (char c in name) { h ^= c; h *= 16777619; }
            return (int)h;
        }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime)
        {
            StandInStateName = stateName; StandInStateHash = StringToHash(stateName);
            StandInLayer = layer; StandInNormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime; StandInTime = 0f;
        }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            StandInStateName = null; StandInStateHash = stateNameHash;
            StandInLayer = layer; StandInNormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime; StandInTime = 0f;
        }

        // Advances the recorded time (the code calls it with 0 to apply a pose at once).
        public void Update(float deltaTime) { StandInTime += deltaTime * speed; }

        public void SetTrigger(string name) { m_Parameters[StringToHash(name)] = true; }
        public void ResetTrigger(string name) { m_Parameters.Remove(StringToHash(name)); }
        public void SetBool(string name, bool value) { m_Parameters[StringToHash(name)] = value; }
        public bool GetBool(string name) { return m_Parameters.TryGetValue(StringToHash(name), out var v) && v is bool b && b; }
        public void SetFloat(string name, float value) { m_Parameters[StringToHash(name)] = value; }
        public float GetFloat(string name) { return m_Parameters.TryGetValue(StringToHash(name), out var v) && v is float f ? f : 0f; }
        public void SetInteger(string name, int value) { m_Parameters[StringToHash(name)] = value; }
        public int GetInteger(string name) { return m_Parameters.TryGetValue(StringToHash(name), out var v) && v is int i ? i : 0; }
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Play(bool withChildren) { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Stop(bool withChildren) { isPlaying = false; }
        public void Clear() { }
    }

    public sealed class AudioSource : Behaviour
    {
        bool m_Playing;
        float m_StartTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get { return m_Playing ? Time.time - m_StartTime : 0f; } }

        // Playing from Play() until Stop(), or until a clip of known length ends (unless looping).
        public bool isPlaying
        {
            get
            {
                if (!m_Playing) return false;
                if (!loop && clip != null && clip.length > 0f && Time.time - m_StartTime >= clip.length) m_Playing = false;
                return m_Playing;
            }
        }

        // The last clip passed to PlayOneShot (recorded only).
        public AudioClip StandInLastOneShot { get; private set; }

        public void Play() { m_Playing = true; m_StartTime = Time.time; }
        public void Stop() { m_Playing = false; }
        public void Pause() { m_Playing = false; }
        public void PlayOneShot(AudioClip clip) { StandInLastOneShot = clip; }
        public void PlayOneShot(AudioClip clip, float volumeScale) { StandInLastOneShot = clip; }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
