#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
#endregion Using Statements

namespace FlightAdventure2
{
    // Struct describing the vertex format of a single particle, whose
    // shape is expanded into a screen-facing quad by the vertex shader.
    struct ParticleVertex
    {
        public const int SizeInBytes = 24;

        public Byte4 Corner;
        public Vector3 Position;
        public Byte4 ColorOffset;
        public Short2 Time;

        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Byte4, VertexElementUsage.Position, 0),
            new VertexElement(4, VertexElementFormat.Vector3, VertexElementUsage.Position, 1),
            new VertexElement(16, VertexElementFormat.Byte4, VertexElementUsage.Position, 2),
            new VertexElement(20, VertexElementFormat.Short2, VertexElementUsage.Position, 3)
        );
    }
}
