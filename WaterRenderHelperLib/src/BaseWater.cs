using System;
using System.Linq;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Editor;
using SynapseGaming.LightingSystem.Effects;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Effects.Deferred;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.Serialization;


//This is the base class for all WaterObject Water, it features many utility variables, functions and properties

namespace WaterRenderHelperLib
{
    [Serializable()]
    public abstract class BaseWater : SceneObject, IDisposable
    {
        private bool _dirtyFlag;
        private Effect _waterEffect;
        private RenderTargetHelper _refractionTarget, _reflectionTarget;
        private SceneState _sceneState;
        private RenderTarget2D _depthAndSpecularPowerMap;
        private SystemPreferences _systemPreferences;

        [EditorProperty(false)]
        public IGraphicsDeviceService GraphicsDeviceMgr
        {
            get
            {
                return SunBurnCoreSystem.Instance.GraphicsDeviceManager;
            }
        }
        [EditorProperty(false)]
        public Effect WaterEffect
        {
            get { return _waterEffect; }
            set { _waterEffect = value; }
        }
        [EditorProperty(false)]
        public RenderTargetHelper RefractionTarget
        {
            get { return _refractionTarget; }
            set { _refractionTarget = value; }
        }
        [EditorProperty(false)]
        public RenderTargetHelper ReflectionTarget
        {
            get { return _reflectionTarget; }
            set { _reflectionTarget = value; }
        }
        [EditorProperty(false)]
        public RenderTarget2D DepthAndSpecularPowerMap
        {
            get { return _depthAndSpecularPowerMap; }
            set { _depthAndSpecularPowerMap = value; }
        }
        [EditorProperty(false)]
        public SystemPreferences LightingPreferences
        {
            get { return _systemPreferences; }
            private set { _systemPreferences = value; }
        }
        [EditorProperty(false)]
        public SceneState SceneState
        {
            get { return _sceneState;  }
        }

        //Constructor
        public BaseWater()
        {
            AffectedByGravity = false;

            RenderTargetHelper.TargetType renderTargetType = RenderTargetHelper.TargetType.SingleBuffer;
            _dirtyFlag = true; //forces invalidate to run the first time

            _sceneState = new SceneState();

            // Must run before the render targets are built, because ApplyPreferences reads
            // LightingPreferences. Being virtual, an override here runs before the derived
            // constructor's own body.
            InitialiseLightingPrefs();

            // Reflective water gets a double-buffered refraction target; this choice only affects
            // the refraction target, since the reflection target below is always a scene-state
            // copy.
            if (this is IReflectiveWater)
                renderTargetType = RenderTargetHelper.TargetType.DoubleBufferFlip;
            else
                renderTargetType = RenderTargetHelper.TargetType.SingleBuffer;

            if (this is IRefractiveWater)
            {
                // Square target with RenderTargetSize for both width and height.
                _refractionTarget = new RenderTargetHelper(renderTargetType, WaterRenderHelper.RenderTargetSize, WaterRenderHelper.RenderTargetSize);
                _refractionTarget.ApplyPreferences(LightingPreferences);
                // Requires an active scene interface at construction time for refractive or
                // reflective water, otherwise this dereference throws.
                SceneInterface.ActiveSceneInterface.ResourceManager.AssignOwnership(_refractionTarget);
            }

            if (this is IReflectiveWater)
            {
                _reflectionTarget = new RenderTargetHelper(RenderTargetHelper.TargetType.SceneStateCopy, WaterRenderHelper.RenderTargetSize, WaterRenderHelper.RenderTargetSize);
                _reflectionTarget.ApplyPreferences(LightingPreferences);
                SceneInterface.ActiveSceneInterface.ResourceManager.AssignOwnership(_reflectionTarget);
            }
        }

