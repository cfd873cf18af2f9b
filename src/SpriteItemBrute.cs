/*
 * Drives a self-moving item that walks cell by cell in BruteDirection. Each Update first advances
 * any arrow turn and then calls Run, which picks the next step: die next to a killer, hunt the
 * player, follow a wall, or go straight and turn when blocked. Arrow graphics turn smoothly before
 * moving, while other graphics change direction at once. StartMoveTo commits a step through
 * CanMoveTo. That method tests collisions and also applies enter effects: it destroys occupants,
 * marks the brute for destruction after the move, or sets a Transporter. SaveState adds the
 * direction and the turn state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.IO;
using System.Linq;

namespace MissionLib
{
    public class SpriteItemBrute : SpriteItem
    {
        /// <summary>
        /// Unit step the brute moves by; it is changed by turns and by RunTo.
        /// </summary>
        private Position BruteDirection;

        /// <summary>
        /// Fraction of Game.SpeedSecondsPerCell that one quarter turn of the arrow takes.
        /// </summary>
        private const double rotatePeriod = 0.75;
        /// <summary>
        /// Turn progress from 0 to 1.
        /// </summary>
        private float arrowRotateCurrent;
        /// <summary>
        /// Start and end angles in radians. One of them may be shifted by 2π so that interpolation
        /// goes the chosen way.
        /// </summary>
        private float arrowRotateFrom;
        private float arrowRotateTo;
        /// <summary>
        /// Angle added to Move.Angle for arrow graphics, either during a turn or after it.
        /// </summary>
        private float arrowRotateAngle;
        /// <summary>
        /// True while a turn is running; Run does nothing until it ends.
        /// </summary>
        private bool arrowRotateDo;

        public SpriteItemBrute(GameData gameData, ItemData item, Position position) : base(gameData, item, position)
        {
            // The start direction is random, and the arrow angle is set to match it so no turn is
            // drawn.
            SetStartDirection(Position.RandomDirection(SourcesData.Randomizer.NextDouble()));
            Move.MoveSpeed = item.Properties.Brute_Speed;
        }
        public void SetStartDirection(Position direction)
        {
            BruteDirection = direction;
            arrowRotateAngle = BruteDirection.DirectionAngle();
        }

        /// <summary>
        /// Always returns true, which ends the neighbour scan in Run once the brute is gone.
        /// </summary>
        public bool Kill()
        {
            if (Item.Properties.Explosive)
            {
                Explode();
            }
            else
            {
                Destroy();
            }
            return true;
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // The value is taken before RotateArrow, so true-then-false tells Run that a turn
            // finished during this frame.
            bool waitRotate = arrowRotateDo;
            RotateArrow(gameTime);
            Run(waitRotate && !arrowRotateDo);
        }
        protected override void MoveFinished(Position startPos)
        {
            base.MoveFinished(startPos);
            // Picks the next step right after a move ends, so there is no idle frame between
            // cells.
            Run(false);
        }
        protected override bool ExitFromTransporter(SpriteItem transporter, Position direction)
        {
            // A brute leaves a transporter with a plain move in the exit direction instead of a
            // shift.
            return StartMoveTo(direction);
        }
        private void Run(bool rotateEndsNow)
        {
            // Nothing happens while moving, turning or dead.
            if (Moving || arrowRotateDo || IsDeath) return;

            // Checks all four neighbours clockwise from Up. A reference with
            // EffectOnBrute_Kill_Near whose EffectOnBrute_Kill allows that direction kills the
            // brute.
            Position direction = Position.Up;
            for (int i = 0; i < 4; i++)
            {
                MapCell cell = Game.Map.Cell(Pos + direction);
                for (int j = 0; j < cell.References.Count; j++)
                {
                    if (cell.References[j].Item.Properties.EffectOnBrute_Kill_Near && cell.References[j].Item.Properties.EffectOnBrute_Kill.AllowFromDirection(direction))
                    {
                        if (Kill()) return;
                    }
                }
                direction = direction.Rotate(true);
            }

            if (Item.Properties.Brute_PlayerHunter)
            {
                RunForPlayer();
                return;
            }

            // Wall following first tries to turn toward the followed side. This is skipped right
            // after a turn, so the brute does not turn twice in a row. With an arrow graphic the
            // turn starts and movement waits until it ends; otherwise the new direction is set and
            // the code goes on to move.
            if (!rotateEndsNow && Item.Properties.Brute_MoveBorder && !Item.Properties.Brute_PlayerHunter)
            {
                Position turnDirection = BruteDirection.Rotate(!Item.Properties.Brute_MoveBorder_Clockwise);
                Position pos = Pos + turnDirection;

                if (Item.Properties.Brute_MoveDirections.AllowToDirection(turnDirection) && CanMoveTo(pos, turnDirection, true))
                {
                    if (Item.Properties.Brute_GraphicIsArrow)
                    {
                        if (StartRotateArrow(!Item.Properties.Brute_MoveBorder_Clockwise))
                        {
                            return;
                        }
                    }
                    else
                    {
                        BruteDirection = BruteDirection.Rotate(!Item.Properties.Brute_MoveBorder_Clockwise);
                    }
                }
            }

            // With random moves, going straight is skipped with probability
            // Brute_MoveRandom_Percent. Example: percent 0.25 and a roll of 0.1 skips straight and
            // turns; a roll of 0.6 tries straight first.
            if (!Item.Properties.Brute_MoveRandom || SourcesData.Randomizer.NextDouble() >= Item.Properties.Brute_MoveRandom_Percent)
            {
                if (Item.Properties.Brute_MoveDirections.AllowToDirection(BruteDirection) && StartMoveTo(BruteDirection))
                {
                    return;
                }
            }

            // Chooses the turn sense. Wall following keeps its configured sense. Right after an
            // arrow turn, the same sense is kept: StartRotateArrow leaves From above To only for
            // clockwise turns. Otherwise a coin flip decides.
            bool rotateClockwise = Item.Properties.Brute_MoveBorder_Clockwise;
            if (!Item.Properties.Brute_MoveBorder)
            {
                if (rotateEndsNow)
                {
                    rotateClockwise = arrowRotateFrom > arrowRotateTo;
                }
                else
                {
                    rotateClockwise = SourcesData.Randomizer.NextDouble() >= 0.5;
                }
            }
            if (Item.Properties.Brute_GraphicIsArrow)
            {
                StartRotateArrow(rotateClockwise);
            }
            else
            {
                BruteDirection = BruteDirection.Rotate(rotateClockwise);
            }
        }
        /// <summary>
        /// Moves along the axis with the larger distance to the player first; on a tie, X comes
        /// first. A zero component is replaced by a random ±1. Example: offset (3,-1) gives X=(1,0)
        /// and Y=(0,-1), so it tries X and then Y.
        /// </summary>
        private void RunForPlayer()
        {
            Position playerPos = Game.Player.Pos - Pos;
            bool preferY = Math.Abs(playerPos.X) < Math.Abs(playerPos.Y);

            Position X = new Position(Math.Sign(playerPos.X), 0);
            Position Y = new Position(0, Math.Sign(playerPos.Y));
            if (X.X == 0) X.X = SourcesData.Randomizer.NextDouble() > 0.5 ? (short)1 : (short)-1;
            if (Y.Y == 0) Y.Y = SourcesData.Randomizer.NextDouble() > 0.5 ? (short)1 : (short)-1;

            if (preferY)
            {
                if (RunTo(Y)) return;
                RunTo(X);
            }
            else
            {
                if (RunTo(X)) return;
                RunTo(Y);
            }
        }
        /// <summary>
        /// Returns true when a move or a turn started. An arrow facing another way only starts a
        /// one-step turn toward the target, and moves on a later Run; a full reversal therefore
        /// takes two turns.
        /// </summary>
        private bool RunTo(Position direction)
        {
            if (!Item.Properties.Brute_MoveDirections.AllowToDirection(direction)) return false;
            if (!CanMoveTo(Pos + direction, direction, true)) return false;
            if (direction != BruteDirection)
            {
                if (Item.Properties.Brute_GraphicIsArrow)
                {
                    StartRotateArrow(Position.ShortenDirection(BruteDirection, direction, SourcesData.Randomizer.NextDouble() > 0.5));
                    return true;
                }
                else
                {
                    BruteDirection = direction;
                }
            }
            return StartMoveTo(BruteDirection);
        }

        /// <summary>
        /// BruteDirection changes at once, and only the drawn angle follows over time. For
        /// counterclockwise turns To is raised by 2π when below From; for clockwise turns From is
        /// raised when below To. The angle then moves the chosen way and never wraps.
        /// </summary>
        private bool StartRotateArrow(bool clockwise)
        {
            arrowRotateCurrent = 0;
            arrowRotateFrom = BruteDirection.DirectionAngle();

            BruteDirection = BruteDirection.Rotate(clockwise);
            arrowRotateTo = BruteDirection.DirectionAngle();

            if (!clockwise && arrowRotateFrom > arrowRotateTo)
            {
                arrowRotateTo += MathHelper.TwoPi;
            }
            if (clockwise && arrowRotateFrom < arrowRotateTo)
            {
                arrowRotateFrom += MathHelper.TwoPi;
            }

            arrowRotateDo = true;
            return true;
        }
        private void RotateArrow(GameTime time)
        {
            if (!Item.Properties.Brute_GraphicIsArrow) return;
            if (arrowRotateDo)
            {
                // Example: with SpeedSecondsPerCell 0.4, a turn lasts 0.3 s, so at 60 frames per
                // second progress grows by about 0.056 per frame.
                arrowRotateCurrent += (float)(time.ElapsedGameTime.TotalSeconds / (Game.SpeedSecondsPerCell * rotatePeriod));
                if (arrowRotateCurrent >= 1)
                {
                    arrowRotateCurrent = 1;
                    // The turn snaps to the end angle, which may be off by 2π and so looks the
                    // same on screen.
                    arrowRotateAngle = arrowRotateTo;
                    arrowRotateDo = false;
                }
                else
                {
                    arrowRotateAngle = (arrowRotateTo - arrowRotateFrom) * arrowRotateCurrent + arrowRotateFrom;
                }
            }
            Move.Angle += arrowRotateAngle;
        }
        private bool StartMoveTo(Position direction)
        {
            if (Move.Move) return false;

            Position newPos = Pos + direction;
            // Brutes never enter the outer ring of cells; checked first, so no enter effect
            // happens without the move.
            if (!newPos.IsInRect(1, 1, Game.Level.Width - 2, Game.Level.Height - 2)) return false;
            if (!CanMoveTo(newPos, direction, false)) return false;

            // The reference is added to the target cell before the animation starts.
            AddReference(newPos);
            Move.StartMoveAnimation(direction);
            Move.StartMove(direction, MoveType.Move);
            return true;
        }

        public bool CanMoveTo(Position direction)
        {
            return CanMoveTo(Pos + direction, direction, true);
        }
        /// <summary>
        /// An empty cell is free unless the brute has Brute_MoveOnOthers; then it is free only when
        /// Brute_MoveOnOthers_Items lists "NULL". Every live reference must pass CheckCollisions
        /// before anything changes, and onlyTest stops there. The second pass applies enter effects
        /// only to references that are at rest, arriving, or at least 30% inside the target.
        /// </summary>
        private bool CanMoveTo(Position target, Position direction, bool onlyTest)
        {
            System.Collections.Generic.List<Sprite> refs = Game.Map.Cell(target).References;
            if (refs.Count == 0)
            {
                return !Item.Properties.Brute_MoveOnOthers || Item.Properties.Brute_MoveOnOthers_Items.Contains("NULL");
            }

            for (int i = 0; i < refs.Count; i++)
            {
                if (refs[i].IsDeath) continue;
                if (!CheckCollisions.CanMoveTo(this, refs[i], target, direction, onlyTest)) return false;
            }
            if (onlyTest) return !IsDeath;

            for (int i = 0; i < refs.Count; i++)
            {
                Sprite reference = refs[i];
                if (reference.IsDeath) continue;

                if (reference is SpritePlayer) continue;

                if (!reference.Moving || reference.Comming(target) || reference.HowMutchIsHere(target) >= 0.3)
                {
                    if (reference.Item.Properties.EffectOnBrute_Enter_DestroyThis)
                    {
                        reference.Destroy();
                        // The loop steps back one, so the entry that moves into this index after
                        // the destroyed sprite is gone is not skipped.
                        i--;
                        continue;
                    }

                    if (reference.Item.Properties.EffectOnBrute_Enter_DestroyBrute)
                    {
                        reference.Item.Sounds.PlaySound(SoundAction.Action, Game.Player.Pos, reference.Pos);
                        if (reference.Item.Properties.EffectOnBrute_Enter_DestroyBrute_Immediately)
                        {
                            Destroy();
                            return false;
                        }

                        // In the non-immediate case the move still goes ahead, and MoveFinished
                        // destroys the brute when it ends; the reference is drawn just above or
                        // below it.
                        reference.Zindex = Zindex + (reference.Item.Properties.EffectOnBrute_Enter_OnTop ? 1 : -1) * 1e-05f;
                        DestroyAfterMove = true;
                        return true;
                    }
                }

                if (!reference.Moving && (reference.Item.Properties.EffectOnBrute_Enter_Shift || reference.Item.Properties.EffectOnBrute_Enter_Transport))
                {
                    reference.Zindex = Zindex + (reference.Item.Properties.EffectOnBrute_Enter_OnTop ? 1 : -1) * 1e-05f;
                    // A resting Shift or Transport item carries the brute, and base MoveFinished
                    // later handles the exit.
                    Transporter = (SpriteItem)reference;
                    reference.Item.Sounds.PlaySound(SoundAction.Action, Game.Player.Pos, reference.Pos);
                }

                if (Item.Properties.Brute_MoveOnOthers)
                {
                    // When moving over others, the brute is drawn just above each reference it
                    // passes.
                    Zindex = reference.Zindex + 1e-05f;
                }
            }
            // A collision check may have destroyed the brute, so the move fails in that case.
            return !IsDeath;
        }

        public override void SaveState(StreamWriter stream)
        {
            base.SaveState(stream);
            // Six lines follow the base state, in this order; LoadState reads them back in the
            // same order.
            stream.WriteLine(BruteDirection.ToString());
            stream.WriteLine(arrowRotateCurrent);
            stream.WriteLine(arrowRotateFrom);
            stream.WriteLine(arrowRotateTo);
            stream.WriteLine(arrowRotateAngle);
            stream.WriteLine(arrowRotateDo);
        }
        public override void LoadState(StreamReader stream)
        {
            base.LoadState(stream);
            BruteDirection = Position.FromString(stream.ReadLine());
            arrowRotateCurrent = (float)Convert.ToDouble(stream.ReadLine());
            arrowRotateFrom = (float)Convert.ToDouble(stream.ReadLine());
            arrowRotateTo = (float)Convert.ToDouble(stream.ReadLine());
            arrowRotateAngle = (float)Convert.ToDouble(stream.ReadLine());
            arrowRotateDo = Convert.ToBoolean(stream.ReadLine());
        }
    }
}
