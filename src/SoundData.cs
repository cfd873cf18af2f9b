/*
 * Wraps a SoundEffect with its own volume, pitch and hearing radius plus the game settings. It
 * plays the sound either fire-and-forget or through one reused instance. Delayed requests are
 * gathered into three slots by pan (left, center, right), and each slot keeps only the loudest
 * request. PlayDelayedSounds plays the slots but does not clear their flags, so ResetDelayedSounds
 * must run between flushes or the same sounds play again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace MissionLib
{
    public class SoundData
    {
        public string Id;
        public SoundEffect Sound;
        /// <summary>
        /// Created lazily by Play when createInstance is true, and created again after Stop has
        /// disposed it.
        /// </summary>
        SoundEffectInstance SoundInstance;
        public float Volume = 1;
        public float Pitch;

        /// <summary>
        /// A negative value means no radius is set.
        /// </summary>
        public float Radius = -1;

        public GameSettings Settings;

        /// <summary>
        /// Play a sound
        /// </summary>
        public void Play()
        {
            Sound.Play();
        }

        /// <summary>
        /// Play a sound
        /// </summary>
        /// <param name="volume"></param>
        /// <param name="pan"></param>
        public void Play(float volume, float pan, bool createInstance)
        {
            // Settings must not be null here. When sound is turned off in the settings, nothing
            // plays.
            if (!Settings.Sound)
                return;

            // For example, Volume 1 × volume 0.8 × SoundVolume 0.5 gives 0.4, which is then
            // clamped to the range 0..1.
            float volumeCheck = MathHelper.Clamp(Volume * volume * Settings.SoundVolume, 0, 1);
            float panCheck = MathHelper.Clamp(pan, -1, 1);

            // If the shared instance is already playing, this only updates its volume, pan and
            // pitch; it does not restart it.
            if (createInstance)
            {
                if (SoundInstance == null || SoundInstance.IsDisposed)
                    SoundInstance = Sound.CreateInstance();

                SoundInstance.Volume = volumeCheck;
                SoundInstance.Pan = panCheck;
                SoundInstance.Pitch = Pitch;

                if (SoundInstance.State != SoundState.Playing)
                    SoundInstance.Play();
            }
            else
                Sound.Play(volumeCheck, Pitch, panCheck);
        }


        public void Play(DelayedSound sound)
        {
            // A slot is skipped when it is not flagged or its volume is 0, and it always plays
            // fire-and-forget.
            if (sound.Play && sound.Volume > 0)
                Play(sound.Volume, sound.Pan, false);
        }
        
        /// <summary>
        /// Only the reused instance is stopped; fire-and-forget plays keep running.
        /// </summary>
        public void Stop()
        {
            if (SoundInstance != null && !SoundInstance.IsDisposed)
                SoundInstance.Dispose();
        }

        /// <summary>
        /// Play sound in defined values - because 100 sounds from the same source
        /// are very loud
        /// </summary>
        public struct DelayedSound
        {
            public bool Play;
            public float Volume;
            public float Pan;
        }

        public DelayedSound PlayInThisUpdate;
        public DelayedSound PlayInThisUpdateLeft;
        public DelayedSound PlayInThisUpdateRight;
        public void PlayDelayedSounds()
        {
            Play(PlayInThisUpdate);
            Play(PlayInThisUpdateLeft);
            Play(PlayInThisUpdateRight);
        }

        public void ResetDelayedSounds()
        {
            PlayInThisUpdate.Play = false;
            PlayInThisUpdateLeft.Play = false;
            PlayInThisUpdateRight.Play = false;
        }

        /// <summary>
        /// Negative pan goes to the left slot, positive pan to the right slot, and exactly 0 to the
        /// center slot. A louder request replaces a quieter one already in the same slot.
        /// </summary>
        public void SetDelayedSound(float volume, float pan)
        {
            //Left
            if (pan < 0)
            {
                if (!PlayInThisUpdateLeft.Play || PlayInThisUpdateLeft.Volume < volume)
                {
                    PlayInThisUpdateLeft.Volume = volume;
                    PlayInThisUpdateLeft.Pan = pan;
                    PlayInThisUpdateLeft.Play = true;
                }
            }
            //Right
            else if (pan > 0)
            {
                if (!PlayInThisUpdateRight.Play || PlayInThisUpdateRight.Volume < volume)
                {
                    PlayInThisUpdateRight.Volume = volume;
                    PlayInThisUpdateRight.Pan = pan;
                    PlayInThisUpdateRight.Play = true;
                }
            }
            //Center
            else
            {
                // The center slot does not assign Pan, so it keeps whatever value was last stored
                // there.
                if (!PlayInThisUpdate.Play || PlayInThisUpdate.Volume < volume)
                {
                    PlayInThisUpdate.Volume = volume;
                    PlayInThisUpdate.Play = true;
                }
            }
        }
    }
}
