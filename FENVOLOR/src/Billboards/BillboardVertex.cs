/*
 * Describes one billboard corner for the GPU: the struct's fields and the static VertexDeclaration
 * list the same five values in the same order, so vertex data built from it matches the layout the
 * declaration reports. Offset and Scale have no dedicated usage, so they travel as extra
 * texture-coordinate channels 1 and 2 beside the UV in channel 0.
 */
#region Using Statements


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace FENVOLOR.Billboards
{
    /// <summary>
    /// Struct to hold our vertex data for 3D Billboards.
    /// </summary>
    public struct BillboardVertex : IVertexType
    {
        // Members
        public Vector3 Position;
        public Vector2 TextureCoordinate;
        public Color Color;
        /// <summary>
        /// Color packs into four bytes, the size of one float, so the declaration counts it as one
        /// float: Offset starts at byte 24 and Scale at byte 32, for a 40-byte vertex. Reordering
        /// these fields means changing those offsets too.
        /// </summary>
        public Vector2 Offset;
        public Vector2 Scale;

        // Properties
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
            (
               new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
               new VertexElement(sizeof(float) * 3, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
               new VertexElement(sizeof(float) * 5, VertexElementFormat.Color, VertexElementUsage.Color, 0),
               new VertexElement(sizeof(float) * 6, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 1),
               new VertexElement(sizeof(float) * 8, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 2)
            );

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }

        public BillboardVertex
        (
          Vector3 pos, Color color,
          Vector2 textureCoordinate,
          Vector2 offset,
          Vector2 scale
        )
        {
            Position = pos;
            TextureCoordinate = textureCoordinate;
            Color = color;
            Offset = offset;
            Scale = scale;
        }
    }
}
