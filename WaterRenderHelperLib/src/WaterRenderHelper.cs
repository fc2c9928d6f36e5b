using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Effects;
using SynapseGaming.LightingSystem.Rendering;

namespace WaterRenderHelperLib
{
    /// <summary>
    /// This class handles all the drawing for reflective and refractive water
    /// </summary>
    public class WaterRenderHelper
    {
        #region Fields
        /// <summary>
        /// Held as the device service, not the device, so the current GraphicsDevice is read at
        /// each clear.
        /// </summary>
        private IGraphicsDeviceService _GraphicsDeviceManager;
        private SceneInterface _sceneInterface;
        private FrameBuffers _reflectionRefractionFrameBuffers;
        /// <summary>
        /// Static, so every helper shares one size and the last constructor to run sets it for
        /// RenderTargetSize.
        /// </summary>
        private static int _targetSize;
        private DetailPreference _lightingRange, _precisionMode;
        
        private IWaterObjectManager _objectManager;

        /// <summary>
        /// Our view frustum used for culling
        /// </summary>
        private BoundingFrustum _frustum;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the graphicsdevice manager which was passed in the constructor
        /// </summary>
        public IGraphicsDeviceService GraphicsDeviceManager
        {
            get { return _GraphicsDeviceManager; }
        }

        /// <summary>
        /// Gets the render target size which was passed in the constructor (default 256)
        /// </summary>
        public static int RenderTargetSize
        {
            get { return _targetSize; }
        }

        /// <summary>
        /// Determines if we are currently rendering refraction / reflection targets
        /// </summary>
        public static bool IsRendering { get; private set; }
        #endregion

        #region Construction Methods
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="graphicsdevicemanager">The applications IGraphicsDeviceService which is available globaly</param>
        /// <param name="sceneInterface">The SceneInterface instance to use to render the targets (should be the scene inteface used to render the main scene)</param>
        /// <param name="precisionmode">The detail preference to use for render targets and the main display target</param>
        /// <param name="lightingrange">The lighting range preference to use for render targets and the main display target</param>
        /// <param name="renderTargetSize">The size of the targets used for reflection and refraction maps. The lower the quicker the render time</param>
        public WaterRenderHelper(IGraphicsDeviceService graphicsdevicemanager, SceneInterface sceneInterface, DetailPreference precisionmode = DetailPreference.Medium, 
            DetailPreference lightingrange = DetailPreference.Medium, int renderTargetSize = 256)
        {
            _GraphicsDeviceManager = graphicsdevicemanager;
            _sceneInterface = sceneInterface;

            // Water entities are found only through this cast, so the scene's object manager must
            // implement IWaterObjectManager.
            _objectManager = _sceneInterface.ObjectManager as IWaterObjectManager;
            if (_objectManager == null)
                throw new Exception("ObjectManager must implement IWaterObjectManager");

            _lightingRange = lightingrange;
            _precisionMode = precisionmode;
            _targetSize = renderTargetSize;

            // The identity matrix is only a placeholder; ForwardRenderWater sets the real
            // view-projection before any culling.
            _frustum = new BoundingFrustum(Matrix.Identity);
            
            InitialiseFrameBuffers();

            IsRendering = false;
        }
        #endregion

        #region Render Targets
        /// <summary>
        /// Builds the framebuffers used for the reflection and refraction passes
        /// </summary>
        private void InitialiseFrameBuffers()
        {
            // One square buffer set, for example 256 by 256, is shared by every reflection and
            // refraction pass, so all targets use one resolution and detail level.
            _reflectionRefractionFrameBuffers = new FrameBuffers(_targetSize, _targetSize, _precisionMode, _lightingRange);
            // The scene's resource manager takes ownership, so the buffers are released along with
            // the scene's other resources.
            _sceneInterface.ResourceManager.AssignOwnership(_reflectionRefractionFrameBuffers);
        }

        /// <summary>
        /// Renders the water entity in forward render mode - this is used for the final scene forward
        /// pass only
        /// </summary>
        /// <param name="view">The current view matrix</param>
        /// <param name="projection">The current projection matrix</param>
        /// <param name="scenestate">The current scene state</param>
        public void ForwardRenderWater(Matrix view, Matrix projection, SceneState scenestate)
        {
            // The frustum is rebuilt each call so culling matches the camera passed in, not the
            // one from the last frame.
            _frustum.Matrix = view * projection;

            for (int x = 0; x < _objectManager.WaterBasedEntities.Count; x++)
            {
                // Water with a deferred effect is skipped here; this pass draws only
                // forward-rendered water.
                if (_objectManager.WaterBasedEntities[x].WaterEffect is IDeferredObjectEffect)
                    continue;

                // Entities whose world bounding sphere lies wholly outside the view are not drawn.
                if (!_objectManager.WaterBasedEntities[x].WorldBoundingSphere.Intersects(_frustum))
                    continue;

                // The custom pass comes first so the lighting maps are bound to the effect before
                // the model draws.
                _objectManager.WaterBasedEntities[x].RenderCustomPass(scenestate);
                _objectManager.WaterBasedEntities[x].ModelAsset.Asset.Draw(_objectManager.WaterBasedEntities[x].World, view, projection);
            }
        }

