// Stand-in for UnityEngine's Camera, Light, RenderSettings, ParticleSystem, Cursor, Resolution and FullScreenMode: settings kept, nothing drawn.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>The first enabled camera tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (var camera in Object.FindObjectsOfType<Camera>())
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera")) return camera;
                return null;
            }
        }
    }

    public class Light : Behaviour
    {
    }

    public static class RenderSettings
    {
        public static float ambientIntensity = 1f;
        /// <summary>The scene's sun (Lighting settings): the host sets it.</summary>
        public static Light sun;

        static RenderSettings()
        {
            EngineLoop.onReset += () => { ambientIntensity = 1f; sun = null; };
        }
    }

    public class ParticleSystem : Component
    {
        // As in Unity the modules are handles: setting their values sets the system's.
        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public float startLifetime { get => system.startLifetime; set => system.startLifetime = value; }
            public float startSpeed { get => system.startSpeed; set => system.startSpeed = value; }
            public float startSize { get => system.startSize; set => system.startSize = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public float rateOverTime { get => system.rateOverTime; set => system.rateOverTime = value; }
        }

        [SerializeField] float startLifetime = 5f, startSpeed = 5f, startSize = 1f, rateOverTime = 10f;
        [NonSerialized] bool playing;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public bool isPlaying => playing;
        public bool isStopped => !playing;

        /// <summary>Plays this system and the systems below it.</summary>
        public void Play() { foreach (var s in GetComponentsInChildren<ParticleSystem>()) s.playing = true; }

        /// <summary>Stops this system and the systems below it; no particle lingers.</summary>
        public void Stop() { foreach (var s in GetComponentsInChildren<ParticleSystem>()) s.playing = false; }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;

        static Cursor()
        {
            EngineLoop.onReset += () => { visible = true; lockState = CursorLockMode.None; };
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
}