        //Destructor
        ~BaseWater()
        {
            Dispose(false);
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
    System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Initializes the object.
        /// </summary>
        /// <param name="name">Name of the object.</param>
        /// <param name="infinitebounds">A value indicating whether the object has infinite bounds.</param>
        protected override void Init(string name, bool infinitebounds)
        {
            // Called from derived classes when done with static initializations.

            base.Init(name, infinitebounds);

            //The type of change to the SceneObject that will warrant   
            //its addition to the dirty sceneobject list.
            UpdateType = UpdateType.Dynamic;

        }

        /// <summary>
        /// Call after any effect or rendertarget parameters have been assigned, or to
        /// manually invalidate in the case that underlying rendertargets or water meshes are modified.
        /// EX: Effect Properties
        /// EX/CON: ReflectionTarget, RefractionTarget, Mesh
        /// </summary>
        public void Invalidate()
        {
            // Only marks the object; the work happens in Invalidated on a later Update, which runs
            // only when an update flag is set.
            _dirtyFlag = true;
        }

        /// <summary>
        /// Reinitializes the @LightingSystem preferences to be assigned to
        /// custom rendertargets.
        /// By default the render quality is optimal for a water surface.
        /// </summary>
        protected virtual void InitialiseLightingPrefs()
        {
            LightingPreferences = new SystemPreferences();

            LightingPreferences.EffectDetail = DetailPreference.High;
            LightingPreferences.LightingDetail = DetailPreference.High;
            LightingPreferences.MaxAnisotropy = 1;
            LightingPreferences.PostProcessingDetail = DetailPreference.High;
            LightingPreferences.ShadowDetail = DetailPreference.High;
            LightingPreferences.ShadowQuality = 0;
            LightingPreferences.TextureSampling = SamplingPreference.Anisotropic;
        }

        /// <summary>
        /// Called when the object is updated and has been flagged for
        /// an invalidate.
        /// </summary>
        protected virtual void Invalidated()
        {
            _dirtyFlag = false;
        }

        protected override void RebuildMeshInfo()
        {
            base.RebuildMeshInfo();//base checks if model asset has changed before reloading

            // A deferred effect is set on the SunBurn renderable meshes; any other effect is
            // written onto the XNA model's mesh parts, which requires a loaded ModelAsset. A null
            // effect fails this test and is written as null to the mesh parts.
            if (_waterEffect is IDeferredObjectEffect)
            {
                foreach (RenderableMesh mesh in RenderableMeshes)
                {
                    mesh.Effect = _waterEffect;
                }
            }
            else
            {
                foreach (ModelMesh mesh in ModelAsset.Asset.Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        part.Effect = _waterEffect;
                    }
                }

            }

        }

        /// <summary>
        /// Called once per viewing camera.  Use this method to push per-camera
        /// parameters to effectparameters when custom scenestate rendering
        /// is performed and there is no output target.
        /// </summary>
        public override void RenderCustomPass(ISceneState scenestate)
        {
            // Without frame buffers, the shader keeps whatever depth map was set on an earlier
            // pass.
            if (scenestate.FrameBuffers != null)
            {
                DepthAndSpecularPowerMap = scenestate.FrameBuffers.GetBuffer(FrameBufferType.DepthAndSpecularPower, false);
                // The shader must declare a parameter with this semantic. GetParameterBySemantic
                // returns null when it is missing, and this call would then throw. The water
                // effect must also be assigned by this point.
                _waterEffect.Parameters.GetParameterBySemantic("DEPTHANDSPECULARPOWERMAP").SetValue(DepthAndSpecularPowerMap);
            }

            base.RenderCustomPass(scenestate);
        }

        public override void SetObjectData(System.Runtime.Serialization.SerializationInfo info,
    System.Runtime.Serialization.StreamingContext context)
        {
            base.SetObjectData(info, context);
        }

        /// <summary>
        /// Invoked by the scene update loop to update the object when
        /// its UpdateType flag is set.  This will not be called every
        /// frame, only when one of the lighting, transform or onupdate
        /// update flags is set.
        /// </summary>
        /// <param name="gametime">
        /// Time including seconds passed since previous update
        /// </param>
        public override void Update(GameTime gametime)
        {
            // The flag is only cleared by the base Invalidated, so overrides must call it or the
            // work repeats on every update. It runs before base.Update so the refreshed settings
            // are in place for that update.
            if (_dirtyFlag) Invalidated();

            base.Update(gametime);
        }

        //IDisposable implementation
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the effect is released here; the render targets were handed to the scene's
            // resource manager in the constructor. The finalizer releases nothing, since the
            // effect is shared with that manager too.
            if(disposing && _waterEffect != null)
                _waterEffect.Dispose();
        }
    }
}
