// Stand-in for the game loop of Microsoft.Xna.Framework: a real Windows Forms window, a
// GraphicsDevice on it, and Update/Draw every frame until Exit or the window closes.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace Microsoft.Xna.Framework
{
    public class Game : IDisposable
    {
        private Form window;
        private bool exiting;
        private bool mouseVisible = true;

        public Game()
        {
            Content = new ContentManager(Services);
        }

        public ServiceContainer Services { get; } = new ServiceContainer();
        public ContentManager Content { get; private set; }
        public List<GameComponent> Components { get; } = new List<GameComponent>();

        public GraphicsDevice GraphicsDevice
        {
            get { return ((IGraphicsDeviceService)Services.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice; }
        }

        /// <summary>
        /// True while the game window has the focus.
        /// </summary>
        public bool IsActive
        {
            get { return window != null && window.ContainsFocus; }
        }

        public bool IsMouseVisible
        {
            get { return mouseVisible; }
            set
            {
                if (value == mouseVisible)
                    return;
                mouseVisible = value;
                if (value)
                    Cursor.Show();
                else
                    Cursor.Hide();
            }
        }

        /// <summary>
        /// Opens the window at the preferred back buffer size, initializes the game, then runs
        /// Update and Draw until Exit is called or the window closes, and unloads the content.
        /// </summary>
        public void Run()
        {
            GraphicsDeviceManager graphics = (GraphicsDeviceManager)Services.GetService(typeof(IGraphicsDeviceService));
            window = new Form();
            window.ClientSize = new Size(graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
            window.KeyPreview = true;
            window.KeyDown += (sender, e) => Keyboard.KeysDown.Add((Keys)e.KeyCode);
            window.KeyUp += (sender, e) => Keyboard.KeysDown.Remove((Keys)e.KeyCode);
            window.MouseDown += (sender, e) => Mouse.Buttons |= e.Button;
            window.MouseUp += (sender, e) => Mouse.Buttons &= ~e.Button;
            window.FormClosed += (sender, e) => exiting = true;
            Mouse.Window = window;
            window.Show();
            window.Activate();
            graphics.GraphicsDevice = new GraphicsDevice(window);

            Initialize();
            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan last = TimeSpan.Zero;
            while (!exiting)
            {
                Application.DoEvents();
                TimeSpan now = clock.Elapsed;
                // Each pass runs one Update and one Draw with the measured time since the last
                // pass, whereas XNA by default uses a fixed step of 1/60 second and may run
                // several Updates for one Draw.
                GameTime gameTime = new GameTime(now, now - last);
                last = now;
                Update(gameTime);
                Draw(gameTime);
            }
            UnloadContent();
            window.Close();
        }

        public void Exit()
        {
            exiting = true;
        }

        /// <summary>
        /// Initializes the components, then loads the content.
        /// </summary>
        protected virtual void Initialize()
        {
            foreach (GameComponent component in Components)
                component.Initialize();
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        /// <summary>
        /// Unlike XNA, whose base Update updates the game's components, this does nothing, so no
        /// component is ever updated.
        /// </summary>
        protected virtual void Update(GameTime gameTime) { }

        protected virtual void Draw(GameTime gameTime)
        {
            // Calls Draw on every component, whereas XNA draws only visible
            // DrawableGameComponents, in their DrawOrder.
            foreach (GameComponent component in Components)
                component.Draw(gameTime);
        }

        public void Dispose()
        {
            if (window != null)
                window.Dispose();
        }
    }

    public class GameComponent
    {
        public GameComponent(Game game) { }

        public virtual void Initialize() { }
        public virtual void Draw(GameTime gameTime) { }
    }

    public class GameTime
    {
        public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalGameTime { get; private set; }
        public TimeSpan ElapsedGameTime { get; private set; }
    }

    /// <summary>
    /// Registers itself as the game's IGraphicsDeviceService; Game.Run sizes the window from the
    /// preferred back buffer and gives it the device.
    /// </summary>
    public class GraphicsDeviceManager : IGraphicsDeviceService
    {
        public GraphicsDeviceManager(Game game)
        {
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
        }

        public GraphicsDevice GraphicsDevice { get; internal set; }
        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public bool PreferMultiSampling { get; set; }
        public bool SynchronizeWithVerticalRetrace { get; set; }
        public DepthFormat PreferredDepthStencilFormat { get; set; }
    }

    public enum PlayerIndex
    {
        One
    }
}