        /// <summary>
        /// Renders the reflection and refraction targets for each water entity
        /// </summary>
        /// <param name="view">The view matrix to render with</param>
        /// <param name="projection">The projection matrix to render with</param>
        /// <param name="gameTime">The games gametqme</param>
        /// <param name="env">The scene environment</param>
        public void Render(Matrix view, Matrix projection, GameTime gameTime, ISceneEnvironment env)
        {
            // IsRendering stops re-entry: a render started from inside a reflection or refraction
            // pass returns at once.
            if (_objectManager.WaterBasedEntities.Count == 0 || IsRendering)
                return;

            IsRendering = true;
            // Water is suspended during the passes so the surfaces are not drawn into their own
            // images.
            _objectManager.SuspendWaterBasedEntities();

            for (int x = 0; x < _objectManager.WaterBasedEntities.Count; x++)
            {
                // Water that both reflects and refracts renders its refraction image through the
                // reflection plane too, so that image is taken with the plane applied.
                if ((_objectManager.WaterBasedEntities[x] is IRefractiveWater) && (_objectManager.WaterBasedEntities[x] is IReflectiveWater))
                {
                    // refractive and reflective target
                    RenderWithReflectionPlane(_objectManager.WaterBasedEntities[x].RefractionTarget, ref view, ref projection, gameTime, 
                        _objectManager.WaterBasedEntities[x].SceneState, env, (_objectManager.WaterBasedEntities[x] as IReflectiveWater).ReflectionPlane);
                }
                else
                {
                    if (_objectManager.WaterBasedEntities[x] is IRefractiveWater)
                    {
                        // refractive target only
                        RenderStandardRefraction(_objectManager.WaterBasedEntities[x].RefractionTarget, ref view, ref projection, gameTime,
                        _objectManager.WaterBasedEntities[x].SceneState, env);
                    }
                }

                // Checked apart from the refraction branch, so water that is both gets a second
                // pass for its reflection image.
                if (_objectManager.WaterBasedEntities[x] is IReflectiveWater)
                {
                    // reflective target only
                    RenderWithReflectionPlane(_objectManager.WaterBasedEntities[x].ReflectionTarget, ref view, ref projection, gameTime, 
                        _objectManager.WaterBasedEntities[x].SceneState, env, (_objectManager.WaterBasedEntities[x] as IReflectiveWater).ReflectionPlane);
                }
            }

            // Restore and reset must stay paired with the suspend above; an exception in a pass
            // skips both and leaves IsRendering true, so later calls do nothing.
            _objectManager.RestoreWaterBasedEntities();
            IsRendering = false;
        }

        /// <summary>
        /// Renders a reflection / refraction target using the specified reflection plane
        /// </summary>
        /// <param name="target">The target render helper to use</param>
        /// <param name="view">The view matrix to render with</param>
        /// <param name="projection">The projection matrix to render with</param>
        /// <param name="gameTime">The games gametqme</param>
        /// <param name="sceneState">The scene state of the render helper</param>
        /// <param name="env">The scene environment</param>
        /// <param name="reflectionPlane">The reflection plane to use</param>
        private void RenderWithReflectionPlane(RenderTargetHelper target, ref Matrix view, ref Matrix projection, GameTime gameTime, 
            SceneState sceneState, ISceneEnvironment env, Plane reflectionPlane)
        {
            // Begin calls run scene state, then target, then scene interface, and the end calls
            // unwind in reverse order; keep that order.
            sceneState.BeginFrameRendering(view, projection, gameTime, env, _reflectionRefractionFrameBuffers, false);
            target.BeginFrameRendering(sceneState, reflectionPlane);

            // The target's preferences are applied to the shared scene interface, so the main
            // scene must apply its own again afterwards.
            _sceneInterface.ApplyPreferences(target.Preferences);
            _sceneInterface.BeginFrameRendering(target.SceneState);

            // When the render manager does not clear, the target is cleared to fog colour so areas
            // with no geometry blend with the fog.
            if (!((_sceneInterface.RenderManager as BaseRenderManager).ClearBackBufferEnabled))
                _GraphicsDeviceManager.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, new Color(env.FogColor), 1.0f, 0);

            _sceneInterface.RenderManager.Render();

            _sceneInterface.EndFrameRendering();
            target.EndFrameRendering();
            sceneState.EndFrameRendering();
        }

        /// <summary>
        /// Renders a reflection / refraction target without a reflection plane (like a standard render)
        /// </summary>
        /// <param name="target">The target render helper to use</param>
        /// <param name="view">The view matrix to render with</param>
        /// <param name="projection">The projection matrix to render with</param>
        /// <param name="gameTime">The games gametqme</param>
        /// <param name="sceneState">The scene state of the render helper</param>
        /// <param name="env">The scene environment</param>
        private void RenderStandardRefraction(RenderTargetHelper target, ref Matrix view, ref Matrix projection, GameTime gameTime, 
            SceneState sceneState, ISceneEnvironment env)
        {
            // Same ordering as RenderWithReflectionPlane, but the target begins without a plane,
            // like an ordinary camera view.
            sceneState.BeginFrameRendering(view, projection, gameTime, env, _reflectionRefractionFrameBuffers, false);
            target.BeginFrameRendering(sceneState);

            _sceneInterface.ApplyPreferences(target.Preferences);
            _sceneInterface.BeginFrameRendering(target.SceneState);

            // Fog colour clear for the same reason as in the reflection pass.
            if (!((_sceneInterface.RenderManager as BaseRenderManager).ClearBackBufferEnabled))
                _GraphicsDeviceManager.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, new Color(env.FogColor), 1.0f, 0);

            _sceneInterface.RenderManager.Render();

            _sceneInterface.EndFrameRendering();
            target.EndFrameRendering();

            sceneState.EndFrameRendering();
        }
        #endregion
    }
}
