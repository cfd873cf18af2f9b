/*
 * Turns a sprite's grid cell, current one-cell move and animation data into what SpriteBatch needs
 * each frame: pixel position, source rectangle, angle, scale, origin, effect and tint. Update is
 * the per-tick entry point; it advances MoveDistance from 0 to 1, places the sprite on a straight
 * line or a quarter-circle arc, and on arrival steps StartPos and calls MoveFinished. AnimSprite
 * then steps frames and tweens crop, rotation and scale, each as a 0 to 1 fraction with a +1 or -1
 * direction, and raises AnimationFinished when a loop ends. An action runs from InAction to
 * AfterAction, or from InActionReverse back to None, and DefaultAnimation picks the animation for
 * each state. SaveState and LoadState must keep the same line order.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionLib
{
    public class SpriteAnimation
    {
        /// <summary>
        /// Multiplies move progress; a value of 2 makes a one-cell move take half of
        /// SpeedSecondsPerCell.
        /// </summary>
        public float MoveSpeed = 1;

        public Vector2 Origin;
        /// <summary>
        /// Pixel position including the origin offset scaled to cell size; it stays at zero until
        /// the first Update.
        /// </summary>
        public Vector2 Pos;
        public float Scale;
        public float Angle;
        public Rectangle TextureRect;
        public SpriteEffects Effect;
        public Color MaskColor = Color.White;

        GameData gameData;
        LevelData Level { get { return gameData.Level; } }
        public ItemGraphic Graphics;

        /// <summary>
        /// True while a one-cell move runs; Update clears it before MoveFinished is called.
        /// </summary>
        public bool Move;
        public enum ActionState { None, InAction, InActionReverse, AfterAction }
        public ActionState Action = ActionState.None;
        /// <summary>
        /// PauseMove freezes MoveDistance but position is still recomputed; PauseAnimation makes
        /// AnimSprite return at once, leaving frame, angle and scale unchanged.
        /// </summary>
        public bool PauseMove;
        public bool PauseAnimation;

        /// <summary>
        /// RandomAngle is added to every computed angle and RandomIndexPlus to every frame index;
        /// both are saved only when the graphic's Randoms ask for them.
        /// </summary>
        public float RandomAngle = 0;
        public short RandomIndexPlus = 0; 
        public Position Direction { get; private set; }

        public MoveType MoveType = MoveType.None;
        bool Clockwise = false;
        float SlideStartAngle;
        /// <summary>
        /// Fraction of the current move, from 0 to 1; Update clamps it at 1.
        /// </summary>
        public float MoveDistance { get; private set; }
        public Position StartPos;
        /// <summary>
        /// Set in this class only by LoadState; Sprite compares it against cells during slide and
        /// shift moves.
        /// </summary>
        public Position SlideMiddlePos;

        /// <summary>
        /// Each tweened fraction runs 0 to 1 and its direction is +1 or -1; the reverse action
        /// starts them at 1 running down.
        /// </summary>
        short currentFrameDirection = 1;
        short currentRotationDirrection = 1;
        float currentScale = 1;
        short currentScaleDirrection = 1;
        short currentCropDirection = 1;


        TextureAnimationData currentAnimation;

        public delegate void MoveFinishedDelegate(Position startPos);
        public MoveFinishedDelegate MoveFinished;

        public event EventHandler AnimationFinished;

        /// <summary>
        /// Time since the last frame step; it is reset to 0 at each step, so leftover time is not
        /// carried into the next frame.
        /// </summary>
        double fromLastFrameSwitchDuration;
        short currentFrame = 0;
        /// <summary>
        /// Share of the frame range already shown: IndexFrom 4, Count 4 and currentFrame 5 give (5
        /// - 4 + 1) / 4 = 0.5.
        /// </summary>
        public float FrameAnimationStatus { get { return (float)(currentFrame - currentAnimation.IndexFrom + 1) / currentAnimation.Count; } }
        float currentRotation = 0;
        float currentCrop = 0;

        /// <summary>
        /// Set by StartAnimation and StartActionReverse and cleared by AnimSprite before it raises
        /// AnimationFinished; if a handler starts an animation the flag stays true and the action
        /// state is not advanced.
        /// </summary>
        bool animationStarted = false;

        /// <summary>
        /// BindSidesCount and BindSides pick a bound frame set; BindAngle is written by anim.Bind
        /// on each AnimSprite call and added to the static angle.
        /// </summary>
        public byte BindSidesCount = 0;
        public float BindAngle = 0;
        public BoolSides BindSides = BoolSides.None;

        public SpriteAnimation(GameData gameData, ItemGraphic graphic, Position position)
        {
            this.gameData = gameData;
            Graphics = graphic;

            StartPos = position;
            Pos = Vector2.Zero;
        }

        public void StartMoveAnimation(Position direction)
        {
            StartMoveAnimation(direction, null);
        }

        /// <summary>
        /// With no clockwise value the animation follows the direction, and a direction other than
        /// the four axes keeps the default; with one, clockwise picks Right and counter-clockwise
        /// Left.
        /// </summary>
        public void StartMoveAnimation(Position direction, bool? clockwise)
        {
            TextureAnimationData anim = DefaultAnimation;
            if (clockwise == null)
            {
                if (direction == Position.Up) anim = Graphics.Up;
                else if (direction == Position.Right) anim = Graphics.Right;
                else if (direction == Position.Down) anim = Graphics.Down;
                else if (direction == Position.Left) anim = Graphics.Left;
            }
            else
                anim = clockwise.Value ? Graphics.Right : Graphics.Left;

            StartAnimation(anim);
        }

        public void StartMove(Position direction, MoveType moveType)
        {
            StartMove(direction, moveType, true);
        }

        public void StartMove(Position direction, MoveType moveType, bool clockwise)
        {
            // A move cannot restart midway or start while paused; a new move begins at
            // MoveDistance 0.
            if (Move || PauseMove)
                return;

            Direction = direction;
            Clockwise = clockwise;
            MoveDistance = 0;
            Move = true;


            MoveType = moveType;

            // Picks the arc's start angle from the diagonal direction and turn, e.g. (1,1)
            // clockwise gives PiOver2; other combinations keep the previous angle.
            if (moveType == MoveType.Slide)
            {
                if (direction.X == -1 && direction.Y == 1 && clockwise || direction.X == -1 && direction.Y == -1 && !clockwise)
                    SlideStartAngle = 0;
                else if (direction.X == 1 && direction.Y == 1 && clockwise || direction.X == -1 && direction.Y == 1 && !clockwise)
                    SlideStartAngle = MathHelper.PiOver2 * 1;
                else if (direction.X == 1 && direction.Y == -1 && clockwise || direction.X == 1 && direction.Y == 1 && !clockwise)
                    SlideStartAngle = MathHelper.PiOver2 * 2;
                else if (direction.X == -1 && direction.Y == -1 && clockwise || direction.X == 1 && direction.Y == -1 && !clockwise)
                    SlideStartAngle = MathHelper.PiOver2 * 3;
            }
        }

        TextureAnimationData DefaultAnimation
        {
            get
            {
                // Action states fall back to Stay when the graphic has no Action or AfterAction
                // animation.
                if (Action == ActionState.InAction || Action == ActionState.InActionReverse)
                    if (Graphics.Action != null)
                        return Graphics.Action;
                if (Action == ActionState.AfterAction && Graphics.AfterAction != null)
                    return Graphics.AfterAction;
                return Graphics.Stay;
            }
        }

        public void StopMove()
        {
            // StartPos is not advanced, so the next Update draws the sprite back at its start cell
            // and MoveFinished is not called.
            StartAnimation(DefaultAnimation);

            MoveType = MoveType.None;
            Move = false;
        }

        public void StartAction()
        {
            // Only starts from None; clearing currentAnimation makes StartAnimation reset the
            // counters even when the action animation is already current.
            if (Action == ActionState.None)
            {
                Action = ActionState.InAction;
                currentAnimation = null;
                StartAnimation(DefaultAnimation);
            }
        }

        public void StartActionReverse()
        {
            // With no action animation there is nothing to play backwards, so the state goes
            // straight to None.
            if (Graphics.Action == null)
            {
                Action = ActionState.None;
                StartAnimation(DefaultAnimation);
            }
            else
            {
                Action = ActionState.InActionReverse;
                currentAnimation = null;
                StartAnimation(DefaultAnimation);
                fromLastFrameSwitchDuration = 0;
                // Jumps to the last frame of the range: IndexFrom 8 and Count 4 give frame 11.
                currentFrame += (short)(DefaultAnimation.Count - 1);
                currentFrameDirection = -1;
                currentRotationDirrection = -1;
                currentScaleDirrection = -1;
                currentCropDirection = -1;

                // The tweened fractions start at their end value and run down to 0.
                currentRotation = 1;
                currentScale = 1;
                currentCrop = 1;

                // Applies the reversed state without advancing time; the flag is set afterwards so
                // an enclosing AnimSprite call sees that an animation started.
                Update(0);
                animationStarted = true;
            }
        }

        void StartAnimation(TextureAnimationData anim)
        {
            // A null animation falls back to the default; if even that is null, or the animation
            // is already current, nothing is reset, so repeated calls keep its progress.
            if (anim == null)
                anim = DefaultAnimation;
            if (currentAnimation == anim || anim == null)
                return;
            currentAnimation = anim;
            fromLastFrameSwitchDuration = 0;
            if (anim.Bind != null)
                currentFrame = (short)(anim.IndexFrom + anim.Bind.GetIndexBySidesCount(BindSidesCount));
            else
                currentFrame = (short)anim.IndexFrom;
            currentFrameDirection = 1;
            currentRotation = 0;
            currentRotationDirrection = 1;
            currentScale = 0;
            currentScaleDirrection = 1;
            currentCrop = 0;
            currentCropDirection = 1;


            // Fills the rectangle, angle and scale at once without time passing.
            Update(0);
            animationStarted = true;
        }

        public void Update(float time)
        {
            // The default animation starts lazily; a graphic with no Stay animation leaves every
            // drawn value unchanged.
            if (currentAnimation == null)
            {
                StartAnimation(DefaultAnimation);
                if (currentAnimation == null)
                    return;
            }

            MaskColor = currentAnimation.Color;
            
            if (!Move)
            {
                AnimSprite(currentAnimation, time);

                // A still sprite sits at its cell: StartPos (3,2), CellSize 32, Origin (16,16) and
                // scale 1 give (112, 80).
                Pos.X = StartPos.X * Level.CellSize + Origin.X * Graphics.Texture.ScaleForTextureToCellSize;
                Pos.Y = StartPos.Y * Level.CellSize + Origin.Y * Graphics.Texture.ScaleForTextureToCellSize;
            }
            else
            {
                // With SpeedSecondsPerCell 0.25, MoveSpeed 1 and a 0.05-second tick, MoveDistance
                // grows by 0.2 per tick, so the move takes five ticks.
                if(!PauseMove)
                    MoveDistance += MoveSpeed * time / gameData.SpeedSecondsPerCell;
                if (MoveDistance > 1)
                    MoveDistance = 1;

                if (MoveType == MoveType.Slide)
                {
                    // The angle turns a quarter circle over the whole move, down for clockwise and
                    // up otherwise, and the position follows a circle of radius CellSize.
                    float ang = SlideStartAngle + (Clockwise ? -1 : 1) * MoveDistance * MathHelper.PiOver2;
                    Pos.X = StartPos.X * Level.CellSize + (float)Math.Cos(ang) * Level.CellSize + Origin.X * Graphics.Texture.ScaleForTextureToCellSize;
                    Pos.Y = StartPos.Y * Level.CellSize + (Direction.Y - (float)Math.Sin(ang)) * Level.CellSize + Origin.Y * Graphics.Texture.ScaleForTextureToCellSize;

                    // With horizontal gravity the arc is shifted one more cell along Direction.X
                    // and one cell vertically, with the sign set by the turn.
                    if (Level.GravityForItems.X != 0)
                    {
                        Pos.X += Direction.X * Level.CellSize;
                        Pos.Y += (Clockwise ? 1 : -1) * Direction.X * Level.CellSize;
                    }

                }
                else
                {
                    Pos.X = StartPos.X * Level.CellSize + Direction.X * MoveDistance * Level.CellSize + Origin.X * Graphics.Texture.ScaleForTextureToCellSize;
                    Pos.Y = StartPos.Y * Level.CellSize + Direction.Y * MoveDistance * Level.CellSize + Origin.Y * Graphics.Texture.ScaleForTextureToCellSize;
                }

                if (MoveDistance >= 1)
                {
                    // The start cell is copied before StartPos is advanced, so the callback
                    // receives the cell that was left.
                    Position oldPos = StartPos.Copy();
                    StartPos.Plus(Direction);
                    // Move is cleared before the callback so that MoveFinished can start the next
                    // move.
                    Move = false;

                    AnimSprite(currentAnimation, time);

                    if (MoveFinished != null)
                        MoveFinished.Invoke(oldPos);
                }
                else
                    AnimSprite(currentAnimation, time);
            }
        }

        void AnimSprite(TextureAnimationData anim, float time)
        {
            if (PauseAnimation)
                return;

            bool loopFinish = false;

            //Cropping
            if (AnimParam(anim.Croping, time, ref currentCrop, ref currentCropDirection, ref loopFinish))
            {
                // Interpolates the crop: From 0, To 32 and currentCrop 0.5 without easing give 16.
                ushort crop = (ushort)((anim.Croping.To - anim.Croping.From) * EasingFunction(currentCrop, anim.Croping.Ease) + anim.Croping.From);

                TextureRect = Graphics.Texture.GetRectByIndex(
                    (ushort)(anim.IndexFrom + RandomIndexPlus),
                    crop);
            }
            else
            {
                if (anim.Bind == null)
                {
                    //Frames
                    if (anim.Count > 1 && anim.Duration != 0)
                    {
                        fromLastFrameSwitchDuration += time;
                        // Steps one frame per call once the per-frame time is exceeded: Duration 1
                        // and Count 4 step after more than 0.25 seconds.
                        if (fromLastFrameSwitchDuration > RelativeDuration(anim.Duration) / anim.Count)
                        {
                            fromLastFrameSwitchDuration = 0;
                            currentFrame += currentFrameDirection;
                            // Leaving the range ends a loop: a plain animation wraps to IndexFrom,
                            // while a reversing one turns around and ends its loop only after the
                            // backward pass.
                            if (currentFrame >= anim.IndexFrom + anim.Count || currentFrame < anim.IndexFrom)
                            {
                                loopFinish = true;
                                if (anim.Reverse)
                                {
                                    if (currentFrameDirection > 0)
                                        loopFinish = false; //Если первый проход не заканчиваем    
                                    currentFrameDirection *= -1;
                                    currentFrame += currentFrameDirection;
                                }
                                else
                                    currentFrame = (short)anim.IndexFrom;
                            }
                        }
                    }
                }
                else
                {
                    ushort indexShift;
                    byte indexCount;
                    // The bound data limits stepping to the sub-range from IndexFrom + indexShift
                    // with indexCount frames, and also sets BindAngle.
                    anim.Bind.GetDataBySidesCount(
                        BindSidesCount,
                        BindSides,
                        out indexShift,
                        out indexCount,
                        out BindAngle);
                    if (indexCount > 1 && anim.Duration != 0)
                    {
                        fromLastFrameSwitchDuration += time;
                        if (fromLastFrameSwitchDuration > RelativeDuration(anim.Duration) / (indexCount))
                        {
                            fromLastFrameSwitchDuration = 0;
                            currentFrame += currentFrameDirection;
                            if (currentFrame >= anim.IndexFrom + indexShift + indexCount || currentFrame < anim.IndexFrom + indexShift)
                            {
                                loopFinish = true;
                                if (anim.Reverse)
                                {
                                    if (currentFrameDirection > 0)
                                        loopFinish = false; //Если первый проход не заканчиваем    
                                    currentFrameDirection *= -1;
                                    currentFrame += currentFrameDirection;
                                }
                                else
                                    currentFrame = (short)(anim.IndexFrom + indexShift);
                            }
                        }
                    }
                    else
                    {
                        // A bound set with one frame or no duration holds its first frame.
                        currentFrame = (short)(anim.IndexFrom +indexShift);
                    }

                    
                }

                TextureRect = Graphics.Texture.GetRectByIndex((ushort)(currentFrame + RandomIndexPlus), 0);
            }

            //Rotation
            if (AnimParam(anim.Rotation, time, ref currentRotation, ref currentRotationDirrection, ref loopFinish))
            {
                Angle = MathHelper.ToRadians((anim.Rotation.To - anim.Rotation.From) *
                    EasingFunction(currentRotation, anim.Rotation.Ease) + anim.Rotation.From) + RandomAngle;
            }
            else
                Angle = anim.Angle + BindAngle + RandomAngle;

            //Scaling
            if (AnimParam(anim.Scaling, time, ref currentScale, ref currentScaleDirrection, ref loopFinish))
            {
                Scale = ((anim.Scaling.To - anim.Scaling.From) *
                    EasingFunction(currentScale, anim.Scaling.Ease) + anim.Scaling.From) * Graphics.Texture.ScaleForTextureToCellSize;
            }
            else
                Scale = anim.Scale * Graphics.Texture.ScaleForTextureToCellSize;


            Origin = anim.Origin;

            Effect = anim.Effect;

            animationStarted = false;
            // A loop end from frames or from any tween raises the event; unless a handler started
            // an animation, InAction moves to AfterAction and InActionReverse to None.
            if (loopFinish)
            {
                if (AnimationFinished != null)
                    AnimationFinished.Invoke(anim, EventArgs.Empty);

                if (!animationStarted)
                {
                    if (Action == ActionState.InAction || Action == ActionState.InActionReverse)
                    {
                        Action = Action == ActionState.InAction ? ActionState.AfterAction : ActionState.None;
                        StartAnimation(DefaultAnimation);

                        return;
                    }
                }
            }        
        }

        /// <summary>
        /// Returns false when there is no tween or its duration is 0, so the caller uses the static
        /// value; otherwise it advances the fraction and reports a loop end.
        /// </summary>
        bool AnimParam(AnimationData data, float time, ref float currentValue, ref short currentDirection, ref bool animFinish)
        {
            if (data == null || data.Duration == 0)
                return false;

            // A reversing tween folds back at the edges: rising to 1.2 turns the direction to -1
            // and the value to 1 - 0.2 = 0.8; a plain one wraps 1.2 to 0.2.
            currentValue += currentDirection * time / RelativeDuration(data.Duration);
            if (currentValue > 1 || currentValue < 0)
            {
                animFinish = true;
                if (data.Reverse)
                {
                    currentDirection *= -1;
                    currentValue = Math.Abs(currentValue % 1);
                    if (currentDirection == -1)
                        currentValue = 1 - currentValue;
                }
                else
                    currentValue = currentValue % 1;
            }
            return true;
        }

        /// <summary>
        /// With easing, the magnitude goes through SmoothStep and the sign is kept: 0.25 becomes
        /// 0.0625 × 2.5 = 0.15625.
        /// </summary>
        public static float EasingFunction(float value, bool ease)
        {
            if (!ease)
                return value;

            float v = MathHelper.SmoothStep(0.0f, 1.0f, Math.Abs(value));
            return Math.Sign(value) * v;
        }

        /// <summary>
        /// A negative duration counts cell-move times: -2 with SpeedSecondsPerCell 0.25 gives 0.5
        /// seconds.
        /// </summary>
        float RelativeDuration(float duration)
        {
            if (duration >= 0)
                return duration;
            return (-gameData.SpeedSecondsPerCell) * duration;
        }

        /// <summary>
        /// Random values are written only if the graphic defines them, slide fields only for
        /// slides, and animation progress only while moving or in an action; LoadState checks the
        /// same conditions, so the same graphic must be present when loading.
        /// </summary>
        public void SaveState(StreamWriter stream)
        {
            stream.WriteLine(Action.ToString());

            if (Graphics.Randoms != null)
            {
                if (Graphics.Randoms.RandomAngle)
                    stream.WriteLine(RandomAngle);
                if (Graphics.Randoms.RandomIndexPlus > 0)
                    stream.WriteLine((int)RandomIndexPlus);
            }

            stream.WriteLine(Move);
            if (Move)
            {
                stream.WriteLine(MoveType.ToString());
                stream.WriteLine(Direction.ToString());
                stream.WriteLine(MoveDistance);
                if (MoveType == MoveType.Slide)
                {
                    stream.WriteLine(Clockwise);
                    stream.WriteLine(SlideMiddlePos.ToString());
                    stream.WriteLine(SlideStartAngle);
                }
            }
            if(Move || Action != ActionState.None)
            {
                stream.WriteLine(Graphics.TextureAnimationIndex(currentAnimation));
                stream.WriteLine((int)currentFrame);
                stream.WriteLine((int)currentFrameDirection);
                stream.WriteLine(currentRotation);
                stream.WriteLine((int)currentRotationDirrection);
                stream.WriteLine(currentScale);
                stream.WriteLine((int)currentScaleDirrection);
                stream.WriteLine(animationStarted);
            }
        }

        /// <summary>
        /// Mirrors SaveState line by line; when neither moving nor in an action, currentAnimation
        /// is left as it is.
        /// </summary>
        public void LoadState(StreamReader stream)
        {
            Action = (ActionState)Enum.Parse(typeof(ActionState), stream.ReadLine(), true);

            if (Graphics.Randoms != null)
            {
                if (Graphics.Randoms.RandomAngle)
                    RandomAngle = (float)Convert.ToDouble(stream.ReadLine());
                if (Graphics.Randoms.RandomIndexPlus > 0)
                    RandomIndexPlus = Convert.ToInt16(stream.ReadLine());
            }

            Move = Convert.ToBoolean(stream.ReadLine());
            if (Move)
            {
                MoveType = (MoveType)Enum.Parse(typeof(MoveType), stream.ReadLine(), true);
                Direction = Position.FromString(stream.ReadLine());
                MoveDistance = (float)Convert.ToDouble(stream.ReadLine());
                if (MoveType == MoveType.Slide)
                {
                    Clockwise = Convert.ToBoolean(stream.ReadLine());
                    SlideMiddlePos = Position.FromString(stream.ReadLine());
                    SlideStartAngle = (float)Convert.ToDouble(stream.ReadLine());
                }
            }
            if (Move || Action != ActionState.None)
            {
                currentAnimation = Graphics.AnimationFormIndex(stream.ReadLine());
                currentFrame = Convert.ToInt16(stream.ReadLine());
                currentFrameDirection = Convert.ToInt16(stream.ReadLine());
                currentRotation = (float)Convert.ToDouble(stream.ReadLine());
                currentRotationDirrection = Convert.ToInt16(stream.ReadLine());
                currentScale = (float)Convert.ToDouble(stream.ReadLine());
                currentScaleDirrection = Convert.ToInt16(stream.ReadLine());
                animationStarted = Convert.ToBoolean(stream.ReadLine());
            }
        }
    }
}
