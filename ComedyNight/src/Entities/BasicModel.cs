using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Comedy_Night.Entities
{
    /// <summary>
    /// A static model placed by Position, Rotation and Scale. It draws whether or not isVisible is
    /// set; callers decide when to call Draw.
    /// </summary>
    public class BasicModel : Entity
    {
        string asset;
        Model model;
        Matrix[] boneTransforms;

        /// <summary>
        /// Its SetEffectParameters runs on every effect just before the model is drawn.
        /// </summary>
        public Material Material = new Material();

        public BasicModel(string asset)
        {
            this.asset = asset;
        }

        public void LoadContent(ContentManager content)
        {
            model = content.Load<Model>(asset);

            // The model's bones do not move, so their absolute transforms are read once.
            boneTransforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(boneTransforms);
        }

        /// <summary>
        /// Puts the effect, or a clone of it for each part when copy is set, on every mesh part.
        /// The texture of the part's own BasicEffect moves to the new effect's "Texture", so with
        /// copy off all parts end up sharing the last part's texture.
        /// </summary>
        public void SetModelEffect(Effect effect, bool copy)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    Effect newEffect = copy ? effect.Clone() : effect;

                    BasicEffect oldEffect = part.Effect as BasicEffect;
                    if (oldEffect != null && newEffect.Parameters["Texture"] != null)
                        newEffect.Parameters["Texture"].SetValue(oldEffect.Texture);

                    part.Effect = newEffect;
                }
            }
        }

        /// <summary>
        /// Nothing on the model moves by itself.
        /// </summary>
        public void Update(GameTime gameTime)
        {
        }

        public void Draw(Camera camera)
        {
            Matrix world = Matrix.CreateScale(Scale)
                * Matrix.CreateFromYawPitchRoll(Rotation.Y, Rotation.X, Rotation.Z)
                * Matrix.CreateTranslation(Position);

            foreach (ModelMesh mesh in model.Meshes)
            {
                Matrix meshWorld = boneTransforms[mesh.ParentBone.Index] * world;

                foreach (Effect effect in mesh.Effects)
                {
                    Material.SetEffectParameters(effect);

                    // BasicEffect (a model whose effect was never replaced) builds its matrices
                    // from its own properties; other effects take them as parameters.
                    IEffectMatrices matrices = effect as IEffectMatrices;
                    if (matrices != null)
                    {
                        matrices.World = meshWorld;
                        matrices.View = camera.ViewMatrix;
                        matrices.Projection = camera.ProjectionMatrix;
                    }
                    else
                    {
                        effect.Parameters["World"].SetValue(meshWorld);
                        effect.Parameters["View"].SetValue(camera.ViewMatrix);
                        effect.Parameters["Projection"].SetValue(camera.ProjectionMatrix);
                    }
                }
                mesh.Draw();
            }
        }
    }
}
