using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace MissionLib
{
    /// <summary>
    /// Maps each action to its sound; plays requested here are queued into the sound's per-update
    /// slots, except Stay.
    /// </summary>
    public class ItemSounds
    {
        public Dictionary<SoundAction, SoundData> Sounds;

        public ItemSounds()
        {
            Sounds = new Dictionary<SoundAction, SoundData>();
        }

        /// <summary>
        /// Play a sound without any distance calculations
        /// </summary>
        /// <param name="action"></param>
        public void PlaySound(SoundAction action)
        {
            //Not initialized -return
            if (Sounds == null || !Sounds.ContainsKey(action))
                return;
            //Set new instance
            SoundData sound = Sounds[action];
            //No distance calculation - default values
            sound.PlayInThisUpdate.Volume = 1;
            // Fills only the center slot and always at full volume, replacing any quieter or
            // louder center request made earlier in this update.
            sound.PlayInThisUpdate.Pan = 0;
            sound.PlayInThisUpdate.Play = true;
        }

        /// <summary>
        /// Play a sound with distance calculation
        /// </summary>
        /// <param name="action">Play action</param>
        /// <param name="player">Player position</param>
        /// <param name="item">Item position</param>
        public void PlaySound(SoundAction action, Position player, Position item)
        {
            //Not initialized -return
            if (Sounds == null || !Sounds.ContainsKey(action))
                return;
            //Set new instance
            SoundData sound = Sounds[action];
            //Distance from player
            float dist = player.Distance(item);
            //Distance to volume
            float volume = 5f / (dist + 5f);
            //When radius specified compute new volume
            if (sound.Radius >= 0)
                volume = MathHelper.Clamp(sound.Radius / (dist + sound.Radius) - 0.5f, 0, 1);
            //Calculate pan
            float pan = MathHelper.Clamp((float)(Math.Atan((item.X - player.X) / 2d) / (Math.PI / 2)), -1, 1);
            // Volume without a radius is 5/(dist+5), e.g. 0.5 at distance 5. With radius r it is
            // r/(dist+r)-0.5, so at most 0.5 at distance 0 and silent from distance r on. Pan is
            // atan(dx/2) scaled to -1..1, e.g. dx 2 gives 0.5. Stay plays at once on a reused
            // instance; other actions are queued so many requests in one update play only the
            // loudest per side.
            if (action == SoundAction.Stay)
                sound.Play(volume, pan, action == SoundAction.Stay); 
            else
                sound.SetDelayedSound(volume, pan); //Delayed sound play
        }
    }
}
