/*
 * Plays looping background sound through two AudioSources that crossfade. It chooses between
 * desert or flying ambience, an area override, timed ambient music, chase music and music handed
 * in by callers. One state value records what is playing, and each public method checks it to
 * decide whether to switch now or only store the request for later. PlayAmbience picks the
 * ambience and may start a coroutine that swaps ambience and ambient music on a timer.
 * CancelPendingChanges stops that coroutine and any delayed chase stop before a new choice, and
 * PlayClip performs every switch as a fade.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace TormeTec
{
    public class Ambience : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so the last instance to wake is the one other scripts reach.
        /// </summary>
        public static Ambience instance;

        [System.Serializable]
        public class Sound
        {
            public AudioClip sound;
            public float volume;
        }

        /// <summary>
        /// Clips are picked with a random index from 0 to Length-1, so each array needs at least
        /// one entry before it is used.
        /// </summary>
        public Sound[] desertAmbient;
        public Sound[] flyingAmbient;
        public Sound[] ambientMusic;
        public Sound[] chaseMusic;

        private bool noAmbientMusic;
        private bool isFlying;

        private enum Playing { Silence, DesertAmbience, FlyingAmbience, OverrideAmbience, AmbientMusic, ChaseMusic, InputMusic };
        private Playing currentPlaying;

        /// <summary>
        /// Takes priority over desert and flying ambience. A Sound with a null clip means silence,
        /// and a null field means no override.
        /// </summary>
        private Sound overrideAmbience;

        /// <summary>
        /// One source fades out while the other fades in, and currentAudioSource indexes the one
        /// now audible.
        /// </summary>
        private AudioSource[] audioSources = new AudioSource[2];
        private int currentAudioSource;
        private Sound currentSound;
        /// <summary>
        /// Scales music volumes only; ambience volumes are played as given.
        /// </summary>
        private float musicVolumeModifier;
        /// <summary>
        /// Slot 0 holds the running fade-out and slot 1 the fade-in, so PlayClip can stop both
        /// before the next switch.
        /// </summary>
        private IEnumerator[] faders = new IEnumerator[2];
        public float fadeDuration = 1.0f;
        /// <summary>
        /// With the default fadeDuration of 1 s, this gives 15 volume steps per fade.
        /// </summary>
        private int volumeChangesPerSecond = 15;

        /// <summary>
        /// Set by PlayMusic: whether PlayChaseMusic may replace that music.
        /// </summary>
        private bool chaseCanInterrupt;

        private IEnumerator ambienceAlternator = null;
        private IEnumerator stopChaseMusic = null;

        void Awake()
        {
            instance = this;

            audioSources[0] = gameObject.AddComponent<AudioSource>();
            audioSources[1] = gameObject.AddComponent<AudioSource>();
            foreach (var s in audioSources)
            {
                s.loop = true;
                s.playOnAwake = false;
                s.volume = 0.0f;
            }

            musicVolumeModifier = DsGameSettings.settings.musicVolumeModifier;

            // The state starts as Silence and isFlying as false, so this picks a random desert
            // clip and may start the alternation.
            PlayAmbience();
        }

        public void SetMusicVolumeModifier(float modifier)
        {
            musicVolumeModifier = modifier;
            // Only music is scaled by the modifier, so the live source changes only while music
            // plays.
            if (currentPlaying == Playing.AmbientMusic || currentPlaying == Playing.ChaseMusic || currentPlaying == Playing.InputMusic)
                audioSources[currentAudioSource].volume = currentSound.volume * musicVolumeModifier;
        }

        public void SetNoAmbientMusic(bool noAmbientMusic)
        {
            this.noAmbientMusic = noAmbientMusic;
            // From ambient music this drops back to ambience. From desert or flying ambience the
            // clip stays, but the alternation is restarted or left off under the new flag, which
            // also resets its timer.
            if (currentPlaying == Playing.DesertAmbience || currentPlaying == Playing.FlyingAmbience || currentPlaying == Playing.AmbientMusic || currentPlaying == Playing.OverrideAmbience)
                PlayAmbience();
        }

        public void ResetAmbience()
        {
            overrideAmbience = null;
            PlayAmbience();
        }

        public void SetFlying(bool isFlying)
        {
            this.isFlying = isFlying;
            // Only ambience states react at once; during music, the flag is used the next time
            // ambience is chosen.
            if (currentPlaying == Playing.DesertAmbience || currentPlaying == Playing.FlyingAmbience)
                PlayAmbience();
        }

        public void Silence()
        {
            overrideAmbience = new Sound() { sound = null, volume = 0 };
            // noMusic keeps the alternator from bringing music back over the silence.
            PlayAmbience(true);
        }

        public void SetAmbientOverride(AudioClip sound, float volume, bool noMusic = false)
        {
            // Repeating the same clip is ignored, so no fade restarts and no timer resets.
            if (overrideAmbience != null && overrideAmbience.sound == sound)
                return;

            overrideAmbience = new Sound() { sound = sound, volume = volume };

            // While music plays, the override is only stored. It is picked up when ambience
            // returns, for example when the alternator ends its ambient music.
            if (currentPlaying == Playing.DesertAmbience || currentPlaying == Playing.FlyingAmbience || currentPlaying == Playing.OverrideAmbience)
                PlayAmbience(noMusic);
        }

        public void ClearAmbientOverride()
        {
            if (overrideAmbience == null)
                return;

            overrideAmbience = null;

            if (currentPlaying == Playing.OverrideAmbience)
                PlayAmbience();
        }

        public void PlayMusic(AudioClip music, float volume, bool chaseCanInterrupt)
        {
            // Chase music stays over music that allows chase to interrupt it. Music that does not
            // allow this replaces the chase.
            if (currentPlaying == Playing.ChaseMusic && chaseCanInterrupt)
                return;

            if (!DsGameSettings.settings.playMusic)
                return;

            CancelPendingChanges();
            this.chaseCanInterrupt = chaseCanInterrupt;

            currentPlaying = Playing.InputMusic;
            currentSound = new Sound() { sound = music, volume = volume };
            PlayClip(music, volume * musicVolumeModifier);
        }

        public void PlayChaseMusic()
        {
            if (!DsGameSettings.settings.playMusic)
                return;

            // This runs before the early returns, so calling it again during a chase cancels a
            // pending delayed stop and the chase continues.
            CancelPendingChanges();

            if (currentPlaying == Playing.ChaseMusic)
                return;

            if (currentPlaying == Playing.InputMusic && !chaseCanInterrupt)
                return;

            currentPlaying = Playing.ChaseMusic;
            currentSound = chaseMusic[UnityEngine.Random.Range(0, chaseMusic.Length)];
            float time = UnityEngine.Random.Range(0, 2) == 0 ? 0 : 44.0f;
            PlayClip(currentSound.sound, currentSound.volume * musicVolumeModifier);
        }

        public void StopChaseMusic(float delay = 0.0f)
        {
            if (currentPlaying != Playing.ChaseMusic)
                return;

            // After a delay, ambience returns without starting the music alternation; an immediate
            // stop does start it.
            if (delay > 0)
            {
                stopChaseMusic = StopChaseAfterDelay(delay);
                StartCoroutine(stopChaseMusic);
            }
            else
                PlayAmbience();
        }

        private IEnumerator StopChaseAfterDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            stopChaseMusic = null;
            PlayAmbience(true);
        }

        private void CancelPendingChanges()
        {
            if (stopChaseMusic != null)
            {
                StopCoroutine(stopChaseMusic);
                stopChaseMusic = null;
            }

            if (ambienceAlternator != null)
            {
                StopCoroutine(ambienceAlternator);
                ambienceAlternator = null;
            }
        }

        public void PlayAmbience(bool noMusic = false)
        {
            CancelPendingChanges();
          
            // Stays null when the wanted ambience is already playing, so the current clip
            // continues instead of a new random pick.
            Sound playSound = null;
            
            // Play Ambience
            if (overrideAmbience != null)
            {
                playSound = overrideAmbience;
                currentPlaying = Playing.OverrideAmbience;
            }
            else if (isFlying && currentPlaying != Playing.FlyingAmbience)
            {
                playSound = flyingAmbient[UnityEngine.Random.Range(0, flyingAmbient.Length)];
                currentPlaying = Playing.FlyingAmbience;
            }
            else if (!isFlying && currentPlaying != Playing.DesertAmbience)
            {
                playSound = desertAmbient[UnityEngine.Random.Range(0, desertAmbient.Length)];   
                currentPlaying = Playing.DesertAmbience;
            }

            if (playSound != null)
            {
                currentSound = playSound;
                PlayClip(playSound.sound, playSound.volume);
            }

            // Alternation starts only if ambience now plays and none of the caller, the
            // noAmbientMusic flag or the game settings forbids music.
            if (!noMusic &&!noAmbientMusic && (currentPlaying == Playing.FlyingAmbience || currentPlaying == Playing.DesertAmbience || currentPlaying == Playing.OverrideAmbience) && DsGameSettings.settings.playMusic)
            {
                ambienceAlternator = AmbienceAlternator();
                StartCoroutine(ambienceAlternator);
            }
        }

        private void PlayClip(AudioClip clip, float volume, float time = 0)
        {
            // An exact match of clip and volume on the live source makes a repeated request do
            // nothing.
            if (clip == audioSources[currentAudioSource].clip &&
                volume == audioSources[currentAudioSource].volume)
                return;

            // Halted fades stay at their current volume, and the fade-out below starts from there.
            foreach (var f in faders)
            {
                if (f != null)
                    StopCoroutine(f);
            }

            if (audioSources[currentAudioSource].volume > 0)
            {
                faders[0] = FadeAudioSource(audioSources[currentAudioSource], fadeDuration, 0, () => { faders[0] = null; });
                StartCoroutine(faders[0]);
            }

            currentAudioSource = (currentAudioSource + 1) % audioSources.Length;
            
            // A null clip leaves the new source idle, so the result is a fade to silence.
            if (clip != null)
            {
                audioSources[currentAudioSource].clip = clip;
                audioSources[currentAudioSource].Play();
                faders[1] = FadeAudioSource(audioSources[currentAudioSource], fadeDuration, volume, () => { faders[1] = null; });
                StartCoroutine(faders[1]);
            }
        }


        /// <summary>
        /// Example with fadeDuration 1, fading from 0 to 0.6: 15 steps, each waiting 1/15 s and
        /// adding 0.04. The loop reaches 0.56 after 14 steps, and the final assignment sets 0.6
        /// exactly.
        /// </summary>
        IEnumerator FadeAudioSource(AudioSource source, float duration, float targetVolume, System.Action finishedCallback)
        {
            int steps = (int)(volumeChangesPerSecond * duration);
            float stepTime = duration / steps;
            float stepSize = (targetVolume - source.volume) / steps;
            for (int i = 1; i < steps; ++i)
            {
                source.volume += stepSize;
                yield return new WaitForSeconds(stepTime);
            }
            source.volume = targetVolume;

            if (finishedCallback != null)
                finishedCallback();
        }

        private bool IsPlayingAmbience()
        {
            return currentPlaying == Playing.OverrideAmbience ||
                    currentPlaying == Playing.AmbientMusic ||
                    currentPlaying == Playing.DesertAmbience ||
                    currentPlaying == Playing.FlyingAmbience;
        }

        /// <summary>
        /// Flying ambience lasts 30 s, and desert, override or ambient music lasts 90 s before each
        /// swap. The loop ends once silence, chase or caller music has taken over.
        /// </summary>
        private IEnumerator AmbienceAlternator()
        {
            while (true)
            {
                if (currentPlaying == Playing.FlyingAmbience)
                    yield return new WaitForSeconds(30);
                else
                    yield return new WaitForSeconds(90);


                if (currentPlaying == Playing.DesertAmbience || currentPlaying == Playing.FlyingAmbience || currentPlaying == Playing.OverrideAmbience)
                {
                    currentPlaying = Playing.AmbientMusic;
                    currentSound = ambientMusic[UnityEngine.Random.Range(0, ambientMusic.Length)];
                    PlayClip(currentSound.sound, currentSound.volume * musicVolumeModifier);
                }
                else if (currentPlaying == Playing.AmbientMusic)
                {
                    // Returning from music uses the same priority as PlayAmbience: override, then
                    // flying, then desert.
                    if (overrideAmbience != null)
                    {
                        currentSound = overrideAmbience;
                        currentPlaying = Playing.OverrideAmbience;
                    }
                    else if (isFlying)
                    {
                        currentSound = flyingAmbient[UnityEngine.Random.Range(0, flyingAmbient.Length)];
                        currentPlaying = Playing.FlyingAmbience;
                    }
                    else
                    {
                        currentSound = desertAmbient[UnityEngine.Random.Range(0, desertAmbient.Length)];
                        currentPlaying = Playing.DesertAmbience;
                    }

                    PlayClip(currentSound.sound, currentSound.volume);
                }
                else
                    break;
            }
        }
    }
}
