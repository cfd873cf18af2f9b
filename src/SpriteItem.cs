/*
 * Runs a map item that can bind its graphics to matching neighbours, turn into another item after
 * a delay or after its action animation, report where its stay sound should play, and leave a
 * transporter once a move ends. Update refreshes bind data first, then the transformation check,
 * which ends the frame early when the item is replaced; only after that do the base update and
 * stay-sound bookkeeping run. MoveFinished either destroys an item flagged DestroyAfterMove or
 * pushes it out of its Transporter through CheckShift. That exit can first move the item's
 * reference onto the transporter's nearest same-id sprite, or swap the item for a colleague item.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static MissionLib.SpriteAnimation;

namespace MissionLib
{
    public class SpriteItem : Sprite
    {
        /// <summary>
        /// Set once in the constructor when the stay graphic has Bind data; while true, every
        /// Update rewrites Move.BindSides and Move.BindSidesCount.
        /// </summary>
        private bool IsBindItem;
        /// <summary>
        /// Seconds left before ChechTransformation begins rolling the transformation chance; it
        /// counts down only while Item.Properties.Transformation is set.
        /// </summary>
        private float TransformationDelay;
        /// <summary>
        /// When set, the next MoveFinished destroys this item, and kills the player first if the
        /// item is Murder. It is the only extra field that SaveState writes.
        /// </summary>
        public bool DestroyAfterMove;
        public bool PlaySoundOnStay;
        /// <summary>
        /// Cache for GetImmediateBrother; it is reused until that sprite dies.
        /// </summary>
        private SpriteItem immediateBrother;

        public SpriteItem(GameData gameData, ItemData item, Position position) : base(gameData, item, position)
        {
            IsBindItem = item.Graphic.Stay != null && item.Graphic.Stay.Bind != null;
            PlaySoundOnStay = item.Sounds.Sounds.ContainsKey(SoundAction.Stay);

            if (item.Properties.Transformation)
            {
                if (item.Properties.Transformation_AfterAction)
                {
                    // With Transformation_AfterAction, the item turns into Transformation_To when
                    // its action animation ends, through MoveOnAnimationFinished.
                    Move.AnimationFinished += MoveOnAnimationFinished;
                }
                TransformationDelay = GetDelay(item.Properties.Transformation_Delay);
            }

            // Items with no stay graphic start their action animation as soon as they are created.
            if (item.Graphic.Stay == null)
            {
                Move.StartAction();
            }
        }
        public override void Update(GameTime gameTime)
        {
            if (IsBindItem)
            {
                CheckBindData();
            }

            if (Item.Properties.Transformation)
            {
                if (!Game.Finish)
                {
                    // A true result means this item was destroyed and replaced, so the rest of
                    // Update is skipped for it.
                    if (ChechTransformation(gameTime)) return;
                }
            }

            if (!Moving)
            {
                Move.StopMove();
            }

            base.Update(gameTime);

            // For each item id, Game.StaySoundPlayers keeps the position of the resting instance
            // nearest the player, and Position.Zero marks an unset entry. Example: player at
            // (5,5), stored (9,5) at distance 4, this item at (6,5) at distance 1, so the entry
            // becomes (6,5).
            if (PlaySoundOnStay && !Moving && !Game.Finish && !IsDeath)
            {
                if (Game.StaySoundPlayers.ContainsKey(Item.Id))
                {
                    if (Game.StaySoundPlayers[Item.Id] == Position.Zero || Game.Player.Pos.Distance(Pos) < Game.Player.Pos.Distance(Game.StaySoundPlayers[Item.Id]))
                    {
                        Game.StaySoundPlayers[Item.Id] = Pos;
                    }
                }
                else
                {
                    Game.StaySoundPlayers.Add(Item.Id, Pos);
                }
            }
        }
        /// <summary>
        /// Base handling runs first. After it, a DestroyAfterMove item is removed here; otherwise
        /// an item carried by a transporter tries to step off it.
        /// </summary>
        protected override void MoveFinished(Position startPos)
        {
            base.MoveFinished(startPos);
            if (DestroyAfterMove)
            {
                if (Item.Properties.Murder)
                {
                    Game.Player.Kill();
                }
                Destroy();
                return;
            }

            if (Transporter != null)
            {
                // && binds tighter than ||, so this reads as (brute and
                // EffectOnBrute_Enter_Transport) or ((fall item, or a Shift or Fall move) and
                // Hard_Push_Transport).
                if (this is SpriteItemBrute 
                    && Transporter.Item.Properties.EffectOnBrute_Enter_Transport
                    || (this is SpriteItemFall
                        || Move.MoveType == MoveType.Shift
                        || Move.MoveType == MoveType.Fall)
                    && Transporter.Item.Properties.Hard_Push_Transport)
                {
                    // The transporter's nearest same-id sprite becomes the exit point. This item's
                    // reference moves from Pos to the brother's cell, and StartPos is set there so
                    // the exit shift starts from the brother. The brother's Zindex is placed 1e-05
                    // above or below this item.
                    SpriteItem brother = Transporter.GetImmediateBrother();
                    if (brother != null)
                    {
                        brother.Zindex = Zindex + (brother.Item.Properties.Hard_Push_OnTop ? 1 : -1) * 1e-05f;
                        RemoveReference(Pos);
                        Move.StartPos = brother.Pos;
                        AddReference(brother.Pos);
                    }
                }

                // Transporter is cleared before the exit attempt, so the exit runs as if the item
                // were no longer carried.
                SpriteItem parent = Transporter;
                Transporter = null;
                // When the item cannot get out, it is destroyed, and the player is killed as well
                // if the item is Murder.
                if (!ExitFromTransporter(parent, Move.Direction))
                {
                    if (Item.Properties.Murder)
                    {
                        Game.Player.Kill();
                    }
                    Destroy();
                }
            }
        }
        /// <summary>
        /// A falling item, or an item in a Shift or Fall move, leaving a Hard_Push_Transformation
        /// transporter is replaced by a new TransformationColleague sprite with the same Zindex.
        /// The original is destroyed before the colleague is shifted out. If that shift fails, the
        /// colleague is destroyed too and false is returned. Move.Update(0) applies the colleague's
        /// first animation state at once. SpriteItemBrute overrides this method.
        /// </summary>
        protected virtual bool ExitFromTransporter(SpriteItem transporter, Position direction)
        {
            if (this is SpriteItemFall
                        || Move.MoveType == MoveType.Shift
                        || Move.MoveType == MoveType.Fall)
            {
                if (transporter.Item.Properties.Hard_Push_Transformation
                    && !string.IsNullOrEmpty(Item.Properties.TransformationColleague))
                {
                    SpriteItem colleague = Game.CreateSprite(Item.Properties.TransformationColleague, Pos) as SpriteItem;
                    colleague.Zindex = Zindex;
                    Destroy();
                    if (!GoFromTransporter(colleague, direction))
                    {
                        colleague.Destroy();
                        return false;
                    }
                    colleague.Move.Update(0);
                    return true;
                }
            }
            return GoFromTransporter(this, direction);
        }
        /// <summary>
        /// Calls CheckShift.StartShift with onlyTest false and its last flag true. After a success
        /// the move type is set to Fall when this item is a SpriteItemFall; the type check uses
        /// this item even when the item being moved is the colleague.
        /// </summary>
        private bool GoFromTransporter(SpriteItem item, Position direction)
        {
            bool success = CheckShift.StartShift(item, direction, false, true);
            if (success && this is SpriteItemFall) item.Move.MoveType = MoveType.Fall;
            return success;
        }
        public bool StartShift(Position direction, bool onlyTest)
        {
            // Same shift as a transporter exit, but with the last flag false; with onlyTest set it
            // only tests.
            return CheckShift.StartShift(this, direction, onlyTest, false);
        }
        /// <summary>
        /// Returns false when the action may not start. Without canChangeDirrectionInAction it is
        /// refused while the action plays forward or in reverse, and after it has ended unless
        /// canReverse; an ended action with canReverse plays in reverse, and every other case plays
        /// forward. With canChangeDirrectionInAction it always succeeds: an ended or running
        /// forward action reverses, and any other state restarts forward from None.
        /// </summary>
        public bool StartAction(bool canReverse, bool canChangeDirrectionInAction)
        {
            if (!canChangeDirrectionInAction)
            {
                switch (Move.Action)
                {
                    case ActionState.AfterAction:
                        if (!canReverse)
                        {
                            return false;
                        }
                        break;
                    case ActionState.InAction:
                        return false;
                    case ActionState.InActionReverse:
                        return false;
                }
            }

            if (canChangeDirrectionInAction)
            {
                switch (Move.Action)
                {
                    case ActionState.AfterAction:
                        Move.StartActionReverse();
                        break;
                    case ActionState.InAction:
                        Move.StartActionReverse();
                        break;
                    default:
                        Move.Action = ActionState.None;
                        Move.StartAction();
                        break;
                }
            }
            else
            {
                // & on two bools gives the same result as && here, as both operands are plain
                // field reads.
                if (Move.Action == ActionState.AfterAction & canReverse)
                {
                    Move.StartActionReverse();
                }
                else
                {
                    Move.StartAction();
                }
            }
            return true;
        }

        /// <summary>
        /// With BackgroundBind, the background tile is chosen from which neighbours bind: the bind
        /// data gives an index offset from Item.Graphic.Background, plus the rotation angle.
        /// </summary>
        protected override Rectangle GetBackgroundTextureRect(out float angle)
        {
            if (Item.Graphic.BackgroundBind != null)
            {
                BoolSides sides;
                byte sidesCount;
                CheckBindData(out sides, out sidesCount);

                ushort index;
                byte variant;
                Item.Graphic.BackgroundBind.GetDataBySidesCount(sidesCount, sides, out index, out variant, out angle);

                return Item.Graphic.Texture.GetRectByIndex((ushort)(index + Item.Graphic.Background), 0);
            }

            return base.GetBackgroundTextureRect(out angle);
        }

        /// <summary>
        /// Checks the sides clockwise from Up: up, right, down, left. A count of 2 for two opposite
        /// sides becomes 5, so a straight run can be told apart from a corner. Example: Up and Down
        /// bound gives 5; Up and Right stays 2.
        /// </summary>
        private void CheckBindData(out BoolSides bindSides, out byte bindSidesCount)
        {
            bindSides = new BoolSides(
                IsBindCell(Pos + Position.Up),
                IsBindCell(Pos + Position.Right),
                IsBindCell(Pos + Position.Down),
                IsBindCell(Pos + Position.Left));

            bindSidesCount = bindSides.Count();
            if (bindSidesCount == 2)
            {
                if (bindSides.Up && bindSides.Down || bindSides.Left && bindSides.Right)
                {
                    bindSidesCount = 5;
                }
            }
        }
        private void CheckBindData()
        {
            CheckBindData(out Move.BindSides, out Move.BindSidesCount);
        }
        /// <summary>
        /// Cells outside the level never bind. An empty cell binds only when GraphicsColleague
        /// contains "NULL". Otherwise the cell binds if any reference has this item's id or an id
        /// listed in GraphicsColleague.
        /// </summary>
        private bool IsBindCell(Position pos)
        {
            if (!pos.IsInRect(0, 0, Game.Level.Width - 1, Game.Level.Height - 1)) return false;
            List<Sprite> refs = Game.Map.Cell(pos).References;
            if (refs.Count == 0) return Item.Properties.GraphicsColleague != null && Item.Properties.GraphicsColleague.Contains("NULL");
            foreach (Sprite sprite in refs)
            {
                if (sprite.Item.Id == Item.Id) return true;
                if (Item.Properties.GraphicsColleague != null && Item.Properties.GraphicsColleague.Contains(sprite.Item.Id)) return true;
            }
            return false;
        }

        private void MoveOnAnimationFinished(object sender, EventArgs eventArgs)
        {
            if (Item.Properties.Transformation)
            {
                if (Item.Properties.Transformation_AfterAction)
                {
                    // Only the end of the action graphic triggers the transformation; other
                    // animations ending are ignored.
                    if (sender == Item.Graphic.Action)
                    {
                        Transform();
                    }
                }
            }
        }
        /// <summary>
        /// The delay counts down first. Once it reaches zero it is not re-armed, so every later
        /// frame where ChancePause is at most 0 and the item is at rest rolls again; a chance of 1
        /// or more always passes. Example: chance 0.1 gives about one success in ten such frames.
        /// </summary>
        private bool ChechTransformation(GameTime gameTime)
        {
            if (TransformationDelay <= 0)
            {
                if (Game.ChancePause <= 0 && !Moving && (Item.Properties.Transformation_Chance >= 1 || SourcesData.Randomizer.NextDouble() <= Item.Properties.Transformation_Chance))
                {
                    Transform();
                    return true;
                }
            }
            else
            {
                TransformationDelay -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            return false;
        }
        /// <summary>
        /// The item is destroyed before Transformation_To is created on the same cell. The Created
        /// sound is played only when a sprite was actually made.
        /// </summary>
        private void Transform()
        {
            Destroy();
            Sprite trans = Game.CreateSprite(Item.Properties.Transformation_To, Pos);
            if (trans != null)
            {
                trans.Item.Sounds.PlaySound(SoundAction.Created, Game.Player.Pos, Pos);
            }
        }

        /// <summary>
        /// Returns the cached brother while it is alive. Otherwise it scans Game.Sprites for the
        /// nearest other sprite with the same id, keeping the first one found at the minimum
        /// distance. It returns null when there is none.
        /// </summary>
        public SpriteItem GetImmediateBrother()
        {
            if (immediateBrother != null && !immediateBrother.IsDeath) return immediateBrother;
            immediateBrother = null;
            float min = float.MaxValue;
            foreach (SpriteItem inGame in Game.Sprites)
            {
                if (inGame.Item.Id != Item.Id || inGame == this) continue;
                float distance = Pos.Distance(inGame.Pos);
                if (distance < min)
                {
                    min = distance;
                    immediateBrother = inGame;
                }
            }
            return immediateBrother;
        }

        /// <summary>
        /// DestroyAfterMove goes on one line after the base state; LoadState must read the lines in
        /// the same order.
        /// </summary>
        public override void SaveState(StreamWriter stream)
        {
            base.SaveState(stream);
            stream.WriteLine(DestroyAfterMove);
        }
        public override void LoadState(StreamReader stream)
        {
            base.LoadState(stream);
            DestroyAfterMove = Convert.ToBoolean(stream.ReadLine());
        }
    }
}
