// Stand-in for Microsoft.Xna.Framework.Graphics. There is no renderer here: clearing and drawing
// draw nothing. Effects keep their parameters' values, and textures, render targets and models
// are the objects the project hands around. Only the members the project calls.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;

namespace Microsoft.Xna.Framework.Graphics
{
    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }

    public class GraphicsDevice
    {
        private readonly Control window;

        internal GraphicsDevice(Control window) { this.window = window; }

        /// <summary>
        /// The window's client area.
        /// </summary>
        public Viewport Viewport
        {
            get { return new Viewport(window.ClientSize.Width, window.ClientSize.Height); }
        }

        public void Clear(ClearOptions options, Color color, float depth, int stencil) { }
    }

    public struct Viewport
    {
        internal Viewport(int width, int height) : this() { Width = width; Height = height; }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public float AspectRatio { get { return (float)Width / Height; } }
    }

    [System.Flags]
    public enum ClearOptions
    {
        Target = 1,
        DepthBuffer = 2
    }

    public enum DepthFormat
    {
        Depth24Stencil8
    }

    /// <summary>
    /// Loaded from a content file that declares one parameter a line: "Name = SEMANTIC", or
    /// "Name =" for a parameter without a semantic.
    /// </summary>
    public class Effect : System.IDisposable
    {
        internal Effect(ContentManager content, IList<KeyValuePair<string, string>> entries)
        {
            Parameters = new EffectParameterCollection(entries.Select(entry => new EffectParameter(entry.Key, entry.Value)));
        }

        protected Effect(Effect cloneSource)
        {
            Parameters = new EffectParameterCollection(cloneSource.Parameters.Items.Select(parameter => parameter.Copy()));
        }

        public EffectParameterCollection Parameters { get; private set; }

        /// <summary>
        /// A new effect with its own copy of the parameters.
        /// </summary>
        public virtual Effect Clone() { return new Effect(this); }

        public void Dispose() { }
    }

    public class EffectParameterCollection
    {
        internal readonly List<EffectParameter> Items;

        internal EffectParameterCollection(IEnumerable<EffectParameter> parameters) { Items = parameters.ToList(); }

        /// <summary>
        /// The parameter with this name, or null when the effect declares none.
        /// </summary>
        public EffectParameter this[string name]
        {
            get { return Items.Find(parameter => parameter.Name == name); }
        }

        /// <summary>
        /// The parameter with this semantic, or null when the effect declares none.
        /// </summary>
        public EffectParameter GetParameterBySemantic(string semantic)
        {
            return Items.Find(parameter => parameter.Semantic == semantic);
        }
    }

    public class EffectParameter
    {
        private object value;

        internal EffectParameter(string name, string semantic)
        {
            Name = name;
            Semantic = semantic;
        }

        internal string Name { get; private set; }
        internal string Semantic { get; private set; }

        internal EffectParameter Copy()
        {
            return new EffectParameter(Name, Semantic) { value = value };
        }

        public void SetValue(float value) { this.value = value; }
        public void SetValue(Vector3 value) { this.value = value; }
        public void SetValue(Vector4 value) { this.value = value; }
        public void SetValue(Texture value) { this.value = value; }

        public float GetValueSingle() { return (float)value; }
        public Vector3 GetValueVector3() { return (Vector3)value; }
        public Vector4 GetValueVector4() { return (Vector4)value; }
        public Texture2D GetValueTexture2D() { return (Texture2D)value; }
    }

    public class Texture
    {
    }

    /// <summary>
    /// A blank texture: the content file holds no pixels.
    /// </summary>
    public class Texture2D : Texture
    {
        internal Texture2D() { }
        internal Texture2D(ContentManager content, IList<KeyValuePair<string, string>> entries) { }
    }

    public class RenderTarget2D : Texture2D
    {
        internal RenderTarget2D() { }
    }

    /// <summary>
    /// Loaded from a content file with one line a mesh, "Mesh = minX minY minZ maxX maxY maxZ":
    /// the mesh's bounding box, with one mesh part.
    /// </summary>
    public class Model
    {
        internal Model(ContentManager content, IList<KeyValuePair<string, string>> entries)
        {
            Meshes = entries.Where(entry => entry.Key == "Mesh").Select(entry => new ModelMesh(ContentManager.ParseFloats(entry.Value))).ToList();
        }

        public List<ModelMesh> Meshes { get; private set; }

        public void Draw(Matrix world, Matrix view, Matrix projection) { }
    }

    public class ModelMesh
    {
        internal ModelMesh(float[] bounds)
        {
            BoundingBox = new BoundingBox(new Vector3(bounds[0], bounds[1], bounds[2]), new Vector3(bounds[3], bounds[4], bounds[5]));
            MeshParts = new List<ModelMeshPart> { new ModelMeshPart() };
        }

        internal BoundingBox BoundingBox { get; private set; }
        public List<ModelMeshPart> MeshParts { get; private set; }
    }

    public class ModelMeshPart
    {
        public Effect Effect { get; set; }
    }
}
