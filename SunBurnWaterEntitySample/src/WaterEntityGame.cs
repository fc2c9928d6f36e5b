#region Using Statements
using System;

using WaterRenderHelperLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Rendering.Deferred;
#endregion

namespace SunBurnWaterEntitySample
{
	/// <summary>
  /// Entry point for application.
  /// </summary>
  public class WaterEntityGame : Game
	{
		/// <summary>
		/// Movement speed in world units per second; it is scaled by frame time in
		/// ProcessCameraInput.
		/// </summary>
		private const float moveScale = 100.0f;

    private SunBurnCoreSystem sunBurnCoreSystem;
    private ContentRepository contentRepository;
    private SceneInterface sceneInterface;
    private FrameBuffers frameBuffers;
    private SceneState sceneState;
    private SceneEnvironment environment;
		private SystemPreferences preferences;
    private SplashScreenGameComponent splashScreenGameComponent;
		private WaterRenderHelper waterRenderHelper;
		private ReflectRefractWater water;

    public WaterEntityGame()
    {
      graphics = new GraphicsDeviceManager(this);
      Content.RootDirectory = "Content";
      graphics.PreferredBackBufferWidth = 800;
      graphics.PreferredBackBufferHeight = 600;
      graphics.PreferMultiSampling = false;
      // With vsync off the frame rate is unbounded, which is why camera movement and rotation are
      // scaled by elapsed time.
      graphics.SynchronizeWithVerticalRetrace = false;
      graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;

      // Splash screens are expected.  Never dismiss this object!
      this.splashScreenGameComponent = new SplashScreenGameComponent(this);
      // The splash screen component must stay registered, because Draw renders nothing else until
      // SplashScreenGameComponent.DisplayComplete is true.
      Components.Add(splashScreenGameComponent);

			sunBurnCoreSystem = new SunBurnCoreSystem(Services, Content);
      sceneState = new SceneState();

      // Set up managers and interfaces...
      sceneInterface = new SceneInterface();
      sceneInterface.CreateDefaultManagers(RenderingSystemType.Deferred, true);

      // The cast is guarded, so these deferred-only options are simply skipped if another render
      // manager is in place.
      if (sceneInterface.RenderManager is DeferredRenderManager)
      {
        DeferredRenderManager renderManager = sceneInterface.RenderManager as DeferredRenderManager;
        renderManager.DepthFillOptimizationEnabled = true;
        renderManager.OcclusionQueryEnabled = false;
      }

      // Adding buffers to the resource management system allows the system to 
      // re-allocate them if lost (required if you exit the game with alt+tab, or any other situation that could cause content lost).
      frameBuffers = new FrameBuffers(DetailPreference.High, DetailPreference.Medium);
      sceneInterface.ResourceManager.AssignOwnership(frameBuffers);

			// This manager records every BaseWater it is given, so the water entities can be taken
			// out of the scene and put back while the water maps are rendered.
			sceneInterface.AddManager(new CustomObjectManager(sceneInterface));

      sceneInterface.ShowConsole = true;  //enable this to view dp3 performance 
      //toggling it off will free a number of texture resources (minor)


			// Tryout console.  On Windows the editor console is the same as this console.
			SystemConsole.AddMessage("Welcome to the SunBurn Engine.", 4);
			SystemConsole.AddMessage("Use an Xbox controller or the W, A, S, D keys to navigate the scene.", 8);
			SystemConsole.AddMessage("Press F11 to open the SunBurn Editor.", 12);
    }

    protected override void Initialize()
    {			
      base.Initialize();
    }

    protected override void LoadContent()
    {
      // Load content from the ContentRepository object to improve performance.
      contentRepository = Content.Load<ContentRepository>("Content");      

			// Create a render helper for water.
			waterRenderHelper = new WaterRenderHelper(graphics, this.sceneInterface, DetailPreference.Low, DetailPreference.Low, 256);

			// Initialize the environment for this sample game.
			preferences = new SystemPreferences();

			// This is a bare-bones distribution project. Please feel free to play with these settings.
			preferences.EffectDetail = DetailPreference.Medium;
			preferences.LightingDetail = DetailPreference.High;
			preferences.MaxAnisotropy = 2;
			preferences.PostProcessingDetail = DetailPreference.High;
			preferences.ShadowDetail = DetailPreference.Medium;
			preferences.ShadowQuality = 1.0f;
			preferences.TextureSampling = SamplingPreference.Anisotropic;

      // The scene is submitted after the custom manager was added in the constructor.
      Scene scene = Content.Load<Scene>("Scenes/Scene1");
      sceneInterface.Submit(scene);
      // Update reads VisibleDistance from this environment on every frame, and Draw passes it to
      // both the water pass and the main frame.
      environment = Content.Load<SceneEnvironment>("Environment/Environment");
    }

