// Stand-in for SynapseGaming.LightingSystem.Core, the core of a scene and rendering engine:
// the scene interface and its managers, content, preferences and the console. Only the members
// the project calls; nothing is drawn.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Editor;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Rendering.Deferred;

namespace SynapseGaming.LightingSystem.Core
{
    public class SunBurnCoreSystem
    {
        private readonly IServiceProvider services;

        public SunBurnCoreSystem(IServiceProvider services, ContentManager content)
        {
            this.services = services;
            Instance = this;
        }

        public static SunBurnCoreSystem Instance { get; private set; }

        public IGraphicsDeviceService GraphicsDeviceManager
        {
            get { return (IGraphicsDeviceService)services.GetService(typeof(IGraphicsDeviceService)); }
        }
    }

    /// <summary>
    /// Loaded as an asset; it then loads the other assets through the content manager that
    /// loaded it.
    /// </summary>
    public class ContentRepository
    {
        private readonly ContentManager content;

        internal ContentRepository(ContentManager content, IList<KeyValuePair<string, string>> entries)
        {
            this.content = content;
            DefaultContentRepository = this;
        }

        public static ContentRepository DefaultContentRepository { get; private set; }

        public T Load<T>(string assetName) { return content.Load<T>(assetName); }
    }

    public static class SystemConsole
    {
        /// <summary>
        /// Prints the message on standard output.
        /// </summary>
        public static void AddMessage(string message, int displayseconds)
        {
            // The display time is ignored and the text goes to standard output, whereas the engine
            // shows the message on its in-game console.
            Console.WriteLine(message);
        }
    }

    public class SplashScreenGameComponent : GameComponent
    {
        public SplashScreenGameComponent(Game game) : base(game) { }

        /// <summary>
        /// True once the splash screen has been drawn.
        /// </summary>
        public static bool DisplayComplete { get; private set; }

        public override void Draw(GameTime gameTime)
        {
            DisplayComplete = true;
        }
    }

    public class SystemPreferences
    {
        public DetailPreference EffectDetail { get; set; }
        public DetailPreference LightingDetail { get; set; }
        public int MaxAnisotropy { get; set; }
        public DetailPreference PostProcessingDetail { get; set; }
        public DetailPreference ShadowDetail { get; set; }
        public float ShadowQuality { get; set; }
        public SamplingPreference TextureSampling { get; set; }
    }

    public enum DetailPreference
    {
        High,
        Medium,
        Low
    }

    public enum SamplingPreference
    {
        Anisotropic
    }

    public enum RenderingSystemType
    {
        Deferred
    }

    public enum UpdateType
    {
        None,
        Dynamic
    }

    public enum ObjectVisibility
    {
        Visible,
        Rendered
    }

    public interface IManagerServiceProvider
    {
    }

    public interface IObjectManager
    {
        void Submit(SceneEntity obj);
        void Update(GameTime gametime);
    }

    public interface ISceneEnvironment
    {
        float VisibleDistance { get; }
        Vector3 FogColor { get; }
    }

    public interface ISceneState
    {
        Matrix View { get; }
        Matrix Projection { get; }
        FrameBuffers FrameBuffers { get; }
    }

    public class SceneInterface : IManagerServiceProvider
    {
        public SceneInterface()
        {
            ActiveSceneInterface = this;
            ResourceManager = new ResourceManager();
            Editor = new SceneEditor();
        }

        /// <summary>
        /// The scene interface made last.
        /// </summary>
        public static SceneInterface ActiveSceneInterface { get; private set; }

        public IObjectManager ObjectManager { get; private set; }
        public BaseRenderManager RenderManager { get; private set; }
        public ResourceManager ResourceManager { get; private set; }
        public SceneEditor Editor { get; private set; }
        public bool ShowConsole { get; set; }
        internal SystemPreferences Preferences { get; private set; }

        /// <summary>
        /// The scene state between BeginFrameRendering and EndFrameRendering.
        /// </summary>
        internal ISceneState SceneState { get; private set; }

        public void CreateDefaultManagers(RenderingSystemType renderingsystemtype, bool usedefaultmanagers)
        {
            // Both arguments are ignored, so only an object manager and a deferred render manager
            // are made; the engine picks the render manager by the system type and also creates
            // its other default managers.
            ObjectManager = new ObjectManager(this);
            RenderManager = new DeferredRenderManager(this);
        }

        /// <summary>
        /// Puts the object manager in place of the default one.
        /// </summary>
        public void AddManager(IObjectManager manager)
        {
            ObjectManager = manager;
        }

        public void Submit(Scene scene)
        {
            foreach (SceneObject sceneObject in scene.Objects)
                ObjectManager.Submit(sceneObject);
        }

        public void Update(GameTime gametime)
        {
            ObjectManager.Update(gametime);
        }

        public void ApplyPreferences(SystemPreferences preferences)
        {
            Preferences = preferences;
        }

        public void BeginFrameRendering(ISceneState scenestate)
        {
            SceneState = scenestate;
        }

        public void EndFrameRendering()
        {
            SceneState = null;
        }

        /// <summary>
        /// Disposes what the resource manager owns.
        /// </summary>
        public void Unload()
        {
            ResourceManager.Unload();
        }
    }

    public class ResourceManager
    {
        private readonly List<IDisposable> owned = new List<IDisposable>();

        public void AssignOwnership(IDisposable resource)
        {
            owned.Add(resource);
        }

        internal void Unload()
        {
            foreach (IDisposable resource in owned)
                resource.Dispose();
            owned.Clear();
        }
    }

    public abstract class SceneEntity
    {
        public string Name { get; set; }
        public Matrix World { get; set; } = Matrix.Identity;
        public UpdateType UpdateType { get; set; }
        public bool AffectedByGravity { get; set; }

        public virtual void Update(GameTime gametime) { }
        public virtual void RenderCustomPass(ISceneState scenestate) { }
    }

    /// <summary>
    /// Keeps the submitted triangles until Clear; rendering draws nothing.
    /// </summary>
    public class TriangleRenderHelper
    {
        internal readonly List<Vector3[]> Triangles = new List<Vector3[]>();

        public void Submit(Vector3 a, Vector3 b, Vector3 c, Color color)
        {
            Triangles.Add(new[] { a, b, c });
        }

        public void Clear()
        {
            Triangles.Clear();
        }

        public void Render(Effects.SunBurnBasicEffect effect) { }
    }

    public class BoundingBoxRenderHelper
    {
    }
}
