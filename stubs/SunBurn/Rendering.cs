// Stand-in for SynapseGaming.LightingSystem.Rendering, the rendering side of a scene engine:
// scene objects and their manager, scene data, scene states, frame buffers and render targets.
// The render managers draw nothing; they give each object its custom pass. Only the members
// the project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Serialization;
using N = System.Numerics;

namespace SynapseGaming.LightingSystem.Rendering
{
    public class ObjectManager : IObjectManager
    {
        internal readonly List<SceneEntity> Objects = new List<SceneEntity>();

        public ObjectManager(IManagerServiceProvider provider) { }
        public ObjectManager(IManagerServiceProvider provider, BoundingBox worldboundingbox, int worldtreemaxdepth) { }

        public virtual void Submit(SceneEntity obj) { Objects.Add(obj); }
        public virtual void Remove(SceneEntity obj) { Objects.Remove(obj); }
        public virtual void Move(SceneEntity obj) { }
        public virtual void Clear() { Objects.Clear(); }

        /// <summary>
        /// Updates each object whose UpdateType is Dynamic.
        /// </summary>
        public void Update(GameTime gametime)
        {
            foreach (SceneEntity obj in Objects)
                if (obj.UpdateType == UpdateType.Dynamic)
                    obj.Update(gametime);
        }
    }

    public abstract class BaseRenderManager
    {
        private readonly SceneInterface sceneInterface;

        protected BaseRenderManager(SceneInterface sceneinterface) { sceneInterface = sceneinterface; }

        public bool ClearBackBufferEnabled { get; set; }

        /// <summary>
        /// Draws nothing: gives each object in the object manager its custom pass with the scene
        /// state begun on the scene interface.
        /// </summary>
        public void Render()
        {
            foreach (SceneEntity obj in ((ObjectManager)sceneInterface.ObjectManager).Objects)
                obj.RenderCustomPass(sceneInterface.SceneState);
        }
    }

    public class SceneObject : SceneEntity
    {
        private bool initialized;
        private Model builtModel;

        public ModelAsset ModelAsset { get; set; }
        public List<RenderableMesh> RenderableMeshes { get; } = new List<RenderableMesh>();
        public BoundingBox ObjectBoundingBox { get; private set; }
        public ObjectVisibility Visibility { get; set; }

        /// <summary>
        /// The sphere around the object's bounding box, placed and scaled by World.
        /// </summary>
        public BoundingSphere WorldBoundingSphere
        {
            get
            {
                Vector3 center = Vector3.Transform((ObjectBoundingBox.Min + ObjectBoundingBox.Max) * 0.5f, World);
                float scale = Math.Max(World.Right.Length(), Math.Max(World.Up.Length(), World.Backward.Length()));
                return new BoundingSphere(center, (ObjectBoundingBox.Max - ObjectBoundingBox.Min).Length() * 0.5f * scale);
            }
        }

        protected virtual void Init(string name, bool infinitebounds)
        {
            Name = name;
        }

        /// <summary>
        /// One renderable mesh a model mesh part, and the bounding box of the model.
        /// </summary>
        protected virtual void RebuildMeshInfo()
        {
            List<ModelMesh> meshes = ModelAsset.Asset.Meshes;
            RenderableMeshes.Clear();
            RenderableMeshes.AddRange(meshes.SelectMany(mesh => mesh.MeshParts).Select(part => new RenderableMesh()));
            ObjectBoundingBox = new BoundingBox(
                new Vector3(meshes.Select(mesh => mesh.BoundingBox.Min.Numerics).Aggregate(N.Vector3.Min)),
                new Vector3(meshes.Select(mesh => mesh.BoundingBox.Max.Numerics).Aggregate(N.Vector3.Max)));
        }

        public virtual void RenderEditorIcon(ISceneState scenestate, BoundingBoxRenderHelper renderhelper, bool highlighted, bool selected, bool sceneoccludedpass) { }

        /// <summary>
        /// Rebuilds the mesh info when the model asset changed since the last build.
        /// </summary>
        public override void Update(GameTime gametime)
        {
            if (ModelAsset != null && ModelAsset.Asset != builtModel)
            {
                builtModel = ModelAsset.Asset;
                RebuildMeshInfo();
            }
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Name", Name);
            info.AddValue("World", World);
            info.AddValue("Model", ModelAsset == null ? null : ModelAsset.Name);
        }

