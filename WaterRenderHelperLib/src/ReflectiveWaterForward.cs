using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using System.Runtime.Serialization;
using System.ComponentModel;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Editor;
using SynapseGaming.LightingSystem.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Effects;

namespace WaterRenderHelperLib
{
    /// <summary>
    /// Forward-rendered water that is both reflective and refractive, with two summed sine waves
    /// and animated bump maps.
    /// </summary>
    [Serializable]
    [EditorCreatedObject]
    public class ReflectiveWaterForward : BaseWater, IReflectiveWater, IRefractiveWater
    {
        #region Fields
        /// <summary>
        /// Our bump textures
        /// </summary>
        private List<Texture2D> _bumpTextures;

        /// <summary>
        /// The frame number in the _bumpTextures array which should be currently selected to create our animation effect
        /// </summary>
        private int _bumpTexFrame;

        /// <summary>
        /// The games gametime
        /// </summary>
        private GameTime _gameTime;

        /// <summary>
        /// Our diffuse frame buffer
        /// </summary>
        private RenderTarget2D _lightingDiffuse;

        /// <summary>
        /// Our specular frame buffer
        /// </summary>
        private RenderTarget2D _lightingSpecular;

        /// <summary>
        /// Used only to draw the reflection plane in the editor.
        /// </summary>
        private SunBurnBasicEffect _basicEffect;

        private TriangleRenderHelper _triangleHelper;

        #region Serialized Variables
        /// <summary>
        /// These fields are saved by GetObjectData and restored by SetObjectData; key names must
        /// match in both.
        /// </summary>
        private float _WaveDir0x, 
            _WaveDir0y, 
            _WaveDir1x, 
            _WaveDir1y, 
            _WaveSpeed0, 
            _WaveSpeed1, 
            _WaveHeight0, 
            _WaveHeight1, 
            _WaveLength0, 
            _WaveLength1, 
            _reflectPlaneDist, 
            _reflectAmount,
            _blendAmount;

        private Vector3 _tintColour;

        private float _bumpAmount;
        #endregion
        #endregion

        #region Properties
        /// <summary>
        /// Gets and sets direction of the first wave, x plane
        /// </summary>
        [EditorProperty(true, MajorGrouping = 13, MinorGrouping = 1)]
        public float WaveDir0x
        {
            get { return _WaveDir0x; }
            // Every setter calls Invalidate so the new value reaches the shader through
            // Invalidated.
            set { Invalidate(); _WaveDir0x = value; }
        }

        /// <summary>
        /// Gets and sets direction of the first wave, y plane
        /// </summary>
        [EditorProperty(true, MajorGrouping = 13, MinorGrouping = 2)]
        public float WaveDir0y
        {
            get { return _WaveDir0y; }
            set { Invalidate(); _WaveDir0y = value; }
        }

        /// <summary>
        /// Gets and sets direction of the second wave, x plane
        /// </summary>
        [EditorProperty(true, MajorGrouping = 14, MinorGrouping = 1)]
        public float WaveDir1x
        {
            get { return _WaveDir1x; }
            set { Invalidate(); _WaveDir1x = value; }
        }

        /// <summary>
        /// Gets and sets direction of the second wave, y plane
        /// </summary>
        [EditorProperty(true, MajorGrouping = 14, MinorGrouping = 2)]
        public float WaveDir1y
        {
            get { return _WaveDir1y; }
            set { Invalidate(); _WaveDir1y = value; }
        }

        /// <summary>
        /// Gets and sets wave speed number 1
        /// </summary>
        [EditorProperty(true, MajorGrouping = 15, MinorGrouping = 1)]
        [EditorNumberPadOptions(2, 0, 999, 0.1f)]
        public float WaveSpeed0
        {
            get { return _WaveSpeed0; }
            set { Invalidate(); _WaveSpeed0 = value; }
        }

