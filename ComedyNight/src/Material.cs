using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Comedy_Night
{
    /// <summary>
    /// Base material with no parameters; subclasses override SetEffectParameters to push their
    /// values onto an effect.
    /// </summary>
    public class Material
    {
		/// <summary>
		/// Applies the material's properties to the given effect.
		/// </summary>
		/// <param name="effect">The effect to apply the properties to</param>
            public virtual void SetEffectParameters(Effect effect)
            {
            }
    }
}
