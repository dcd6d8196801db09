// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices.AvatarDescription (the console's avatar service, not available here).
// The 1021 bytes are opaque but for two: a description of all zeros is a gamer with no avatar (IsValid false),
// and byte HeightByte gives Height in metres, from MinHeight (value 0) to MaxHeight (value 255).
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class AvatarDescription
    {
        internal const int Size = 1021;
        internal const int HeightByte = 1;
        internal const float MinHeight = 1.4f;
        internal const float MaxHeight = 1.9f;

        static readonly Random random = new Random();

        readonly byte[] description;

        public AvatarDescription(byte[] data)
        {
            description = (byte[])data.Clone();
        }

        public byte[] Description
        {
            get { return description; }
        }

        public bool IsValid
        {
            get { return description.Length == Size && Array.Exists(description, b => b != 0); }
        }

        /// <summary>
        /// In metres.
        /// </summary>
        public float Height
        {
            get { return MathHelper.Lerp(MinHeight, MaxHeight, description[HeightByte] / 255f); }
        }

        public static AvatarDescription CreateRandom()
        {
            byte[] data = new byte[Size];
            lock (random)
                random.NextBytes(data);
            data[0] = 1;
            return new AvatarDescription(data);
        }

        /// <summary>
        /// Completes at once: the callback runs before this returns, and EndGetFromGamer gives the gamer's own description.
        /// </summary>
        public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state)
        {
            IAsyncResult result = new ServiceAsyncResult(state, gamer.Avatar);
            if (callback != null)
                callback(result);
            return result;
        }

        public static AvatarDescription EndGetFromGamer(IAsyncResult result)
        {
            return (AvatarDescription)((ServiceAsyncResult)result).Value;
        }
    }
}
