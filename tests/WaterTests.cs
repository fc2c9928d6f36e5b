/*
 * Checks the two water types, deferred ReflectRefractWater and forward ReflectiveWaterForward,
 * through Setup, which builds the game's scene and content without running it. The tests cover
 * what Update binds into each water's own effect, how loading fails when content is missing, the
 * wave-height formula, saving and loading through SerializationInfo, the forward custom pass,
 * forward rendering against frame buffers and the editor plane. Most theories run the same checks
 * on both types, with the forward water given Scene1's water's data through its saved values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;
using WaterRenderHelperLib;
using Xunit;

namespace Tests
{
    public class WaterTests
    {
        static readonly StreamingContext Context = new StreamingContext(StreamingContextStates.File);

        /// <summary>
        /// Deferred water is the water of Scene1; forward water is made and given that water's
        /// saved data.
        /// </summary>
        static BaseWater Made(Setup setup, Type type)
        {
            ReflectRefractWater sceneWater = setup.SceneWater();
            if (type == typeof(ReflectRefractWater))
                return sceneWater;
            // Saving Scene1's water into this info and loading it into a new forward water gives
            // both types the same values, so the theories can expect the same numbers.
            SerializationInfo info = new SerializationInfo(type, new FormatterConverter());
            sceneWater.GetObjectData(info, Context);
            BaseWater water = new ReflectiveWaterForward();
            water.SetObjectData(info, Context);
            return water;
        }

        static EffectParameter Semantic(BaseWater water, string semantic)
        {
            return water.WaterEffect.Parameters.GetParameterBySemantic(semantic);
        }

        /// <summary>
        /// The Assert.Same checks rely on a repeated load of the same name returning the same
        /// texture object.
        /// </summary>
        static Texture2D Frame(int number)
        {
            return ContentRepository.DefaultContentRepository.Load<Texture2D>(@"Textures\Water normal maps\Frame_" + number);
        }

        /// <summary>
        /// A scene state for one frame at 1 s with identity view and projection, carrying the given
        /// frame buffers, or none for null.
        /// </summary>
        static SceneState State(FrameBuffers buffers)
        {
            SceneState state = new SceneState();
            state.BeginFrameRendering(Matrix.Identity, Matrix.Identity, Setup.At(1), null, buffers, true);
            return state;
        }

        [Theory]
        [InlineData(typeof(ReflectRefractWater), @"Effects\Water")]
        [InlineData(typeof(ReflectiveWaterForward), @"Effects\WaterForward")]
        public void AWaterGetsItsOwnEffectAndBindsItsValuesTexturesPlaneAndBumpFrameOnUpdate(Type type, string effectAsset)
        {
            BaseWater water = Made(new Setup(), type);
            water.Update(Setup.At(10.5));
            EffectParameterCollection effect = water.WaterEffect.Parameters;
            // After the first update the bump texture is frame 0; the second update at the same
            // time moves it to frame 26.
            Assert.Same(Frame(0), effect["BumpTexture"].GetValueTexture2D());
            water.Update(Setup.At(10.5));

            // The water holds a clone rather than the repository's loaded effect, so its parameter
            // values are its own.
            Assert.NotSame(ContentRepository.DefaultContentRepository.Load<Effect>(effectAsset), water.WaterEffect);
            Assert.Equal(0.5f, Semantic(water, "WaveDir0x").GetValueSingle());
            Assert.Equal(0.75f, Semantic(water, "WaveDir1y").GetValueSingle());
            Assert.Equal(0.1f, Semantic(water, "WaveSpeed1").GetValueSingle());
            Assert.Equal(0.5f, Semantic(water, "BlendAmount").GetValueSingle());
            Vector3 tint = Semantic(water, "TintColour").GetValueVector3();
            Assert.Equal(new[] { 0, 1, 1f }, new[] { tint.X, tint.Y, tint.Z });
            // The refraction and reflection textures are the ones its render targets give.
            Assert.Same(water.RefractionTarget.GetTexture(), effect["RefractTexture"].GetValueTexture2D());
            Assert.Same(water.ReflectionTarget.GetTexture(), effect["ReflectTexture"].GetValueTexture2D());
            // 10.5 s at 12 frames a second is frame 126, that is 26.
            Assert.Same(Frame(26), effect["BumpTexture"].GetValueTexture2D());

            // The mesh rebuild put the plane at the top of the model, 0.5 above the water at y = 2.
            Assert.Equal(0.5f, ((IReflectiveWater)water).ReflectPlaneDist);
            Vector4 plane = Semantic(water, "REFLECTPLANE").GetValueVector4();
            Assert.Equal(new[] { 0, 1, 0, -2.5f }, new[] { plane.X, plane.Y, plane.Z, plane.W });
            // Deferred water hands its effect to its single renderable mesh and is Visible;
            // forward water sets it on the model's first mesh part and is Rendered.
            if (type == typeof(ReflectRefractWater))
            {
                Assert.Same(water.WaterEffect, Assert.Single(water.RenderableMeshes).Effect);
                Assert.Equal(ObjectVisibility.Visible, water.Visibility);
            }
            else
            {
                Assert.Same(water.WaterEffect, water.ModelAsset.Asset.Meshes[0].MeshParts[0].Effect);
                Assert.Equal(ObjectVisibility.Rendered, water.Visibility);
            }
        }

        [Theory]
        [InlineData(typeof(ReflectRefractWater), @"Effects/Water", "Unable to load Water effect")]
        [InlineData(typeof(ReflectiveWaterForward), @"Effects/WaterForward", "Unable to load Water effect")]
        [InlineData(typeof(ReflectRefractWater), @"Textures/Water normal maps/Frame_99", "Unable to load water normal maps")]
        [InlineData(typeof(ReflectiveWaterForward), @"Textures/Water normal maps/Frame_99", "Unable to load water normal maps")]
        public void AMissingEffectOrNormalMapFailsWithItsOwnMessage(Type type, string missing, string message)
        {
            // Made for what its constructor sets up: the active scene interface and the game's
            // content.
            new Setup();
            string content = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content");
            // A new random folder under the temp path, so deleting a file there leaves the real
            // Content folder as it is.
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            foreach (string file in Directory.GetFiles(content, "*", SearchOption.AllDirectories))
            {
                // Each copy keeps its path relative to Content, with root in place of the Content
                // folder.
                string copy = root + file.Substring(content.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            File.Delete(Path.Combine(root, missing));
            try
            {
                // The repository is loaded from the copy, so the water's loading meets the deleted
                // file.
                new ContentManager(null) { RootDirectory = root }.Load<ContentRepository>("Content");
                BaseWater water = (BaseWater)Activator.CreateInstance(type);
                // Assert.Throws<Exception> matches that exact type and not a subclass, and the
                // message names the kind of asset that could not be loaded.
                Exception failure = Assert.Throws<Exception>(() => water.SetObjectData(new SerializationInfo(type, new FormatterConverter()), Context));
                Assert.Equal(message, failure.Message);
            }
            finally
            {
                // Runs even when an assertion fails, so no copy is left in the temp folder.
                Directory.Delete(root, true);
            }
        }

        [Theory]
        [InlineData(typeof(ReflectRefractWater))]
        [InlineData(typeof(ReflectiveWaterForward))]
        public void APropertyChangeReachesTheEffectOnlyThroughTheNextUpdate(Type type)
        {
            BaseWater water = Made(new Setup(), type);
            water.Update(Setup.At(1));
            ((dynamic)water).WaveHeight0 = 3f;
            // Still 0.7: the effect keeps the value bound by the last update until the next one.
            Assert.Equal(0.7f, Semantic(water, "WaveHeight0").GetValueSingle());
            water.Update(Setup.At(2));
            Assert.Equal(3f, Semantic(water, "WaveHeight0").GetValueSingle());
        }

        [Theory]
        [InlineData(typeof(ReflectRefractWater))]
        [InlineData(typeof(ReflectiveWaterForward))]
        public void TheWaveHeightIsTheSumOfTheTwoWavesAtTheTimeOfTheLastUpdate(Type type)
        {
            dynamic water = Made(new Setup(), type);
            water.Update(Setup.At(2));
            // The default directions, heights, lengths and speeds at (3, 4); 2 s are 20 tenths.
            double along0 = (0.5 * 3 + 0.5 * 4) / Math.Sqrt(0.5 * 0.5 + 0.5 * 0.5);
            double along1 = (0.4 * 3 + 0.75 * 4) / Math.Sqrt(0.4 * 0.4 + 0.75 * 0.75);
            // Each wave is height * sin(distance along its unit direction / length + tenths *
            // speed), and the sum is divided by 100. Here along0 = 3.5 / 0.7071 = 4.95 and along1
            // = 4.2 / 0.85 = 4.94, so the first term is 0.7 * sin(24.75 + 8) and the second 0.4 *
            // sin(247.06 + 2).
            double expected = (0.7 * Math.Sin(along0 / 0.2 + 20 * 0.4) + 0.4 * Math.Sin(along1 / 0.02 + 20 * 0.1)) / 100;
            // Compared to five decimals, as the method's result is a float.
            Assert.Equal(expected, (float)water.GetWaveHeight(new Vector2(3, 4)), 5);
        }

        [Fact]
        public void SavedValuesLoadBackAndAMissingValueIsKeptByDeferredWaterButRefusedByForwardWater()
        {
            Setup setup = new Setup();
            ReflectRefractWater saved = setup.SceneWater();
            string[] names = { "WaveDir0x", "WaveDir0y", "WaveDir1x", "WaveDir1y", "WaveSpeed0", "WaveSpeed1", "WaveHeight0",
                "WaveHeight1", "WaveLength0", "WaveLength1", "ReflectPlaneDist", "ReflectAmount", "BlendAmount", "BumpAmount" };
            // Each of the fourteen properties gets its own value, 1.5 up to 14.5, so a swapped
            // entry shows in the comparison.
            for (int i = 0; i < names.Length; i++)
                typeof(ReflectRefractWater).GetProperty(names[i]).SetValue(saved, i + 1.5f);
            saved.TintColour = new Vector3(0.1f, 0.2f, 0.3f);
            SerializationInfo info = new SerializationInfo(typeof(ReflectRefractWater), new FormatterConverter());
            saved.GetObjectData(info, Context);

            ReflectRefractWater loaded = new ReflectRefractWater();
            loaded.SetObjectData(info, Context);
            SerializationInfo again = new SerializationInfo(typeof(ReflectRefractWater), new FormatterConverter());
            loaded.GetObjectData(again, Context);
            Func<SerializationInfo, object[]> values = data =>
            {
                List<object> entries = new List<object>();
                foreach (SerializationEntry entry in data)
                    entries.Add(Tuple.Create(entry.Name, entry.Value));
                return entries.ToArray();
            };
            Assert.Equal(18, values(info).Length);
            // Loading and saving again gives the same names and values in the same order.
            Assert.Equal(values(info), values(again));

            SerializationInfo partial = new SerializationInfo(typeof(ReflectRefractWater), new FormatterConverter());
            foreach (SerializationEntry entry in info)
                if (entry.Name != "BumpAmount")
                    partial.AddValue(entry.Name, entry.Value);
            // BumpAmount is 7 beforehand, so a 7 after loading shows the missing entry left the
            // property as it was.
            ReflectRefractWater kept = new ReflectRefractWater { BumpAmount = 7 };
            kept.SetObjectData(partial, Context);
            Assert.Equal(7, kept.BumpAmount);
            Assert.Equal(1.5f, kept.WaveDir0x);
            // Forward water needs every value and fails on the missing one.
            Assert.Throws<SerializationException>(() => new ReflectiveWaterForward().SetObjectData(partial, Context));
        }

        [Fact]
        public void TheForwardCustomPassBindsTheMapsOfAStateWithFrameBuffersAndKeepsThemOtherwise()
        {
            BaseWater water = Made(new Setup(), typeof(ReflectiveWaterForward));
            FrameBuffers buffers = new FrameBuffers(DetailPreference.Low, DetailPreference.Low);
            // A state with frame buffers binds the depth, diffuse lighting and specular lighting
            // maps; the following state without buffers leaves those bindings in place.
            water.RenderCustomPass(State(buffers));
            water.RenderCustomPass(State(null));
            Assert.Same(buffers.GetBuffer(FrameBufferType.DepthAndSpecularPower, false), Semantic(water, "DEPTHANDSPECULARPOWERMAP").GetValueTexture2D());
            Assert.Same(buffers.GetBuffer(FrameBufferType.Lighting, false), Semantic(water, "SCENELIGHTINGDIFFUSEMAP").GetValueTexture2D());
            Assert.Same(buffers.GetBuffer(FrameBufferType.LightingSpecular, false), Semantic(water, "SCENELIGHTINGSPECULARMAP").GetValueTexture2D());
        }

        [Fact]
        public void ForwardRenderingDrawsOnlyTheForwardWaterThatTheCameraSees()
        {
            Setup setup = new Setup();
            WaterRenderHelper helper = new WaterRenderHelper(null, setup.Scene);
            // Two forward waters with the same data, plus Scene1's deferred water, which the
            // asserts expect forward rendering to leave alone.
            BaseWater seen = Made(setup, typeof(ReflectiveWaterForward)), behind = Made(setup, typeof(ReflectiveWaterForward)), deferred = setup.SceneWater();
            // Moved to z = 1000, 700 units behind a camera at z = 300 that looks toward the
            // origin, and past its 500 far plane as well.
            behind.World = new Matrix(System.Numerics.Matrix4x4.CreateTranslation(0, 2, 1000));
            foreach (BaseWater water in new[] { seen, behind, deferred })
            {
                setup.Manager.Submit(water);
                water.Update(Setup.At(1));
            }
            FrameBuffers buffers = new FrameBuffers(DetailPreference.Low, DetailPreference.Low);
            helper.ForwardRenderWater(Matrix.CreateLookAt(new Vector3(0, 50, 300), new Vector3(), Vector3.Up),
                Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(70), 4 / 3f, 0.1f, 500), State(buffers));

            Assert.Same(buffers.GetBuffer(FrameBufferType.Lighting, false), Semantic(seen, "SCENELIGHTINGDIFFUSEMAP").GetValueTexture2D());
            // Never bound, so the parameter still holds null.
            Assert.Null(Semantic(behind, "SCENELIGHTINGDIFFUSEMAP").GetValueTexture2D());
            Assert.Null(Semantic(deferred, "DEPTHANDSPECULARPOWERMAP").GetValueTexture2D());
        }

        [Theory]
        [InlineData(typeof(ReflectRefractWater))]
        [InlineData(typeof(ReflectiveWaterForward))]
        public void TheEditorPlaneIsDrawnAtThePlaneHeightOnlyForASelectedWaterWithAnEditorAttached(Type type)
        {
            Setup setup = new Setup();
            BaseWater water = Made(setup, type);
            water.Update(Setup.At(1));
            // The editor plane's triangle helper is read from a private field so the test can see
            // what was drawn.
            TriangleRenderHelper plane = (TriangleRenderHelper)type.GetField("_triangleHelper", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(water);
            SceneState state = State(null);
            // Nothing is drawn without an attached editor, nor with one when either of the last
            // two flags is false.
            water.RenderEditorIcon(state, null, false, true, true);
            setup.Scene.Editor.EditorAttached = true;
            water.RenderEditorIcon(state, null, true, false, true);
            water.RenderEditorIcon(state, null, true, true, false);
            Assert.Empty(plane.Triangles);

            water.RenderEditorIcon(state, null, false, true, true);
            // Four triangles, all at the plane height 2.5, 0.5 above the water at y = 2.
            Assert.Equal(4, plane.Triangles.Count);
            Assert.All(plane.Triangles.SelectMany(corners => corners), corner => Assert.Equal(2.5f, corner.Y));
            Vector3[] first = plane.Triangles[0];
            // The third triangle repeats the first with two corners swapped, the same face in
            // reverse winding.
            Assert.Equal(new[] { first[0], first[2], first[1] }, plane.Triangles[2]);
        }
    }
}
