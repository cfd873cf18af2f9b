/*
 * Plain settings for a texture animation: a starting frame index and frame count, duration, tint,
 * sprite effect, angle and origin, plus optional nested float animations and a bind.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionLib
{
    public class TextureAnimationData
    {
        public ushort IndexFrom;
        public float Duration;
        /// <summary>
        /// Defaults to one frame, and a byte caps it at 255.
        /// </summary>
        public byte Count = 1;
        public float Scale = 1f;
        public bool Reverse;
        public Color Color = Color.White;
        public SpriteEffects Effect;
        public float Angle;
        public Vector2 Origin;
        /// <summary>
        /// Reference fields like this stay null unless assigned.
        /// </summary>
        public AnimationData Rotation;
        public AnimationData Scaling;
        public AnimationData Croping;
        public BindData Bind;
    }
}
