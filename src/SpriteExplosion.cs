/*
 * Plays a one-shot explosion: it starts its action when created and destroys itself, unlinking
 * from every cell, when an animation loop finishes.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionLib
{
    public class SpriteExplosion : SpriteItem
    {
        public SpriteExplosion(GameData gameData, ItemData item, Position position)
            : base(gameData, item, position)
        {
            Move.AnimationFinished += AnimationFinished;
            Move.StartAction();
        }

        void AnimationFinished(object sender, EventArgs eventArgs)
        {
            Destroy();
        }
    }
}