        /// <summary>
        /// Gets and sets wave speed number 2
        /// </summary>
        [EditorProperty(true, MajorGrouping = 15, MinorGrouping = 2)]
        [EditorNumberPadOptions(2, 0, 999, 0.1f)]
        public float WaveSpeed1
        {
            get { return _WaveSpeed1; }
            set { Invalidate(); _WaveSpeed1 = value; }
        }

        /// <summary>
        /// Gets and sets wave height number 1
        /// </summary>
        [EditorProperty(true, MajorGrouping = 16, MinorGrouping = 1)]
        [EditorNumberPadOptions(2, 0, 999, 0.1f)]
        public float WaveHeight0
        {
            get { return _WaveHeight0; }
            set { Invalidate(); _WaveHeight0 = value; }
        }

        /// <summary>
        /// Gets and sets wave height number 2
        /// </summary>
        [EditorProperty(true, MajorGrouping = 16, MinorGrouping = 2)]
        [EditorNumberPadOptions(2, 0, 999, 0.1f)]
        public float WaveHeight1
        {
            get { return _WaveHeight1; }
            set { Invalidate(); _WaveHeight1 = value; }
        }
        
        /// <summary>
        /// Gets and sets wave length number 1
        /// </summary>
        [EditorProperty(true, MajorGrouping = 17, MinorGrouping = 1)]
        [EditorNumberPadOptions(2, 0, 999, 0.01f)]
        public float WaveLength0
        {
            get { return _WaveLength0; }
            set { Invalidate(); _WaveLength0 = value; }
        }

        /// <summary>
        /// Gets and sets wave length number 2
        /// </summary>
        [EditorProperty(true, MajorGrouping = 17, MinorGrouping = 2)]
        [EditorNumberPadOptions(2, 0, 999, 0.01f)]
        public float WaveLength1
        {
            get { return _WaveLength1; }
            set { Invalidate(); _WaveLength1 = value; }
        }

        /// <summary>
        /// Gets and sets our reflection plane height
        /// </summary>
        [EditorProperty(true, MajorGrouping = 18, MinorGrouping = 1, Description = "Reflection plane height")]
        [EditorNumberPadOptions(2, -double.MaxValue, double.MaxValue, 0.1f)]
        public float ReflectPlaneDist
        {
            // Offset above the object's Y translation; RebuildMeshInfo resets it to the top of the
            // bounding box.
            get { return _reflectPlaneDist; }
            set { Invalidate(); _reflectPlaneDist = value; }
        }

        /// <summary>
        /// Gets and sets the reflection transparency amount
        /// </summary>
        [EditorProperty(true, MajorGrouping = 18, MinorGrouping = 2, Description = "Reflection amount")]
        [EditorNumberPadOptions(1, 0, 1, 0.1f)]
        public float ReflectAmount
        {
            get { return _reflectAmount; }
            set { Invalidate(); _reflectAmount = value; }
        }

        /// <summary>
        /// Gets and sets the refraction / reflection blend amount
        /// </summary>
        [EditorProperty(true, MajorGrouping = 19, MinorGrouping = 1, Description = "Blend Amount")]
        [EditorNumberPadOptions(2, 0, 1, 0.1f)]
        public float BlendAmount
        {
            get { return _blendAmount; }
            set { Invalidate(); _blendAmount = value; }
        }

        /// <summary>
        /// Gets and sets the water tint colour
        /// </summary>
        [EditorProperty(true, MajorGrouping = 19, MinorGrouping = 2, Description = "Tint Colour", ControlType = ControlType.ColorPicker)]
        public Vector3 TintColour
        {
            get { return _tintColour; }
            set { Invalidate(); _tintColour = value; }
        }

        /// <summary>
        /// Gets and sets the bump amount
        /// </summary>
        [EditorProperty(true, MajorGrouping = 20, MinorGrouping = 2, Description = "Bump Amount")]
        [EditorNumberPadOptions(3, 0, 100, 0.01f)]
        public float BumpAmount
        {
            get { return _bumpAmount; }
            set { Invalidate(); _bumpAmount = value; }
        }

