// Stand-in for UnityEngine's AudioSource and AudioClip: nothing is heard; what plays, from when, and how loud is kept.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        [SerializeField] float m_Length;

        public float length => m_Length;

        /// <summary>Stand-in only: a clip with a name and a length in seconds.</summary>
        public static AudioClip Create(string name, float length) => new AudioClip { name = name, m_Length = length };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool playOnAwake = true;

        // Playback position runs on unscaled time (a paused game still plays its music).
        [NonSerialized] bool playing;
        [NonSerialized] float startClock;

        void OnEnable()
        {
            if (playOnAwake && clip != null) Play();
        }

        void OnDisable() => playing = false;

        public bool isPlaying => playing && clip != null && (loop || Time.unscaledTime - startClock < clip.length);

        public void Play()
        {
            playing = true;
            startClock = Time.unscaledTime;
        }

        public void Stop() => playing = false;

        /// <summary>Stand-in only: the clip PlayOneShot played last.</summary>
        [NonSerialized] public AudioClip lastOneShot;

        /// <summary>Plays over whatever plays: isPlaying and clip do not change.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { lastOneShot = clip; }

        /// <summary>As Unity: a "One shot audio" object at the point plays the clip and is destroyed at its end.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            float length = clip.length;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.Play();
            Object.Destroy(go, length * Mathf.Max(Time.timeScale, 0.01f));
        }
    }
}
