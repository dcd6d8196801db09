#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Comedy_Night
{
    /// <summary>
    /// This custom effect allows you to overlay a light map texture on a model,
    /// as is commonly used for static scenes to simulate shadows.
    /// 
    /// The model must have UV (texture) coordinates
    /// for both effect (where the light should fall) and for texture mapping the
    /// model itself.
    /// </summary>
    public class DualTextureMaterial : Material
    {
        #region Properties

        /// <summary>
        /// Gets or sets the texture to placed over the entire model (e.g. a shadow mask).
        /// </summary>
        public Texture2D LightMapTexture { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor takes the light map texture.
        /// You should still set the DiffuseTexture to the model texture as is normally done.
        /// </summary>
        /// <param name="lightMapTexture">Similar to a shadow map, this is overlaid on the
        /// model where the light should fall.</param>
        public DualTextureMaterial(Texture2D lightMapTexture)
        {
            LightMapTexture = lightMapTexture;
        }

        /// <summary>
        /// Called when XNA 3D compatible model drawing code sets effect parameters.  This overridden
        /// method handles any parameters unique to the derived class.
        /// </summary>
        /// <param name="effect">Effect with which to associate properties.</param>
        public override void SetEffectParameters(Effect effect)
        {
            // Each parameter is looked up by name and skipped if the effect lacks it, so this
            // material works with effects that have only one of them or neither.
            if (effect.Parameters["LightMap"] != null)
                effect.Parameters["LightMap"].SetValue(LightMapTexture);

            // Fixed direction, not unit length: sqrt(0.8² + 0.4²) ≈ 0.894.
            if (effect.Parameters["LightDirection"] != null)
                effect.Parameters["LightDirection"].SetValue(new Vector3(0.0f, 0.8f, 0.4f));
        }

        #endregion
    }
}