        /// <summary>
        /// Rebuilt in every Update from the world translation and ReflectPlaneDist; values set from
        /// outside are overwritten.
        /// </summary>
        public Plane ReflectionPlane { get; set; }
        #endregion

        #region Construction Methods
        /// <summary>
        /// Constructor
        /// </summary>
        public ReflectiveWaterForward()
        {
            // These setters call Invalidate from the constructor, before Init has loaded
            // WaterEffect.
            WaveDir0x       = 0.5f;
            WaveDir0y       = 0.5f;
            WaveDir1x       = 0.4f;
            WaveDir1y       = 0.75f;
            WaveSpeed0      = 0.4f;
            WaveSpeed1      = 0.1f;
            WaveHeight0     = 0.7f;
            WaveHeight1     = 0.4f;
            WaveLength0     = 0.2f;
            WaveLength1     = 0.02f;

            BlendAmount     = 0.5f;
            TintColour      = Color.Aqua.ToVector3();

            // Zero bump amount, so bump maps have no effect until a value is set.
            BumpAmount      = 0f;
        }
        #endregion

        #region Serialization Methods
        /// <summary>
        /// Populates a System.Runtime.Serialization.SerializationInfo with the data needed to serialize the target object.<para/>
        /// <para/>
        /// Provided for hooking Serialization and LightingManager must also be Serializable.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo to populate with data.</param>
        /// <param name="context">The destination for this serialization.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // base object serialization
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
            info.AddValue("ReflectPlaneDist", _reflectPlaneDist);
            info.AddValue("ReflectAmount", _reflectAmount);
            info.AddValue("BlendAmount", _blendAmount);
            info.AddValue("TintColour", _tintColour);
            info.AddValue("BumpAmount", _bumpAmount);
        }

        /// <summary>
        /// This returns the height of the water wave at a given position
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public float GetWaveHeight(Vector2 position)
        {
            // Normalize wave normal directions
            Vector2 NormDir0 = Vector2.Normalize(new Vector2(WaveDir0x, WaveDir0y));
            // A zero direction vector gives NaN on normalising, and the height is then NaN.
            Vector2 NormDir1 = Vector2.Normalize(new Vector2(WaveDir1x, WaveDir1y));

            Vector2 WaveHeight = new Vector2(WaveHeight0, WaveHeight1);
            Vector2 WaveSpeed = new Vector2(WaveSpeed0, WaveSpeed1);
            Vector2 WaveLength = new Vector2(WaveLength0, WaveLength1);

            Vector2 waveTexCoord;
            waveTexCoord.X = Vector2.Dot(NormDir0, position);
            waveTexCoord.Y = Vector2.Dot(NormDir1, position); 

            // Time runs in hundredths of a second, and the result is scaled by 1/100. For example
            // with height 0.7 and a sine of 1 the term is 0.007.
            double waveHeight1 = (WaveHeight.X * Math.Sin(waveTexCoord.X / WaveLength.X + (_gameTime.TotalGameTime.TotalMilliseconds) / 100 * WaveSpeed.X)) / 100;
            // A wave length of zero divides by zero. _gameTime is null until the first Update, so
            // calling this before then throws.
            double waveHeight2 = (WaveHeight.Y * Math.Sin(waveTexCoord.Y / WaveLength.Y + (_gameTime.TotalGameTime.TotalMilliseconds) / 100 * WaveSpeed.Y)) / 100;

            // Add the two wave tranformations together
            return (float)(waveHeight1 + waveHeight2);
        }