    protected override void UnloadContent()
    {      
      sceneInterface.Unload();
      environment = null;
    }

    protected override void Update(GameTime gameTime)
    {
			//update the editor.
			if (!sceneInterface.Editor.EditorAttached)
			{
				if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.Escape))
					this.Exit();

				// The camera moves only while the editor is detached. The projection below is
				// still rebuilt every frame.
				this.view = ProcessCameraInput(gameTime);
			}

			// The projection is rebuilt every frame, so a viewport resize changes the aspect
			// ratio. The far plane follows the environment's visible distance.
			this.projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(70),
				this.GraphicsDevice.Viewport.AspectRatio,
				0.1f,
				environment.VisibleDistance);

			// Update the scene.
			sceneInterface.Update(gameTime);

      base.Update(gameTime);
    }

    protected override void Draw(GameTime gameTime)
    {
      // Prevent drawing this scene until the splash screen is done.
      if (SplashScreenGameComponent.DisplayComplete == false)
      {
        // Returning here skips the water pass and the scene render, but Update keeps moving the
        // camera.
        base.Draw(gameTime);
        return;
      }

			// Compute the water reflection/refraction maps.
			waterRenderHelper.Render(view, projection, gameTime, environment);

			// The egnine needs to apply system preferences to the environment and render buffers before beginning a new scene.
			sceneInterface.ApplyPreferences(preferences);

      // The water maps and the preferences are prepared before the main frame begins, so this
      // frame uses maps rendered from the current view.
      sceneState.BeginFrameRendering(view,
				projection,
				gameTime,
				environment,
				frameBuffers,
        true);

      // The scene interface frame sits inside the scene state frame: it begins after the state and
      // ends before it.
      sceneInterface.BeginFrameRendering(sceneState);
      sceneInterface.RenderManager.Render();
      sceneInterface.EndFrameRendering();
      sceneState.EndFrameRendering();

			base.Draw(gameTime);
    }


		private Matrix view = Matrix.Identity;
		private Matrix projection = Matrix.Identity;
		/// <summary>
		/// Yaw is in X, pitch in Y and roll in Z, all in radians.
		/// </summary>
		private Vector3 viewPosition = new Vector3(86.5f, 11.2f, 57.0f); // Camera start position for the sample scene.
    private Vector3 viewRotation = new Vector3(-2.2f, 0.16f, 0f); // Camera start angle for the sample scene.
		private bool firstMouseSample = true;
		private GraphicsDeviceManager graphics;
		public Matrix ProcessCameraInput(GameTime gameTime)
		{
			// Do not handle input if the window is not active.
			if (IsActive)
			{
				// Get the current gamepad state.
				GamePadState gamepad = GamePad.GetState(PlayerIndex.One);

				// Get the current keyboard state.
				KeyboardState keyboard = Keyboard.GetState();

				// Get the current mouse state.
				MouseState mouse = Mouse.GetState();

				// Get time elapsed since the last update cycle.
				float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

				// Floats storing scale -- move scale is different because it uses the elapsed time in meters within its calculation.
				float rotationScale = 3.0f * elapsed;
				// This local hides the class constant. At 60 fps, elapsed is about 0.0167 s, so
				// each frame moves about 1.67 units.
				float moveScale = WaterEntityGame.moveScale * elapsed;

				if (gamepad.IsConnected)
				{
					// Slow down controls if the right trigger is depressed (foward trigger is for sprinting).
					rotationScale *= 1.0f - (gamepad.Triggers.Right * 0.5f);
					// A fully pulled trigger gives 1 - 1 * 0.5 = 0.5, which halves both turning
					// and moving.
					moveScale *= 1.0f - (gamepad.Triggers.Right * 0.5f);
				}
				else
				{
					// The mouse is sensitive, the WASD keys are not.  This is standard for FPS games.
					if (mouse.RightButton == ButtonState.Pressed)
						moveScale *= 0.25f;
				}

				// Apply controller/mouse movement to the current rotation.
				if (gamepad.IsConnected)
					viewRotation -= new Vector3(gamepad.ThumbSticks.Right.X * rotationScale, gamepad.ThumbSticks.Right.Y * rotationScale, 0.0f);
				else
				{
					// Caculate the center of the window being used.
					int middleX = GraphicsDevice.Viewport.Width / 2;
					// The cursor is put back at this point every frame, so its offset from here is
					// the motion since the last frame. For an 800x600 viewport the point is (400,
					// 300).
					int middleY = GraphicsDevice.Viewport.Height / 2;

					// The first run of this loop will always cause a massive movement because the mouse position needs to be reset.
					// This guard prevents that issue.  
					if (!firstMouseSample)
					{
						// At 60 fps rotationScale is 0.05, so a 10 pixel offset turns 10 * 0.05 *
						// 1.5 = 0.75 degrees.
						viewRotation.X += MathHelper.ToRadians((middleX - mouse.X) * rotationScale * 1.5f);
						viewRotation.Y -= MathHelper.ToRadians((middleY - mouse.Y) * rotationScale * 1.5f);
					}
					else
						firstMouseSample = false; // This will trigger on the first run through.

					// Reset the mouse position to the center of the screen.
					Mouse.SetPosition(middleX, middleY);
				}

				// Bound pitch rotation to just under 90 degrees. We don't want the player to be able to spin upside down.
				if (viewRotation.Y > MathHelper.PiOver2 - 0.01f)
					viewRotation.Y = MathHelper.PiOver2 - 0.01f;
				else if (viewRotation.Y < -(MathHelper.PiOver2 - 0.01f))
					viewRotation.Y = -(MathHelper.PiOver2 - 0.01f);

				// We create the pitch/yaw rotation here to be used for basic directional movement (as opposed to applying it to the camera).
				// This little function has a lot of power in it!  I encourage you to use Google or MSDN to look it up if you do not know it.
				Quaternion rotate = Quaternion.CreateFromYawPitchRoll(viewRotation.X, viewRotation.Y, viewRotation.Z);

				// A connected gamepad takes over both turning and movement. Keyboard and mouse are
				// read only when no pad is present.
				if (gamepad.IsConnected)
				{
					// Translate the gamepad input by multiplying it by a constant ("move") and the current orientation of the camera.
					// Gamepad input is very useful here because it is lightweight and allows for analog thumbstick input with some extra controls (movement is ignored if we're moving the camera).
					viewPosition += Vector3.Transform(new Vector3(moveScale, 0, moveScale) * new Vector3(-gamepad.ThumbSticks.Left.X, 0.0f, gamepad.ThumbSticks.Left.Y), rotate);
				}
				else
				{
					// For keyboard, we create a vector and translate it using the current rotation (in the form of a Quaternion.
					// WASD or arrow keys for movement.
					Vector3 keyboardTranslate = new Vector3();

					// Forward
					if (keyboard.IsKeyDown(Keys.W) || keyboard.IsKeyDown(Keys.Up))
						keyboardTranslate.Z += 1.0f;

					// Backward
					if (keyboard.IsKeyDown(Keys.S) || keyboard.IsKeyDown(Keys.Down))
						keyboardTranslate.Z -= 1.0f;

					// Left
					if (keyboard.IsKeyDown(Keys.A) || keyboard.IsKeyDown(Keys.Left))
						keyboardTranslate.X += 1.0f;

					// Right
					if (keyboard.IsKeyDown(Keys.D) || keyboard.IsKeyDown(Keys.Right))
						keyboardTranslate.X -= 1.0f;

					// Positive X is left in camera space, which matches the negated thumbstick X
					// in the gamepad branch.
					viewPosition += Vector3.Transform(new Vector3(moveScale, 0, moveScale) * keyboardTranslate, rotate);
				}
			}

			// Hide the cursor while the mouse steers the camera, show it otherwise.
			if (IsActive && !GamePad.GetState(PlayerIndex.One).IsConnected)
				IsMouseVisible = false;
			else
				IsMouseVisible = true;

			// Return the resulting view matrix to the Update method, which will be applied to the graphics device during the Draw cycle.
			return GetViewMatrix();
		}

		/// <summary>
		/// The camera looks along Vector3.Backward turned by yaw and pitch, with a fixed world up.
		/// Pitch is clamped just short of 90 degrees so the look direction never lines up with that
		/// up vector.
		/// </summary>
		private Matrix GetViewMatrix()
		{
			// First create a rotation matrix using the pitch/yaw.
			Matrix rotationMatrix = Matrix.CreateFromYawPitchRoll(viewRotation.X, viewRotation.Y, viewRotation.Z);

			// Use the position + the rotation matrix to fashion a target vector.
			Vector3 cameraTarget = viewPosition + Vector3.Transform(Vector3.Backward, rotationMatrix);

			// We also need an up vector that will not pivot during rotation (we always want to look like we're standing).
			return Matrix.CreateLookAt(viewPosition, cameraTarget, Vector3.Up);
		}
	}
}
