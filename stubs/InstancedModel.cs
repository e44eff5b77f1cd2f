// Stand-in for InstancedModelSample.InstancedModel, the hardware-instanced model and its content
// reader: no custom shader can be built here, so each instance is drawn in turn with BasicEffect.
// Its .xnb holds a standard Model, read by MonoGame's ModelReader.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace InstancedModelSample
{
    public class InstancedModel
    {
        readonly Model model;
        BasicEffect effect;

        public bool FogEnabled { get; set; }
        public float FogNear { get; set; }
        public float FogFar { get; set; }
        public Vector4 FogColor { get; set; }
        public Vector3 AmbientLight { get; set; }
        public Vector3 LightDirection { get; set; }

        internal InstancedModel(Model model)
        {
            this.model = model;
        }

        /// <summary>Creates the effect on the device and sets it on every mesh part.</summary>
        public void Initialize(GraphicsDevice device)
        {
            effect = new BasicEffect(device);
            foreach (ModelMesh mesh in model.Meshes)
                foreach (ModelMeshPart part in mesh.MeshParts)
                    part.Effect = effect;
        }

        /// <summary>Draws the model once per instance matrix, lit and fogged, in the given colour.</summary>
        public void DrawInstances(Matrix[] instanceTransforms, Matrix view, Matrix projection, Vector3 color, Texture2D texture)
        {
            effect.View = view;
            effect.Projection = projection;
            effect.DiffuseColor = color;
            effect.AmbientLightColor = AmbientLight;
            effect.LightingEnabled = true;
            effect.DirectionalLight0.Enabled = true;
            effect.DirectionalLight0.Direction = LightDirection;
            effect.DirectionalLight0.DiffuseColor = Vector3.One;
            effect.DirectionalLight0.SpecularColor = Vector3.Zero;
            effect.FogEnabled = FogEnabled;
            effect.FogStart = FogNear;
            effect.FogEnd = FogFar;
            effect.FogColor = new Vector3(FogColor.X, FogColor.Y, FogColor.Z);
            effect.TextureEnabled = texture != null;
            effect.Texture = texture;

            Matrix[] bones = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(bones);
            foreach (Matrix instance in instanceTransforms)
                foreach (ModelMesh mesh in model.Meshes)
                {
                    effect.World = bones[mesh.ParentBone.Index] * instance;
                    mesh.Draw();
                }
        }
    }

    /// <summary>
    /// Reads an InstancedModel from an .xnb whose reader list names
    /// "InstancedModelSample.InstancedModelReader, Stubs": the object is a nested Model.
    /// </summary>
    public class InstancedModelReader : ContentTypeReader<InstancedModel>
    {
        protected override InstancedModel Read(ContentReader input, InstancedModel existingInstance)
        {
            return new InstancedModel(input.ReadObject<Model>());
        }
    }
}