        /// <summary>
        /// Initializes this object.  
        /// </summary>
        /// <param name="name">The initial object name.</param>
        /// <param name="infinitebounds">Force bounds for this object to be infinitely large.</param>
        protected override void Init(string name, bool infinitebounds)
        {
            base.Init(name, infinitebounds);

            // The visualiser is built before the effect loads, so it exists even if loading fails.
            InitPlaneVisualiser();

            // An effect already set, for example after deserialising, is kept and not reloaded.
            if (WaterEffect == null)
            {
                try 
                {
                    Effect effect = ContentRepository.DefaultContentRepository.Load<Effect>("Effects\\WaterForward");
                    // Cloned so that each water object sets its own parameters without changing
                    // the shared loaded effect.
                    WaterEffect = effect.Clone();
                }
                catch { throw new Exception("Unable to load Water effect");}
                
                // Ownership goes to the active scene interface, so this object must be made while
                // one exists.
                SceneInterface.ActiveSceneInterface.ResourceManager.AssignOwnership(WaterEffect);
            }

            _bumpTexFrame = 0;
            // Bump textures load once per instance; Init runs again only if the list is null.
            if (_bumpTextures == null)
            {
                _bumpTextures = new List<Texture2D>();

                try 
                {
                    // All 100 frames must exist, named Frame_0 to Frame_99; one missing frame
                    // fails the whole Init.
                    for (int x = 0; x < 100; x++)
                    {
                        string filename = "Frame_" + x.ToString();
                        _bumpTextures.Add(ContentRepository.DefaultContentRepository.Load<Texture2D>
                            ("Textures\\Water normal maps\\" + filename));
                    }
                }
                catch { throw new Exception("Unable to load water normal maps"); }
            }
        }

        /// <summary>
        /// Render any custom graphics for this object with a scene state.
        /// </summary>
        /// <param name="scenestate">The currently active scene state.</param>
        public override void RenderCustomPass(ISceneState scenestate)
        {
            // base render pass
            base.RenderCustomPass(scenestate);

            // States with no frame buffers leave the earlier lighting maps bound.
            if (scenestate.FrameBuffers == null)
                return;

            _lightingDiffuse = scenestate.FrameBuffers.GetBuffer(FrameBufferType.Lighting, false);
            _lightingSpecular = scenestate.FrameBuffers.GetBuffer(FrameBufferType.LightingSpecular, false);

            // assign textures
            WaterEffect.Parameters.GetParameterBySemantic("SCENELIGHTINGDIFFUSEMAP").SetValue(_lightingDiffuse);
            WaterEffect.Parameters.GetParameterBySemantic("SCENELIGHTINGSPECULARMAP").SetValue(_lightingSpecular);
        }

        /// <summary>
        /// Rebuilds meshinfo files after changes to the mesh data.
        /// <para/>
        /// Overriding methods must call the base method at the begining or end of the
        /// new method.
        /// </summary>      
        protected override void RebuildMeshInfo()
        {
            base.RebuildMeshInfo();

            // Forced to Rendered on every mesh rebuild, overriding any earlier visibility setting.
            Visibility = ObjectVisibility.Rendered;
            // Plane height follows the mesh top, so editing the mesh overwrites a saved
            // ReflectPlaneDist.
            _reflectPlaneDist = ObjectBoundingBox.Max.Y;
        }

        /// <summary>
        /// Populates this object's data from info.
        /// <para/>
        /// Provided for hooking Serialization and LightingManager must also be Serializable.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo to populate with data.</param>
        /// <param name="context">The destination for this serialization.</param>
        public override void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Fields are written directly, not through the setters, so no Invalidate runs while
            // deserialising.
            base.SetObjectData(info, context);

