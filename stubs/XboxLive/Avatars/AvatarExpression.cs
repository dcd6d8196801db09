// Stand-in for XNA's avatar expression types AvatarExpression, AvatarEye, AvatarEyebrow, AvatarMouth (the console's avatar renderer, not available here).
// Only the members the game uses; the order is the stand-in's own.

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarEye
    {
        Neutral = 0,
        Happy,
        Blink,
        LookLeft,
        LookRight,
        LookUp,
        LookDown,
    }

    public enum AvatarEyebrow
    {
        Neutral = 0,
        Raised,
        Sorry,
        Angry,
    }

    public enum AvatarMouth
    {
        Neutral = 0,
        Happy,
        Sad,
        Angry,
        PhoneticAi,
        PhoneticDth,
        PhoneticEe,
        PhoneticFv,
        PhoneticL,
        PhoneticO,
        PhoneticW,
    }

    public struct AvatarExpression
    {
        public AvatarEye LeftEye { get; set; }

        public AvatarEye RightEye { get; set; }

        public AvatarEyebrow LeftEyebrow { get; set; }

        public AvatarEyebrow RightEyebrow { get; set; }

        public AvatarMouth Mouth { get; set; }
    }
}
