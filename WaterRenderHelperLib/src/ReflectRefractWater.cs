/*
 * Implements a reflective and refractive water body for a SunBurn scene. It stores two sine-wave
 * layers plus tint, blend, reflect and bump settings, and copies them into a cloned water effect
 * whenever Invalidated runs. Each Update hands the effect the refraction and reflection
 * render-target textures, steps through a 100-frame animated normal-map sequence, and rebuilds a
 * horizontal reflection plane from the object's height. Init must run before Update, because it
 * loads the effect and textures that Update uses. GetWaveHeight recomputes the same two-wave
 * height on the CPU from the game time stored by Update. When the object is selected in an
 * attached editor, a translucent quad shows the reflection plane.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Effects;
using SynapseGaming.LightingSystem.Editor;
using SynapseGaming.LightingSystem.Effects.Deferred;
using SynapseGaming.LightingSystem.Serialization;

namespace WaterRenderHelperLib
{
    [Serializable]
    [EditorCreatedObject]
    public class ReflectRefractWater : BaseWater, IReflectiveWater, IRefractiveWater
    {
        /// <summary>
        /// Normal-map frames Frame_0 to Frame_99, loaded once in Init and never reloaded while the
        /// list exists.
        /// </summary>
        List<Texture2D> _bumpTextures;
        /// <summary>
        /// Index into _bumpTextures. Update recomputes it from total game time, so it always stays
        /// below the list count.
        /// </summary>
        int _bumpTexFrame;
        /// <summary>
        /// Set only in Update. GetWaveHeight reads it, so Update must have run at least once before
        /// any height query.
        /// </summary>
        GameTime _gameTime;
        
        #region Water properties
        /// <summary>
        /// Height of the reflection plane above the object's world translation Y. RebuildMeshInfo
        /// overwrites it with the bounding box top.
        /// </summary>
        private float _reflectPlaneDist;
        /// <summary>
        /// Two wave layers (0 and 1), each with a direction, speed, height and length. They feed
        /// both the shader and GetWaveHeight.
        /// </summary>
        private float _WaveDir0x;
        private float _WaveDir0y;
        private float _WaveDir1x;
        private float _WaveDir1y;
        private float _WaveSpeed0;
        private float _WaveSpeed1;
        private float _WaveHeight0;
        private float _WaveHeight1;
        private float _WaveLength0;
        private float _WaveLength1;

        /// <summary>
        /// Every setter calls Invalidate before storing its field, which marks the object for
        /// Invalidated to push fresh values into the effect.
        /// </summary>
        [EditorProperty(true, MajorGrouping = 13, MinorGrouping = 1)]
        public float WaveDir0x
        {
            get { return _WaveDir0x; }
            set
            {
                Invalidate();
                _WaveDir0x = value;
            }
        }
        [EditorProperty(true, MajorGrouping = 13, MinorGrouping = 2)]
        public float WaveDir0y
        {
            get { return _WaveDir0y; }
            set
            {
                Invalidate();
                _WaveDir0y = value;
            }
        }

        [EditorProperty(true, MajorGrouping = 14, MinorGrouping = 1)]
        public float WaveDir1x
        {
            get { return _WaveDir1x; }
            set
            {
                Invalidate();
                _WaveDir1x = value;
            }
        }
        [EditorProperty(true, MajorGrouping = 14, MinorGrouping = 2)]
        public float WaveDir1y
        {
            get { return _WaveDir1y; }
            set
            {
                Invalidate();
                _WaveDir1y = value;
            }
        }

        [EditorProperty(true, MajorGrouping = 15, MinorGrouping = 1),EditorNumberPadOptions(2, 0, 999, 0.1f)]
        public float WaveSpeed0
        {
            get { return _WaveSpeed0; }
            set
            {
                Invalidate();
                _WaveSpeed0 = value;
            }
        }
        [EditorProperty(true, MajorGrouping = 15, MinorGrouping = 2), EditorNumberPadOptions(2, 0, 999, 0.1f)]
        public float WaveSpeed1
        {
            get { return _WaveSpeed1; }
            set
            {
                Invalidate();
                _WaveSpeed1 = value;
            }
        }

        [EditorProperty(true, MajorGrouping = 16, MinorGrouping = 1), EditorNumberPadOptions(2, 0, 999, 0.1f)]
        public float WaveHeight0
        {
            get { return _WaveHeight0; }
            set
            {
                Invalidate();
                _WaveHeight0 = value;
            }
        }
        [EditorProperty(true, MajorGrouping = 16, MinorGrouping = 2), EditorNumberPadOptions(2, 0, 999, 0.1f)]
        public float WaveHeight1
        {
            get { return _WaveHeight1; }
            set
            {
                Invalidate();
                _WaveHeight1 = value;
            }
        }

        [EditorProperty(true, MajorGrouping = 17, MinorGrouping = 1),EditorNumberPadOptions(2, 0, 999, 0.01f)]
        public float WaveLength0
        {
            get { return _WaveLength0; }
            set
            {
                Invalidate();
                _WaveLength0 = value;
            }
        }
        [EditorProperty(true, MajorGrouping = 17, MinorGrouping = 2), EditorNumberPadOptions(2, 0, 999, 0.01f)]
        public float WaveLength1
        {
            get { return _WaveLength1; }
            set
            {
                Invalidate();
                _WaveLength1 = value;
            }
        }


        /// <summary>
        /// Moves the reflection plane. UpdateReflectionPlane reads this value on the next Update.
        /// </summary>
        [EditorProperty(true, MajorGrouping = 18, MinorGrouping = 1, Description = "Reflection plane height"), EditorNumberPadOptions(2, double.MinValue, double.MaxValue, 0.1f)]
        public float ReflectPlaneDist
        {
            get { return _reflectPlaneDist; }
            set
            {
                Invalidate();
                _reflectPlaneDist = value; 
            }
        }

        float _reflectAmount;
        [EditorProperty(true, MajorGrouping = 18, MinorGrouping = 2, Description = "Reflection amount"), EditorNumberPadOptions(1, 0, 1, .1f)]
        public float ReflectAmount
        {
            get { return _reflectAmount; }
            set
            {
                Invalidate();
                _reflectAmount = value;
            }
        }

        float _blendAmount;
        [EditorProperty(true, MajorGrouping = 19, MinorGrouping = 1, Description = "Blend Amount"), EditorNumberPadOptions(2, 0, 1, .1f)]
        public float BlendAmount
        {
            get { return _blendAmount; }
            set
            {
                Invalidate();
                _blendAmount = value;
            }
        }

        Vector3 _tintColour;
        [EditorProperty(true, MajorGrouping = 19, MinorGrouping = 2, Description = "Tint Colour", ControlType = ControlType.XnaColor)]
        public Vector3 TintColour
        {
            get { return _tintColour; }
            set
            {
                Invalidate();
                _tintColour = value;
            }
        }

        float _bumpAmount;
        [EditorProperty(true, MajorGrouping = 20, MinorGrouping = 2, Description = "Bump Amount"), EditorNumberPadOptions(3, 0, 100, 0.01f)]
        public float BumpAmount
        {
            get { return _bumpAmount; }
            set
            {
                Invalidate();
                _bumpAmount = value;
            }
        }

        #endregion

        SunBurnBasicEffect _basicEffect;
        TriangleRenderHelper _triangleHelper;

        /// <summary>
        /// Recomputed on every Update from World and _reflectPlaneDist, so any value assigned from
        /// outside lasts only until then.
        /// </summary>
        public Plane ReflectionPlane { get; set; }

        /// <summary>
        /// Defaults are set through the properties, so each one also invalidates. ReflectAmount and
        /// ReflectPlaneDist are left at 0.
        /// </summary>
        public ReflectRefractWater()
        {
            WaveDir0x = 0.5f;
            WaveDir0y = 0.5f;
            WaveDir1x = 0.4f;
            WaveDir1y = 0.75f;
            WaveSpeed0 = 0.4f;
            WaveSpeed1 = 0.1f;
            WaveHeight0 = 0.7f;
            WaveHeight1 = 0.4f;
            WaveLength0 = 0.2f;
            WaveLength1 = 0.02f;
            BlendAmount = 0.5f;
            // Aqua converted to a 0–1 RGB vector, the same form Invalidated passes to the
            // TintColour parameter.
            TintColour = Color.Aqua.ToVector3();
            BumpAmount = 0.0f;
        }

        #region Serialization

        /// <summary>
        /// The key strings must match those read in SetObjectData. The plane, textures and game
        /// time are not saved and are rebuilt at run time.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("WaveDir0x", _WaveDir0x);
            info.AddValue("WaveDir0y", _WaveDir0y);
            info.AddValue("WaveDir1x", _WaveDir1x);
            info.AddValue("WaveDir1y", _WaveDir1y);
            info.AddValue("WaveHeight0", _WaveHeight0);
            info.AddValue("WaveHeight1", _WaveHeight1);
            info.AddValue("WaveSpeed0", _WaveSpeed0);
            info.AddValue("WaveSpeed1", _WaveSpeed1);
            info.AddValue("WaveLength0", _WaveLength0);
            info.AddValue("WaveLength1", _WaveLength1);
            info.AddValue("ReflectAmount", _reflectAmount);
            info.AddValue("BlendAmount", _blendAmount);
            info.AddValue("TintColour", _tintColour);
            info.AddValue("BumpAmount", _bumpAmount);
            info.AddValue("ReflectPlaneDist", _reflectPlaneDist);            
        }

        #endregion

        /// <summary>
        /// Sums two sine waves. Each wave's phase is the position projected onto its normalised
        /// direction, divided by its wavelength, plus elapsed milliseconds / 100 times its speed.
        /// Each amplitude is its height / 100, so the defaults 0.7 and 0.4 give at most 0.007 +
        /// 0.004 = 0.011.
        /// </summary>
        public float GetWaveHeight(Vector2 position)
        {
            // A zero direction vector normalises to NaN, which would carry through into the
            // returned height.
            Vector2 normWaveDir0 = Vector2.Normalize(new Vector2(WaveDir0x, WaveDir0y));
            Vector2 normWaveDir1 = Vector2.Normalize(new Vector2(WaveDir1x, WaveDir1y));                     
            Vector2 waveHeights = new Vector2(WaveHeight0, WaveHeight1);
            Vector2 waveSpeeds = new Vector2(WaveSpeed0, WaveSpeed1);
            Vector2 waveLengths = new Vector2(WaveLength0, WaveLength1);
            Vector2 waveTexCoord;
            // Projecting the position onto each direction makes the crests run perpendicular to
            // that direction.
            waveTexCoord.X = Vector2.Dot(normWaveDir0, position);
            waveTexCoord.Y = Vector2.Dot(normWaveDir1, position);

            // With WaveLength0 = 0.2, one unit along the direction adds 5 radians of phase; at
            // 1000 ms and speed 0.4 the time term is 10 × 0.4 = 4 radians.
            double waveHeight0 = waveHeights.X * Math.Sin(waveTexCoord.X / (waveLengths.X) + ((_gameTime.TotalGameTime.TotalMilliseconds / 100.0) * waveSpeeds.X)) / 100.0;
            double waveHeight1 = waveHeights.Y * Math.Sin(waveTexCoord.Y / (waveLengths.Y) + ((_gameTime.TotalGameTime.TotalMilliseconds / 100.0) * waveSpeeds.Y)) / 100.0;
            return (float)(waveHeight0 + waveHeight1);
        }

        /// <summary>
        /// Loads shared resources only when missing, so repeated Init calls keep the existing
        /// effect and texture list.
        /// </summary>
        protected override void Init(string name, bool infinitebounds)
        {          
            base.Init(name, infinitebounds);
            if (WaterEffect == null)
            {
                try
                {
                    // The loaded effect is cloned and the loaded copy disposed, so this object
                    // owns a separate parameter set.
                    DeferredSasEffect effect = ContentRepository.DefaultContentRepository.Load<DeferredSasEffect>(@"Effects\Water");
                    WaterEffect = (DeferredSasEffect)effect.Clone();
                    effect.Dispose();
                }
                catch
                {
                    // Any load or clone failure is replaced by this generic exception, and the
                    // original error is not kept.
                    throw new Exception("Unable to load Water effect");
                }
                ((DeferredSasEffect)WaterEffect).DoubleSided = true;
                // Hands the cloned effect to the scene's resource manager.
                SceneInterface.ActiveSceneInterface.ResourceManager.AssignOwnership(WaterEffect);
            }
            // Animation restarts at the first frame even when the textures are already loaded.
            _bumpTexFrame = 0;
            if (_bumpTextures == null)
            {
                _bumpTextures = new List<Texture2D>();
                try
                {
                    // Expects exactly 100 sequential frames. If any one fails to load, Init throws
                    // and the effect already assigned above stays in place.
                    for (int i = 0; i < 100; i++)
                    {
                        String framestr = "Frame_" + i;
                        _bumpTextures.Add(ContentRepository.DefaultContentRepository.Load<Texture2D>(@"Textures\Water normal maps\" + framestr));

                    }
                }
                catch
                {
                    throw new Exception("Unable to load water normal maps");
                }
            }
            
            // Always builds a new triangle helper, while the basic effect is created only once.
            InitPlaneVisualiser();
        }

        /// <summary>
        /// Runs after the base mesh rebuild, then forces visibility on and moves the reflection
        /// plane to the bounding box top.
        /// </summary>
        protected override void RebuildMeshInfo()
        {
            base.RebuildMeshInfo();
            this.Visibility = ObjectVisibility.Visible;
            _reflectPlaneDist = this.ObjectBoundingBox.Max.Y;
        }

        #region Serialization

        /// <summary>
        /// Writes the backing fields directly without calling Invalidate, so the effect only
        /// receives the loaded values on a later Invalidated call.
        /// </summary>
        public override void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.SetObjectData(info, context);

            SerializationHelper.DeserializeField(ref _WaveDir0x, info, "WaveDir0x", false);
            SerializationHelper.DeserializeField(ref _WaveDir0y, info, "WaveDir0y", false);
            SerializationHelper.DeserializeField(ref _WaveDir1x, info, "WaveDir1x", false);
            SerializationHelper.DeserializeField(ref _WaveDir1y, info, "WaveDir1y", false);
            SerializationHelper.DeserializeField(ref _WaveHeight0, info, "WaveHeight0", false);
            SerializationHelper.DeserializeField(ref _WaveHeight1, info, "WaveHeight1", false);
            SerializationHelper.DeserializeField(ref _WaveSpeed0, info, "WaveSpeed0", false);
            SerializationHelper.DeserializeField(ref _WaveSpeed1, info, "WaveSpeed1", false);
            SerializationHelper.DeserializeField(ref _WaveLength0, info, "WaveLength0", false);
            SerializationHelper.DeserializeField(ref _WaveLength1, info, "WaveLength1", false);
            SerializationHelper.DeserializeField(ref _reflectPlaneDist, info, "ReflectPlaneDist", false);
            SerializationHelper.DeserializeField(ref _reflectAmount, info, "ReflectAmount", false);
            SerializationHelper.DeserializeField(ref _blendAmount, info, "BlendAmount", false);
            SerializationHelper.DeserializeField(ref _tintColour, info, "TintColour", false);
            SerializationHelper.DeserializeField(ref _bumpAmount, info, "BumpAmount", false);
        }

        #endregion

        /// <summary>
        /// Order matters here. The bump texture bound now is the frame chosen on the previous
        /// Update, and the index is then advanced for the next call.
        /// </summary>
        public override void Update(GameTime gametime)
        {
            _gameTime = gametime;
            WaterEffect.Parameters["RefractTexture"].SetValue(RefractionTarget.GetTexture());
            WaterEffect.Parameters["ReflectTexture"].SetValue(ReflectionTarget.GetTexture()); 
            WaterEffect.Parameters["BumpTexture"].SetValue(_bumpTextures[_bumpTexFrame]);
            // Twelve frames per second, wrapping at the list count. For example, 9.5 s gives 114,
            // and 114 % 100 selects frame 14.
            _bumpTexFrame = ((int)(gametime.TotalGameTime.TotalSeconds * 12)) % _bumpTextures.Count;            
            // The plane is rebuilt every frame, so moving the object moves the reflection with it.
            UpdateReflectionPlane();
            base.Update(gametime);
        }

        
        private void UpdateReflectionPlane()
        {            
            // The plane's D is the negated height, so points on it satisfy y = translation Y +
            // _reflectPlaneDist. With Y = 2 and dist 0.5, D is −2.5 and the shader gets (0, 1, 0,
            // −2.5).
            ReflectionPlane = new Plane(Vector3.Up, -this.World.Translation.Y - _reflectPlaneDist);
            WaterEffect.Parameters.GetParameterBySemantic("REFLECTPLANE").SetValue(new Vector4(ReflectionPlane.Normal, ReflectionPlane.D));
        }

        /// <summary>
        /// Copies every tunable field into the effect, looked up by semantic name. Textures and the
        /// reflection plane are set in Update instead.
        /// </summary>
        protected override void Invalidated()
        {
            WaterEffect.Parameters.GetParameterBySemantic("WaveDir0x").SetValue(_WaveDir0x);
            WaterEffect.Parameters.GetParameterBySemantic("WaveDir0y").SetValue(_WaveDir0y);
            WaterEffect.Parameters.GetParameterBySemantic("WaveDir1x").SetValue(_WaveDir1x);
            WaterEffect.Parameters.GetParameterBySemantic("WaveDir1y").SetValue(_WaveDir1y);
            WaterEffect.Parameters.GetParameterBySemantic("WaveHeight0").SetValue(_WaveHeight0);
            WaterEffect.Parameters.GetParameterBySemantic("WaveHeight1").SetValue(_WaveHeight1);
            WaterEffect.Parameters.GetParameterBySemantic("WaveLength0").SetValue(_WaveLength0);
            WaterEffect.Parameters.GetParameterBySemantic("WaveLength1").SetValue(_WaveLength1);
            WaterEffect.Parameters.GetParameterBySemantic("WaveSpeed0").SetValue(_WaveSpeed0);
            WaterEffect.Parameters.GetParameterBySemantic("WaveSpeed1").SetValue(_WaveSpeed1);
            WaterEffect.Parameters.GetParameterBySemantic("ReflectAmount").SetValue(_reflectAmount);
            WaterEffect.Parameters.GetParameterBySemantic("BlendAmount").SetValue(_blendAmount);
            WaterEffect.Parameters.GetParameterBySemantic("TintColour").SetValue(_tintColour);
            // This semantic is upper case, unlike the others, and must match the effect's
            // declaration exactly.
            WaterEffect.Parameters.GetParameterBySemantic("BUMPAMOUNT").SetValue(_bumpAmount);
            base.Invalidated();
        }
        
        #region Editor controls

        /// <summary>
        /// Half-transparent aqua with vertex colours enabled, used only by the editor plane
        /// preview.
        /// </summary>
        private void InitPlaneVisualiser()
        {
            _triangleHelper = new TriangleRenderHelper();
            // Reuses any existing effect, so repeated Init calls do not create another one.
            _basicEffect = _basicEffect ?? new SunBurnBasicEffect(GraphicsDeviceMgr.GraphicsDevice);
            _basicEffect.Alpha = 0.5f;
            _basicEffect.DiffuseColor = Color.Aqua.ToVector3();
            _basicEffect.VertexColorEnabled = true;
        }

        /// <summary>
        /// Rebuilds a square centred on the reflection plane. It does nothing unless an editor is
        /// attached.
        /// </summary>
        private void UpdatePlaneVisualiser()
        {
            if (!SceneInterface.ActiveSceneInterface.Editor.EditorAttached)
                return;
            _triangleHelper.Clear();
            // Size follows the world basis vectors. For an identity world, (1, 1, 1) has length
            // √3, so scale ≈ 3.46.
            float scale = (World.Backward + World.Up + World.Right).Length() * 2;
            // Rotating the normal's components gives a vector that is not parallel to it. For the
            // up normal this is (scale, 0, 0).
            Vector3 toCross = new Vector3(ReflectionPlane.Normal.Y, ReflectionPlane.Normal.Z, ReflectionPlane.Normal.X) * scale;
            // The cross product with the normal gives the second in-plane axis. For the up normal
            // it is (0, 0, −scale), so the quad spans ±scale along X and Z.
            Vector3 upPoint = Vector3.Normalize(Vector3.Cross(ReflectionPlane.Normal, toCross)) * scale;
            Vector3 p0 = -toCross - upPoint;
            Vector3 p1 = -toCross + upPoint;
            Vector3 p2 = toCross + upPoint;
            Vector3 p3 = toCross - upPoint;
            // Shifts the corners onto the plane height, matching the plane that
            // UpdateReflectionPlane builds from the same translation and distance.
            p0 += (ReflectionPlane.Normal * _reflectPlaneDist) + this.World.Translation;
            p1 += (ReflectionPlane.Normal * _reflectPlaneDist) + this.World.Translation;
            p2 += (ReflectionPlane.Normal * _reflectPlaneDist) + this.World.Translation;
            p3 += (ReflectionPlane.Normal * _reflectPlaneDist) + this.World.Translation;

            // The first two triangles cover the quad with one winding order.
            _triangleHelper.Submit(p0, p1, p2, Color.Aqua);
            _triangleHelper.Submit(p0, p2, p3, Color.Aqua);
            // The same two triangles with reversed winding, so the quad stays visible from above
            // and below whatever culling mode is set.
            _triangleHelper.Submit(p0, p2, p1, Color.Aqua);
            _triangleHelper.Submit(p0, p3, p2, Color.Aqua);
        }

        /// <summary>
        /// Draws the reflection plane to the scene
        /// </summary>
        public override void RenderEditorIcon(ISceneState scenestate, BoundingBoxRenderHelper renderhelper, bool highlighted, bool selected, bool sceneoccludedpass)
        {            
            // Update the plane only when selected, in the occluded pass.
            if (sceneoccludedpass && selected)
            {
                // Regenerates the geometry on every selected draw, so it follows the latest
                // ReflectionPlane.
                UpdatePlaneVisualiser();
                // Set matrices
                _basicEffect.View = scenestate.View;
                // Uses the scene camera so the quad lines up with the rendered scene. No world
                // matrix is set, because the vertices are already in world space.
                _basicEffect.Projection = scenestate.Projection;
                _triangleHelper.Render(_basicEffect);
            }
            // The base editor icon is drawn in every pass, whether or not the plane is shown.
            base.RenderEditorIcon(scenestate, renderhelper, highlighted, selected, sceneoccludedpass);
        }

        #endregion
    }
}
