using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using SunBurnWaterEntitySample;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;
using WaterRenderHelperLib;
using Xunit;

// The games share static state (the active scene interface, the default content repository,
// the keyboard) and one window system, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The sample game, run in its window, that lets a test act before each frame's update and
    /// exits after a number of frames.
    /// </summary>
    class TestGame : WaterEntityGame
    {
        public int Frames;
        public int ExitAfter = 5;
        public Action<TestGame, GameTime> BeforeUpdate = delegate { };

        protected override void Update(GameTime gameTime)
        {
            BeforeUpdate(this, gameTime);
            base.Update(gameTime);
            if (++Frames == ExitAfter)
                Exit();
        }

        public static SceneInterface Scene { get { return SceneInterface.ActiveSceneInterface; } }

        /// <summary>
        /// Raises one of the game window's own input events, such as OnKeyDown.
        /// </summary>
        public static void Raise(string method, EventArgs e)
        {
            Form window = Application.OpenForms.Cast<Form>().Last();
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, new object[] { e });
        }
    }

    /// <summary>
    /// The sample game made but not run: the scene interface, custom object manager and content
    /// that its constructor sets up, with the content repository loaded.
    /// </summary>
    class Setup
    {
        public readonly WaterEntityGame Game = new WaterEntityGame();
        public readonly SceneInterface Scene = SceneInterface.ActiveSceneInterface;

        public Setup()
        {
            Game.Content.Load<ContentRepository>("Content");
        }

        public CustomObjectManager Manager { get { return (CustomObjectManager)Scene.ObjectManager; } }

        /// <summary>
        /// The water of Scene1, made and given its data as the scene brings it in.
        /// </summary>
        public ReflectRefractWater SceneWater()
        {
            return (ReflectRefractWater)new ContentManager(null) { RootDirectory = "Content" }.Load<Scene>("Scenes/Scene1").Objects[0];
        }

        public SceneEnvironment Environment()
        {
            return Game.Content.Load<SceneEnvironment>("Environment/Environment");
        }

        public static GameTime At(double seconds)
        {
            return new GameTime(TimeSpan.FromSeconds(seconds), TimeSpan.FromSeconds(1.0 / 60));
        }
    }

    /// <summary>
    /// A scene object that records each custom pass it is given: whether the water maps were
    /// being rendered, whether any water was in the object manager, and the scene state.
    /// </summary>
    class Probe : SceneObject
    {
        public readonly List<Tuple<bool, bool, ISceneState>> Passes = new List<Tuple<bool, bool, ISceneState>>();
        public Action DuringPass = delegate { };

        public override void RenderCustomPass(ISceneState scenestate)
        {
            bool waterInScene = ((ObjectManager)SceneInterface.ActiveSceneInterface.ObjectManager).Objects.OfType<BaseWater>().Any();
            Passes.Add(Tuple.Create(WaterRenderHelper.IsRendering, waterInScene, scenestate));
            DuringPass();
        }
    }
}
