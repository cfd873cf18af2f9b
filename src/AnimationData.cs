/*
 * Plain data holding a float range from From to To, a duration, and reverse and ease flags; it has
 * no logic.
 */
namespace MissionLib
{
    public class AnimationData
    {
        public float From;
        public float To;
        public float Duration;
        public bool Reverse;
        public bool Ease;
    }
}
