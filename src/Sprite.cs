/*
 * Places a game item on the level grid and keeps its movement, drawing, blast logic and saved
 * state in step with the map. Each sprite and each MapCell it touches hold links to each other
 * through AddReference and RemoveReference, so a cell's References list tells which sprites occupy
 * or pass through it; Destroy breaks every link and marks the sprite dead. The embedded
 * SpriteAnimation computes screen position and frames, and calls MoveFinished back when a one-cell
 * move ends so the cell just left is unlinked. Explode destroys the sprite, then walks a square of
 * cells around its centre, where ExplodeCell decides per cell what is killed, destroyed, chained
 * or blocks a new explosion sprite. SaveState and LoadState write and read one value per line in
 * the same fixed order, ending with the animation's own state.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionLib
{
    public class Sprite
    {
        /// <summary>
        /// Drawing depth passed to SpriteBatch; the background layer is drawn 0.000001 below it,
        /// and an explosion made by ExplodeCell is placed just above the highest depth found in its
        /// cell.
        /// </summary>
        public float Zindex = 0.1f;

        /// <summary>
        /// Cells this sprite is linked into; it stays null for SpriteMenuItem instances, which
        /// leave the constructor before it is created.
        /// </summary>
        public List<MapCell> References;

        public SpriteAnimation Move;

        public GameData Game;
        public ItemData Item;

        /// <summary>
        /// Saved only as its Uuid; LoadState fills TransporterUuid and leaves this field as it is.
        /// </summary>
        public SpriteItem Transporter;

        public bool IsDeath;

        /// <summary>
        /// Assigned in the constructor by incrementing GameData.UuidGenerator first and then
        /// reading it.
        /// </summary>
        public uint Uuid;

        public uint TransporterUuid;

        /// <summary>
        /// The cell the current move started from, not where the sprite is drawn; it changes only
        /// when a move completes.
        /// </summary>
        public Position Pos { get { return Move.StartPos; } }
        public Vector2 CurrentPos { get { return Move.Pos; } }
        public bool Moving { get { return Move.Move; } }

        public Sprite(GameData gameData, ItemData item, Position position)
        {
            Game = gameData;
            Uuid = ++gameData.UuidGenerator;
            Item = item;

            Move = new SpriteAnimation(gameData, item.Graphic, position);

            // Menu sprites stop here with no References list, no cell link and no MoveFinished
            // hook, so the reference methods and Destroy need a non-menu sprite.
            if (this is SpriteMenuItem)
                return;

            References = new List<MapCell>();
            // The hook unlinks the start cell only when a move ends, so a sprite stays linked to
            // the cell it is leaving for the whole move.
            Move.MoveFinished = MoveFinished;
            AddReference(position);
        }

        public virtual void Update(GameTime gameTime)
        {
            if (!IsDeath)
            {
                // On finish, motion and any running action animation are frozen, but Move.Update
                // still runs so position and tint are recomputed.
                if (Game.Finish)
                {
                    Move.PauseMove = true;
                    if (Move.Action == SpriteAnimation.ActionState.InAction || Move.Action == SpriteAnimation.ActionState.InActionReverse)
                        Move.PauseAnimation = true;
                }
                Move.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
                // The countdown ticks only while the game runs; 1.5 seconds at 60 updates per
                // second fires after about 90 updates.
                if (ExplosiveCountdown && !Game.Finish)
                {
                    ExplosiveCountdownTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (ExplosiveCountdownTime <= 0)
                    {
                        // A player is killed instead of exploding and the flag is cleared so the
                        // countdown cannot fire again; other sprites explode, and Explode's
                        // Destroy sets IsDeath, which stops further updates.
                        if (this is SpritePlayer)
                        {
                            ((SpritePlayer)this).Kill();
                            ExplosiveCountdown = false;
                        }
                        else
                            Explode();
                    }
                }
            }
        }

        /// <summary>
        /// Called by SpriteAnimation after StartPos has moved on, with the cell that was just left.
        /// </summary>
        protected virtual void MoveFinished(Position startPos)
        {
            RemoveReference(startPos);
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
            if (!IsDeath)
            {
                // A negative Background index means the graphic has no background frame.
                if (Item.Graphic.Background >= 0)
                {
                    float angle;
                    spriteBatch.Draw(
                        Move.Graphics.Texture.Texture,
                        Move.Pos,
                        GetBackgroundTextureRect(out angle),
                        Item.Graphic.BackgroundColor == Color.Transparent ? Game.Level.BackgroundColor : Item.Graphic.BackgroundColor,
                        -angle,
                        Move.Origin,
                        Move.Scale,
                        Move.Effect,
                        Zindex - 0.000001f);
                }

                spriteBatch.Draw(
                    Move.Graphics.Texture.Texture,
                    Move.Pos,
                    Move.TextureRect,
                    Move.MaskColor,
                    -Move.Angle,
                    Move.Origin,
                    Move.Scale,
                    Move.Effect,
                    Zindex);
            }
        }

        /// <summary>
        /// The default background frame has no rotation; an override can return an angle, which
        /// Draw negates like the main frame's angle.
        /// </summary>
        protected virtual Rectangle GetBackgroundTextureRect(out float angle)
        {
            angle = 0;
            return Item.Graphic.Texture.GetRectByIndex((ushort)Item.Graphic.Background, 0);
        }

        /// <summary>
        /// True while the sprite is entering pos; a slide counts its middle cell only during the
        /// first half of the move, MoveDistance below 0.5.
        /// </summary>
        public bool Comming(Position pos)
        {
            return (
                Move.Move &&
                (
                    Pos + Move.Direction == pos ||
                    Move.MoveType == MoveType.Slide && Move.SlideMiddlePos == pos && Move.MoveDistance < 0.5
                )
            );
        }

        /// <summary>
        /// True while the sprite is moving out of pos; for a slide the middle cell counts from
        /// MoveDistance 0.5 on.
        /// </summary>
        public bool Leaving(Position pos)
        {
            return (
                Move.Move && (
                    Pos == pos ||
                    Move.MoveType == MoveType.Slide && Move.SlideMiddlePos == pos && Move.MoveDistance >= 0.5
                )
            );
        }

        /// <summary>
        /// Share of the sprite that is in pos, from 0 to 1. Moving from (2,2) towards (3,2) at
        /// MoveDistance 0.3 gives 0.7 for (2,2) and 0.3 for (3,2); a Shift move peaks at 1 in its
        /// middle cell when MoveDistance is 0.5.
        /// </summary>
        public float HowMutchIsHere(Position pos)
        {
            if(Pos == pos)
            {
                if (Move.Move)
                    return 1 - Move.MoveDistance;
                return 1;
            }
            if(Move.Move)
            {
                if (Pos + Move.Direction == pos)
                    return Move.MoveDistance;
                if (Move.MoveType == MoveType.Shift && pos == Move.SlideMiddlePos)
                    return (float)Math.Sin(Move.MoveDistance * Math.PI);
            }
            return 0;
        }

        /// <summary>
        /// Links the cell and the sprite both ways; a dead sprite is not linked again.
        /// </summary>
        public void AddReference(Position pos)
        {
            if (!IsDeath)
            {
                MapCell cell = Game.Map.Cell(pos);
                cell.References.Add(this);
                References.Add(cell);
            }
        }

        /// <summary>
        /// Removes both directions of the link made by AddReference.
        /// </summary>
        public void RemoveReference(Position pos)
        {
            MapCell cell = Game.Map.Cell(pos);
            cell.References.Remove(this);
            References.Remove(cell);
        }

        /// <summary>
        /// Marks the sprite dead first, then unlinks it from every cell, leaving References empty.
        /// </summary>
        public virtual void Destroy()
        {
            IsDeath = true;

            foreach (MapCell cell in References)
                cell.References.Remove(this);
            References.Clear();
        }

        /// <summary>
        /// A negative delay counts cell-move times: -2 with SpeedSecondsPerCell 0.25 gives 0.5
        /// seconds; zero or positive values are seconds as given.
        /// </summary>
        protected float GetDelay(float delay)
        {
            if (delay < 0)
                return -delay * Game.SpeedSecondsPerCell;
            return delay;
        }

        public virtual void Explode()
        {
            Explode(false);
        }

        public virtual void Explode(bool detonation)
        {
            if (IsDeath)
                return;

            // The blast centres on the cell where most of a moving sprite is: at MoveDistance 0.6
            // only 0.4 remains on Pos, so the target cell is used.
            Position pos = Pos;
            if (Moving)
            {
                if (HowMutchIsHere(Pos) < 0.5)
                    pos = Pos + Move.Direction;
            }

            // For a player the sound source is offset by 10 on Y, and the offset is undone before
            // the blast area is computed.
            if (this is SpritePlayer)
                pos.Y += 10;

            Game.Sources.Items[Game.Sources.SpecialItems[SpecialItem.Explosion]].Sounds.PlaySound(SoundAction.Action, Game.Player.Pos, pos);

            if (this is SpritePlayer)
                pos.Y -= 10;

            // Range is read before Destroy; Destroy runs first so this sprite is no longer in any
            // cell list while those cells are scanned.
            byte range = Item.Properties.Explosive_Range;
            Destroy();
            // A square of side 2 × range + 1 around the centre: range 1 covers 9 cells, and cells
            // failing the IsInRect check from (1,1) are skipped.
            for (int x = pos.X - range; x <= pos.X + range; x++)
                for (int y = pos.Y - range; y <= pos.Y + range; y++)
                {
                    Position position = new Position(x, y);
                    if(position.IsInRect(1, 1, Game.Level.Width - 2, Game.Level.Height - 2))
                    {
                        MapCell cell = Game.Map.Cell(position);
                        ExplodeCell(cell, detonation);
                    }
                }
        }

        /// <summary>
        /// Only the first SetExplodeCountDown call takes effect; later calls are ignored while a
        /// countdown runs.
        /// </summary>
        protected bool ExplosiveCountdown = false;
        float ExplosiveCountdownTime = 0;
        public void SetExplodeCountDown(float seconds)
        {
            if (!ExplosiveCountdown)
            {
                ExplosiveCountdownTime = seconds;
                ExplosiveCountdown = true;
            }
        }

        /// <summary>
        /// Decides one cell: any sprite in it may veto the new explosion sprite, and sprites that
        /// leave the References list during the loop step the index back.
        /// </summary>
        private void ExplodeCell(MapCell cell, bool detonation)
        {
            bool canExplode = true;
            float maxCellZindex = 0;
            for (int i = 0; i < cell.References.Count; i++)
            {
                Sprite sprite = cell.References[i];
                if (!sprite.IsDeath)
                {
                    // An explosion already in the cell stops a second one from being created
                    // there.
                    if (sprite is SpriteExplosion)
                        canExplode = false;
                    else if (sprite is SpritePlayer)
                    {
                        // A player is hit if standing still, entering this cell, or more than 0.45
                        // of it is here; a true Kill is treated as removing the player from this
                        // list, while a false one blocks the explosion.
                        if (!sprite.Moving || sprite.Comming(cell.Pos) || sprite.HowMutchIsHere(cell.Pos) > 0.45)
                        {
                            if (((SpritePlayer)sprite).Kill())
                                i--;
                            else
                                canExplode = false;
                        }
                    }
                    else
                    {
                        // A Murder item in the blast kills the player; if that fails and the item
                        // is still alive, it blocks the explosion in this cell.
                        if (sprite.Item.Properties.Murder)
                        {
                            if (sprite.Game.Player.Kill())
                            {
                                // It leaves the list, so the index steps back.
                                sprite.Explode();
                                i--;
                                continue;
                            }
                            if (!sprite.IsDeath)
                            {
                                canExplode = false;
                                continue;
                            }
                        }
                        
                        // During a detonation, explosives marked for detonation block the cell
                        // instead of being destroyed.
                        if (detonation && sprite.Item.Properties.Explosive && sprite.Item.Properties.Explosive_Detonation)
                            canExplode = false;
                        else
                        {
                            // Hard_Explode sprites are destroyed unless they are epicentre
                            // explosives, though a transforming blast destroys those too.
                            if (sprite.Item.Properties.Hard_Explode)
                                if (!sprite.Item.Properties.Explosive || !sprite.Item.Properties.Explosive_Epicenter || Item.Properties.Explosive_Transformation)
                                {
                                    sprite.Destroy();
                                    i--;
                                    continue;
                                }

                            // A sprite without Hard_Explode that is still, entering, or more than
                            // 0.3 here blocks the explosion in this cell.
                            if (!sprite.Moving || sprite.Comming(cell.Pos) || sprite.HowMutchIsHere(cell.Pos) > 0.3)
                                if (!sprite.Item.Properties.Hard_Explode)
                                    canExplode = false;

                            // Epicentre explosives caught in the blast start their own countdown,
                            // which makes explosions chain.
                            if (sprite.Item.Properties.Explosive && sprite.Item.Properties.Explosive_Epicenter)
                                sprite.SetExplodeCountDown(sprite.Item.Properties.Explosive_Epicenter_Delay);

                            if (sprite.Zindex > maxCellZindex)
                                maxCellZindex = sprite.Zindex;
                        }
                    }
                }
            }
            if (canExplode)
            {
                // A transforming blast creates its configured item in each open cell; otherwise
                // the standard explosion is created just above the cell's highest depth.
                if (Item.Properties.Explosive_Transformation)
                    Game.CreateSprite(Item.Properties.Explosive_Transformation_To, cell.Pos);
                else
                    Game.CreateSprite(Game.Sources.SpecialItems[SpecialItem.Explosion], cell.Pos).Zindex = maxCellZindex + 0.00001f;
            }
        }

        /// <summary>
        /// One value per line; the countdown time is written only when a countdown runs, then the
        /// linked cell count and each cell position.
        /// </summary>
        public virtual void SaveState(StreamWriter stream)
        {
            stream.WriteLine(Uuid);
            stream.WriteLine(Transporter == null ? 0 : Transporter.Uuid);
            stream.WriteLine(Zindex);
            stream.WriteLine(ExplosiveCountdown);
            if (ExplosiveCountdown)
                stream.WriteLine(ExplosiveCountdownTime);

            stream.WriteLine(References.Count);
            foreach (var cell in References)
                stream.WriteLine(cell.Pos);

            Move.SaveState(stream);
        }

        /// <summary>
        /// Reads the lines in SaveState's order, so both methods must change together.
        /// </summary>
        public virtual void LoadState(StreamReader stream)
        {
            Uuid = Convert.ToUInt32(stream.ReadLine());
            TransporterUuid = Convert.ToUInt32(stream.ReadLine());
            Zindex = (float)Convert.ToDouble(stream.ReadLine());
            ExplosiveCountdown = Convert.ToBoolean(stream.ReadLine());
            if (ExplosiveCountdown)
                ExplosiveCountdownTime = (float)Convert.ToDouble(stream.ReadLine());

            // The constructor already linked Pos, so saved cells other than Pos are added; with
            // saved [(3,4),(4,4)] and Pos (3,4), only (4,4) is added, and Pos is unlinked if it
            // was not saved.
            int count = Convert.ToInt32(stream.ReadLine());
            bool hasCurrentPos = false;
            for (int i = 0; i < count; i++)
            {
                Position pos = Position.FromString(stream.ReadLine());
                if (pos != Pos)
                    AddReference(pos);
                else
                    hasCurrentPos = true;
            }
            if (!hasCurrentPos)
                RemoveReference(Pos);

            // Reads the animation state last, matching SaveState.
            Move.LoadState(stream);
        }
    }
}