            // Water variables
            SerializationHelper.DeserializeField(ref _WaveDir0x, info, "WaveDir0x");
            SerializationHelper.DeserializeField(ref _WaveDir0y, info, "WaveDir0y");
            SerializationHelper.DeserializeField(ref _WaveDir1x, info, "WaveDir1x");
            SerializationHelper.DeserializeField(ref _WaveDir1y, info, "WaveDir1y");
            SerializationHelper.DeserializeField(ref _WaveHeight0, info, "WaveHeight0");
            SerializationHelper.DeserializeField(ref _WaveHeight1, info, "WaveHeight1");
            SerializationHelper.DeserializeField(ref _WaveSpeed0, info, "WaveSpeed0");
            SerializationHelper.DeserializeField(ref _WaveSpeed1, info, "WaveSpeed1");
            SerializationHelper.DeserializeField(ref _WaveLength0, info, "WaveLength0");
            SerializationHelper.DeserializeField(ref _WaveLength1, info, "WaveLength1");
            SerializationHelper.DeserializeField(ref _reflectPlaneDist, info, "ReflectPlaneDist");
            SerializationHelper.DeserializeField(ref _reflectAmount, info, "ReflectAmount");
            SerializationHelper.DeserializeField(ref _blendAmount, info, "BlendAmount");
            SerializationHelper.DeserializeField(ref _tintColour, info, "TintColour");
            SerializationHelper.DeserializeField(ref _bumpAmount, info, "BumpAmount");
        }

        /// <summary>
        /// Update the enpoints updates.  For maximum performance place only asyncronous threaded
        /// updates (such as animation updates) in this method.
        /// </summary>
        public override void Update(GameTime gametime)
        {
            // Stored for GetWaveHeight, which keeps the wave phase in step with this frame's time.
            _gameTime = gametime;

            // RefractionTarget and ReflectionTarget must both be set before the first Update.
            WaterEffect.Parameters["RefractTexture"].SetValue(RefractionTarget.GetTexture());
            WaterEffect.Parameters["ReflectTexture"].SetValue(ReflectionTarget.GetTexture());
            // The frame bound here is the one chosen last Update, so the bump animation lags one
            // frame.
            WaterEffect.Parameters["BumpTexture"].SetValue(_bumpTextures[_bumpTexFrame]);

            UpdateReflectionPlane();
            // 12 frames a second over 100 textures, so the loop repeats every 100/12, about 8.3
            // seconds.
            _bumpTexFrame = ((int)(gametime.TotalGameTime.TotalSeconds * 12)) % _bumpTextures.Count;  
            
            base.Update(gametime);
        }

        private void UpdateReflectionPlane()
        {
            // Plane D is negative height: water at Y = 10 with offset 2 gives D = -12, a plane at
            // Y = 12.
            ReflectionPlane = new Plane(Vector3.Up, -World.Translation.Y - _reflectPlaneDist);
            WaterEffect.Parameters.GetParameterBySemantic("REFLECTPLANE").SetValue(new Vector4(ReflectionPlane.Normal, ReflectionPlane.D));
        }

        /// <summary>
        /// Invalidated the shader parameters to update based on changes to its properties
        /// </summary>
        protected override void Invalidated()
        {
            // water variables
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
            WaterEffect.Parameters.GetParameterBySemantic("BUMPAMOUNT").SetValue(_bumpAmount);

            // call base method to signal a change
            base.Invalidated();
        }

        /// <summary>
        /// The editor-only effect is half transparent so the plane does not hide the scene behind
        /// it.
        /// </summary>
        private void InitPlaneVisualiser()
        {
            _basicEffect = _basicEffect ?? new SunBurnBasicEffect(GraphicsDeviceMgr.GraphicsDevice);
            _basicEffect.Alpha = 0.5f;
            _basicEffect.DiffuseColor = Color.Aqua.ToVector3();
            _basicEffect.VertexColorEnabled = true;

            _triangleHelper = new TriangleRenderHelper();
        }

        private void UpdatePlaneVisualiser()
        {
            // The plane is rebuilt only while an editor is attached; with none, the triangle list
            // stays as it was.
            if (SceneInterface.ActiveSceneInterface.Editor.EditorAttached)
            {
                _triangleHelper.Clear();

                // Size grows with the world matrix's scale, so the quad scales with the object.
                float size = (World.Backward + World.Up + World.Right).Length() * 2;
                // Swapping the normal's components gives a vector at a right angle for the up
                // normal, (0,1,0) to (1,0,0), which spans the plane.
                Vector3 normal = new Vector3(ReflectionPlane.Normal.Y, ReflectionPlane.Normal.Z, ReflectionPlane.Normal.X) * size;
                
                Vector3 leftVector = Vector3.Normalize(Vector3.Cross(ReflectionPlane.Normal, normal));
                leftVector *= size;

                Vector3 topLeft = -normal - leftVector;
                Vector3 topRight = -normal + leftVector;
                Vector3 bottomLeft = normal + leftVector;
                Vector3 bottomRight = normal - leftVector;

                // The corners are lifted by the plane offset along the normal and moved to the
                // object's position.
                topLeft += (ReflectionPlane.Normal * _reflectPlaneDist) + World.Translation;
                topRight += (ReflectionPlane.Normal * _reflectPlaneDist) + World.Translation;
                bottomLeft += (ReflectionPlane.Normal * _reflectPlaneDist) + World.Translation;
                bottomRight += (ReflectionPlane.Normal * _reflectPlaneDist) + World.Translation;

                _triangleHelper.Submit(topLeft, topRight, bottomLeft, Color.Aqua);
                _triangleHelper.Submit(topLeft, bottomLeft, bottomRight, Color.Aqua);
                 
                // The same triangles with opposite winding, so the quad is seen from above and
                // from below.
                _triangleHelper.Submit(topLeft, bottomLeft, topRight, Color.Aqua);
                _triangleHelper.Submit(topLeft, bottomRight, bottomLeft, Color.Aqua);
            }
        }

        /// <summary>
        /// Renders an icon representing that this object in the editor.
        /// </summary>
        /// <param name="scenestate">The currently active scene state.</param>
        /// <param name="renderhelper">Container of primitive rendering helpers to batch
        /// primitive draws together for maximum performance.</param>
        /// <param name="highlighted">Specifies if editor is highlighting this object.</param>
        /// <param name="selected">Specifies if editor has this object selected.</param>
        /// <param name="sceneoccludedpass">
        /// Renders a scene occluded object if true, see remarks.
        /// </param>
        /// <remarks>
        /// Editors support rendering to object properties, such as lighting, over objects so that
        /// they may be easily located for direct editing.  The editor does this by rendering any of
        /// the objects currently selected two times (under scene geometry to fake an occlusion pass
        /// and over scene geometry to show objects that do not intersect scene geometry).  This
        /// mechanism is provided so that renderable elements of the scene other than 
        /// Model and SceneLight may also be rendered to the scene over other geometry.
        /// <para/>
        /// This method is called twice if the object is currently selected, once over scene geometry
        /// but under the editor icon (for an occlusion pass) and once again over everything as part
        /// of the actual editor icon render pass.
        /// <para/>
        /// This pass relies on background threaded sorting within the default editor, overriding to
        /// custom implmentations may exhibit slow editor performance (if you see this please consider
        /// releasing the edited object as source and making it public for community improvements).
        /// </remarks>
        public override void RenderEditorIcon(ISceneState scenestate, BoundingBoxRenderHelper renderhelper, bool highlighted, bool selected, bool sceneoccludedpass)
        {
            // Drawn only in the occluded pass of a selected object, so the plane draws once per
            // frame, not twice.
            if(sceneoccludedpass && selected)
            {
                UpdatePlaneVisualiser();

                _basicEffect.View = scenestate.View;
                _basicEffect.Projection = scenestate.Projection;

                _triangleHelper.Render(_basicEffect);
            }
            base.RenderEditorIcon(scenestate, renderhelper, highlighted, selected, sceneoccludedpass);
        }
        #endregion
    }
}
