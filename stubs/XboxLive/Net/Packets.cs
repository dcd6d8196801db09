// Stand-in for Xbox LIVE networking: XNA's Microsoft.Xna.Framework.Net.PacketWriter and PacketReader.
using System.IO;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Net
{
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        public void Write(Vector2 value)
        {
            Write(value.X);
            Write(value.Y);
        }

        /// <summary>
        /// The bytes written so far; empties the writer (SendData).
        /// </summary>
        internal byte[] Take()
        {
            Flush();
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] bytes = stream.ToArray();
            stream.SetLength(0);
            return bytes;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        public Vector2 ReadVector2()
        {
            float x = ReadSingle();
            return new Vector2(x, ReadSingle());
        }

        /// <summary>
        /// Replaces the contents with a received packet (ReceiveData).
        /// </summary>
        internal void Load(byte[] bytes)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(bytes, 0, bytes.Length);
            stream.Position = 0;
        }
    }
}