        /// <summary>
        /// Reads the name, the world matrix and the model; the first data an object gets
        /// initializes it.
        /// </summary>
        public virtual void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            string name = Name, model = null;
            Matrix world = World;
            SerializationHelper.DeserializeField(ref name, info, "Name", false);
            SerializationHelper.DeserializeField(ref world, info, "World", false);
            SerializationHelper.DeserializeField(ref model, info, "Model", false);
            Name = name;
            World = world;
            if (model != null)
                ModelAsset = new ModelAsset(model, ContentRepository.DefaultContentRepository.Load<Model>(model));
            if (!initialized)
            {
                initialized = true;
                Init(Name, false);
            }
        }
    }

    public class ModelAsset
    {
        internal ModelAsset(string name, Model asset)
        {
            Name = name;
            Asset = asset;
        }

        internal string Name { get; private set; }
        public Model Asset { get; private set; }
    }

    public class RenderableMesh
    {
        public Effect Effect { get; set; }
    }

    /// <summary>
    /// Loaded from a content file that lists objects: a line "Type = type name, assembly" starts
    /// each, and the lines after it are the values its SetObjectData reads.
    /// </summary>
    public class Scene
    {
        internal readonly List<SceneObject> Objects = new List<SceneObject>();

        internal Scene(ContentManager content, IList<KeyValuePair<string, string>> entries)
        {
            for (int i = 0; i < entries.Count; i++)
            {
                if (entries[i].Key != "Type")
                    continue;
                SceneObject sceneObject = (SceneObject)Activator.CreateInstance(Type.GetType(entries[i].Value, true));
                SerializationInfo info = new SerializationInfo(sceneObject.GetType(), new FormatterConverter());
                for (int j = i + 1; j < entries.Count && entries[j].Key != "Type"; j++)
                    info.AddValue(entries[j].Key, entries[j].Value);
                sceneObject.SetObjectData(info, new StreamingContext(StreamingContextStates.File));
                Objects.Add(sceneObject);
            }
        }
    }

    /// <summary>
    /// Loaded from a content file with "VisibleDistance = d" and "FogColor = r g b".
    /// </summary>
    public class SceneEnvironment : ISceneEnvironment
    {
        internal SceneEnvironment(ContentManager content, IList<KeyValuePair<string, string>> entries)
        {
            float[] fogColor = ContentManager.ParseFloats(entries.First(entry => entry.Key == "FogColor").Value);
            VisibleDistance = ContentManager.ParseFloats(entries.First(entry => entry.Key == "VisibleDistance").Value)[0];
            FogColor = new Vector3(fogColor[0], fogColor[1], fogColor[2]);
        }

        public float VisibleDistance { get; private set; }
        public Vector3 FogColor { get; private set; }
    }

    public class SceneState : ISceneState
    {
        public Matrix View { get; private set; }
        public Matrix Projection { get; private set; }
        public FrameBuffers FrameBuffers { get; private set; }
        internal GameTime GameTime { get; private set; }
        internal ISceneEnvironment Environment { get; private set; }

        public void BeginFrameRendering(Matrix view, Matrix projection, GameTime gametime, ISceneEnvironment environment, FrameBuffers framebuffers, bool rendertoscreen)
        {
            View = view;
            Projection = projection;
            GameTime = gametime;
            Environment = environment;
            FrameBuffers = framebuffers;
        }

        public void EndFrameRendering() { }
    }

    public enum FrameBufferType
    {
        DepthAndSpecularPower,
        Lighting,
        LightingSpecular
    }

    /// <summary>
    /// One render target a frame buffer type.
    /// </summary>
    public class FrameBuffers : IDisposable
    {
        private readonly Dictionary<FrameBufferType, RenderTarget2D> buffers = new Dictionary<FrameBufferType, RenderTarget2D>();

        public FrameBuffers(DetailPreference precisionmode, DetailPreference lightingrange) { }
        public FrameBuffers(int width, int height, DetailPreference precisionmode, DetailPreference lightingrange) { }

        /// <summary>
        /// The second argument is not used by this stand-in.
        /// </summary>
        public RenderTarget2D GetBuffer(FrameBufferType type, bool alternate)
        {
            RenderTarget2D buffer;
            if (!buffers.TryGetValue(type, out buffer))
                buffers[type] = buffer = new RenderTarget2D();
            return buffer;
        }

        public void Dispose() { }
    }

    /// <summary>
    /// Renders a scene into its own texture, from a copy of the scene state it is begun with.
    /// </summary>
    public class RenderTargetHelper : IDisposable
    {
        public enum TargetType
        {
            SingleBuffer,
            DoubleBufferFlip,
            SceneStateCopy
        }

        private readonly RenderTarget2D target = new RenderTarget2D();

        public RenderTargetHelper(TargetType type, int width, int height) { }

        public SystemPreferences Preferences { get; private set; }

        /// <summary>
        /// The copy of the scene state the target was begun with.
        /// </summary>
        public SceneState SceneState { get; private set; }

        public void ApplyPreferences(SystemPreferences preferences)
        {
            Preferences = preferences;
        }

        public void BeginFrameRendering(SceneState scenestate)
        {
            Begin(scenestate, scenestate.View);
        }

        /// <summary>
        /// Begins with the view mirrored in the plane.
        /// </summary>
        public void BeginFrameRendering(SceneState scenestate, Plane plane)
        {
            N.Matrix4x4 mirror = N.Matrix4x4.CreateReflection(new N.Plane(plane.Normal.Numerics, plane.D));
            Begin(scenestate, new Matrix(mirror) * scenestate.View);
        }

        private void Begin(SceneState scenestate, Matrix view)
        {
            SceneState = new SceneState();
            SceneState.BeginFrameRendering(view, scenestate.Projection, scenestate.GameTime, scenestate.Environment, scenestate.FrameBuffers, false);
        }

        public void EndFrameRendering() { }

        public Texture2D GetTexture() { return target; }

        public void Dispose() { }
    }
}
