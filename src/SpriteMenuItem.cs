/*
 * Draws a menu entry at a free screen position instead of a map cell, with a fixed depth of 0.91.
 * Update only advances its animation. With RepeatAction, the action animation plays back and
 * forth: a finished forward play starts a reverse play, and any other finish restarts it forward.
 * Draw places an optional background tile just behind the main frame using the same transform.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace MissionLib
{
    public class SpriteMenuItem : Sprite
    {
        /// <summary>
        /// Screen position of the entry's top-left corner.
        /// </summary>
        public Vector2 Position;
        public string MenuText;
        public bool RepeatAction;
        /// <summary>
        /// Extra scale applied on top of the sprite's own scale.
        /// </summary>
        public float Scale = 1;

        public SpriteMenuItem(GameData gameData, ItemData item, Position position) : base(gameData, item, position)
        {
            Zindex = 0.91f;
            Move.AnimationFinished += MoveOnAnimationFinished;
        }
        private void MoveOnAnimationFinished(object sender, EventArgs eventArgs)
        {
            if (RepeatAction)
            {
                if (sender == Item.Graphic.Action)
                {
                    // A forward finish on a non-reversed action plays it back in reverse; every
                    // other finish starts it forward again.
                    if (Move.Action == SpriteAnimation.ActionState.InAction && !Item.Graphic.Action.Reverse)
                    {
                        Move.Action = SpriteAnimation.ActionState.AfterAction;
                        Move.StartActionReverse();
                    }
                    else
                    {
                        Move.Action = SpriteAnimation.ActionState.None;
                        Move.StartAction();
                    }
                }
            }
        }
        public override void Update(GameTime gameTime)
        {
            // Only the animation advances; base Update is not called.
            Move.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
        }
        public override void Draw(SpriteBatch spriteBatch)
        {
            // A Background of at least 0 means a background tile exists, drawn 1e-06 behind the
            // main frame. Adding Origin times Scale keeps the top-left at Position while rotation
            // pivots on Origin. Dividing by ScaleForTextureToCellSize sizes the texture to a cell.
            if(Item.Graphic.Background >= 0)
            spriteBatch.Draw(Move.Graphics.Texture.Texture, Position + Move.Origin * Scale, Item.Graphic.Texture.GetRectByIndex((ushort)Item.Graphic.Background, 0), Item.Graphic.BackgroundColor, -Move.Angle, Move.Origin, Move.Scale * Scale / Item.Graphic.Texture.ScaleForTextureToCellSize, Move.Effect, Zindex - 0.000001f);
            spriteBatch.Draw(Move.Graphics.Texture.Texture, Position + Move.Origin * Scale, Move.TextureRect, Move.MaskColor, -Move.Angle, Move.Origin, Move.Scale * Scale / Item.Graphic.Texture.ScaleForTextureToCellSize, Move.Effect, Zindex);
        }
    }
}
