/*
 * Runs an item that falls, slides and can be pushed, with all fall decisions made by
 * CheckFall.TryFall on every Update and after every finished move. waitingForFail is cleared
 * before each update. If CanFail does not set it again during that update, delayForFail goes back
 * to zero, so the wait only builds up over consecutive frames. When a fall or slide ends and no
 * further fall starts, the item stops, may explode on impact, and plays its impact sound.
 */
using Microsoft.Xna.Framework;
using System;
using System.IO;

namespace MissionLib
{
    public class SpriteItemFall : SpriteItem
    {
        /// <summary>
        /// Set by CanFail during the current update.
        /// </summary>
        private bool waitingForFail;
        /// <summary>
        /// Seconds spent waiting against an obstacle.
        /// </summary>
        private float delayForFail;

        public SpriteItemFall(GameData gameData, ItemData item, Position position) : base(gameData, item, position)
        {
            Move.MoveSpeed = item.Properties.Fall_Speed;
        }

        public override void Update(GameTime gameTime)
        {
            if (Moving && Game.Finish)
            {
                // The move animation is frozen when the game ends mid-move.
                Move.PauseAnimation = true;
            }
            waitingForFail = false;
            base.Update(gameTime);
            CheckFall.TryFall(this, false, (float)gameTime.ElapsedGameTime.TotalSeconds);

            if (!waitingForFail)
            {
                delayForFail = 0;
            }
        }
        protected override void MoveFinished(Position startPos)
        {
            // Taken before base handling, which may reset MoveType.
            bool isFall = Move.MoveType == MoveType.Fall || Move.MoveType == MoveType.Slide;
            if (Move.MoveType == MoveType.Slide)
            {
                // A slide also holds a reference on its middle cell, which is released here.
                RemoveReference(Move.SlideMiddlePos);
            }

            base.MoveFinished(startPos);
            if (!Moving)
            {
                Move.MoveType = MoveType.None;
            }

            if (Moving || IsDeath)
            {
                return;
            }

            // Passing isFall lets a fall continue. A false result means the item landed: it stops,
            // DestroyAfterMove is cleared if it is at rest, and it explodes when Explosive_Impact
            // is set.
            if (!CheckFall.TryFall(this, isFall, 0))
            {
                if (IsDeath) return;
                if (!Moving)
                {
                    DestroyAfterMove = false;
                }
                Move.StopMove();
                if (isFall && Item.Properties.Explosive && Item.Properties.Explosive_Impact)
                {
                    Explode();
                    return;
                }
            }

            // The impact sound plays when the finished fall or slide is not followed by another
            // fall, including when a different move has just started.
            if (isFall && Move.MoveType != MoveType.Fall)
            {
                Item.Sounds.PlaySound(SoundAction.Impact, Game.Player.Pos, Pos);
            }
        }
        /// <summary>
        /// Returns true once this item has waited the obstacle's delay against it and passes the
        /// obstacle's chance roll. It must be called each frame to keep the wait going.
        /// </summary>
        public bool CanFail(SpriteItem obstacle, float elapsedTimeSeconds)
        {
            waitingForFail = true;
            // Example: if GetDelay gives 0.5 s, at 60 frames per second about 30 calls build up
            // the wait, and every call after that rolls the chance.
            if (delayForFail >= GetDelay(obstacle.Item.Properties.Hard_Push_Enter_Himself_Delay))
            {
                if (Game.ChancePause <= 0 && (obstacle.Item.Properties.Hard_Push_Enter_Himself_Chance >= 1 || SourcesData.Randomizer.NextDouble() <= obstacle.Item.Properties.Hard_Push_Enter_Himself_Chance))
                {
                    return true;
                }
            }
            else
            {
                delayForFail += elapsedTimeSeconds;
            }
            return false;
        }

        public override void SaveState(StreamWriter stream)
        {
            base.SaveState(stream);
            // Two lines follow the base state, read back in the same order.
            stream.WriteLine(waitingForFail);
            stream.WriteLine(delayForFail);
        }
        public override void LoadState(StreamReader stream)
        {
            base.LoadState(stream);
            waitingForFail = Convert.ToBoolean(stream.ReadLine());
            delayForFail = (float)Convert.ToDouble(stream.ReadLine());
        }
    }
}
