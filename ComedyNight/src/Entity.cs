/*
 * Base for scene objects: position, rotation vector, scale 1 and a visibility flag, hidden until
 * set.
 */
using Microsoft.Xna.Framework;

namespace Comedy_Night
{
    public class Entity
    {
        public Vector3 Position;
        public Vector3 Rotation;
        public float Scale = 1;
        public bool isVisible = false;

        public Entity()
        {
        }
    }
}
