/*
 * Runs the sample game in its window through TestGame and checks it from outside: what it prints
 * and loads, how keys, the right mouse button, the cursor and an attached editor move its camera,
 * and how the water changes each frame's rendering. Each test hooks BeforeUpdate, which runs
 * before every update, to act at a chosen frame count, then reads what the game left behind once
 * Run returns. The camera tests call ProcessCameraInput themselves with a chosen elapsed time and
 * turn the view matrix it returns back into a world position and look direction with WorldPoint.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SunBurnWaterEntitySample;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;
using WaterRenderHelperLib;
using Xunit;
using Mouse = Microsoft.Xna.Framework.Input.Mouse;

namespace Tests
{
    public class GameTests
    {
        [Fact]
        public void TheGameOpensItsWindowLoadsTheSceneAndRunsUntilItExits()
        {
            // The console is redirected only while the constructor runs, so the lines counted
            // below are only the ones it writes.
            TextWriter standardOutput = Console.Out;
            StringWriter console = new StringWriter();
            Console.SetOut(console);
            TestGame game = new TestGame();
            Console.SetOut(standardOutput);
            Viewport viewport = new Viewport();
            // Overwritten on each update, so after Run it holds the client area that the last
            // update saw.
            game.BeforeUpdate = (g, t) => viewport = g.GraphicsDevice.Viewport;
            using (game)
                game.Run();

            // ExitAfter is 5 by default, so Run returns after the fifth update.
            Assert.Equal(5, game.Frames);
            Assert.Equal(new[] { 800, 600 }, new[] { viewport.Width, viewport.Height });
            Assert.Equal(3, console.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Length);
            CustomObjectManager manager = Assert.IsType<CustomObjectManager>(TestGame.Scene.ObjectManager);
            ReflectRefractWater water = Assert.IsType<ReflectRefractWater>(Assert.Single(manager.WaterBasedEntities));
            Assert.Equal("Water", water.Name);
            EffectParameterCollection effect = water.WaterEffect.Parameters;
            Assert.Equal(0.7f, effect.GetParameterBySemantic("WaveHeight0").GetValueSingle());
            Assert.Equal(0.02f, effect.GetParameterBySemantic("WaveLength1").GetValueSingle());
            Vector4 plane = effect.GetParameterBySemantic("REFLECTPLANE").GetValueVector4();
            // With a plane being the points where Normal . p + D = 0, (0, 1, 0, -2.5) is the
            // horizontal plane y = 2.5.
            Assert.Equal(new[] { 0, 1, 0, -2.5f }, new[] { plane.X, plane.Y, plane.Z, plane.W });
        }

        /// <summary>
        /// The world point that a view matrix puts at the given point of view space.
        /// </summary>
        static Vector3 WorldPoint(Matrix view, Vector3 inView)
        {
            // A view matrix maps a world point p to v = p * R + t, and origin is t, the image of
            // the world origin. Each row of R is the image of a unit axis minus origin, and for a
            // rotation R's inverse is its transpose, so p's component along axis i is (v - t) .
            // row i. For example, a view that only shifts by (0, 0, -10) has origin (0, 0, -10)
            // and rows equal to the axes, so view point (0, 0, 0) maps back to world (0, 0, 10).
            Vector3 origin = Vector3.Transform(new Vector3(), view), offset = inView - origin;
            Func<Vector3, float> along = axis =>
            {
                Vector3 row = Vector3.Transform(axis, view) - origin;
                return offset.X * row.X + offset.Y * row.Y + offset.Z * row.Z;
            };
            return new Vector3(along(new Vector3(1, 0, 0)), along(new Vector3(0, 1, 0)), along(new Vector3(0, 0, 1)));
        }

        static Vector3 Position(Matrix view) { return WorldPoint(view, new Vector3()); }
        /// <summary>
        /// View space looks along -Z, so this is the world direction the camera faces, of unit
        /// length for a rotation.
        /// </summary>
        static Vector3 Look(Matrix view) { return WorldPoint(view, new Vector3(0, 0, -1)) - Position(view); }

        static void AssertNear(Vector3 expected, Vector3 actual)
        {
            // Each component may differ by up to 0.01, so float rounding in the matrices does not
            // fail a check.
            Assert.Equal(new[] { expected.X, expected.Y, expected.Z }, new[] { actual.X, actual.Y, actual.Z }, (a, b) => Math.Abs(a - b) < 1e-2);
        }

        static Func<double, Matrix> Stepper(TestGame game, GameTime time)
        {
            // Keeps the frame's total time but puts in the given elapsed time, so the test decides
            // how many seconds of input each call covers, and returns the resulting view.
            return seconds => game.ProcessCameraInput(new GameTime(time.TotalGameTime, TimeSpan.FromSeconds(seconds)));
        }

        static void Key(Keys key, bool down)
        {
            // Calls the window's own protected key handler by reflection, so the key reaches the
            // game as if typed in the window.
            TestGame.Raise(down ? "OnKeyDown" : "OnKeyUp", new KeyEventArgs(key));
        }

        [Fact]
        public void HoldingWInTheWindowMovesTheCameraForwardByTheFrameTime()
        {
            Matrix before = new Matrix(), after = new Matrix();
            TestGame game = new TestGame();
            game.BeforeUpdate = (g, t) =>
            {
                // Frames is counted after each update, so this acts once, during the third update.
                if (g.Frames != 2)
                    return;
                // A zero elapsed time gives the current view without moving, as the reference
                // point.
                before = Stepper(g, t)(0);
                Key(Keys.W, true);
                after = Stepper(g, t)(0.5);
                // Released at once so the game's own later updates do not keep moving the camera.
                Key(Keys.W, false);
            };
            using (game)
                game.Run();

            // Half a second of W moves 50 units along the look direction, a speed of 100 units per
            // second.
            AssertNear(Position(before) + Look(before) * 50, Position(after));
        }

        [Fact]
        public void SMovesBackTheRightButtonSlowsThePitchIsClampedAndAnEditorHoldsTheCamera()
        {
            List<Matrix> views = new List<Matrix>();
            // Seven updates leave the fourth and fifth for the editor check before the sixth
            // detaches it.
            TestGame game = new TestGame { ExitAfter = 7 };
            game.BeforeUpdate = (g, t) =>
            {
                Func<double, Matrix> step = Stepper(g, t);
                if (g.Frames == 2)
                {
                    views.Add(step(0));
                    Key(Keys.S, true);
                    // S for 0.5 s moves back the same 50 units that W moves forward.
                    views.Add(step(0.5));
                    Key(Keys.S, false);
                    // With the right button held, W for 0.5 s moves only 12.5 units, a quarter of
                    // the normal speed.
                    TestGame.Raise("OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 400, 300, 0));
                    Key(Keys.W, true);
                    views.Add(step(0.5));
                    Key(Keys.W, false);
                    TestGame.Raise("OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 400, 300, 0));
                    // The cursor at the top edge of the client area turns the camera up, and a
                    // full second of it reaches the pitch limit checked below.
                    Mouse.SetPosition(400, 0);
                    views.Add(step(1));
                    // At the bottom edge, y = 600, the camera turns down to the opposite limit.
                    Mouse.SetPosition(400, 600);
                    views.Add(step(1));
                    // W stays held through the next updates while the editor is attached; views[5]
                    // shows that the camera did not move.
                    TestGame.Scene.Editor.EditorAttached = true;
                    Key(Keys.W, true);
                    // The next frames' time is long enough to show any movement.
                    Thread.Sleep(100);
                }
                else if (g.Frames == 5)
                {
                    Key(Keys.W, false);
                    TestGame.Scene.Editor.EditorAttached = false;
                    // Zero elapsed time adds no movement of its own, so any difference from
                    // views[4] would come from the updates in between.
                    views.Add(step(0));
                }
            };
            using (game)
                game.Run();

            AssertNear(Position(views[0]) - Look(views[0]) * 50, Position(views[1]));
            AssertNear(Position(views[1]) + Look(views[1]) * 12.5f, Position(views[2]));
            foreach (int i in new[] { 3, 4 })
            {
                Vector3 look = Look(views[i]);
                // The pitch stops 0.01 radians short of straight up or down: the look's horizontal
                // length is cos(pi/2 - 0.01) = sin(0.01), about 0.0100, checked to three decimals.
                Assert.Equal(i == 3 ? 1 : -1, Math.Sign(look.Y));
                Assert.Equal(Math.Sin(0.01), Math.Sqrt(look.X * look.X + look.Z * look.Z), 3);
            }
            AssertNear(Position(views[4]), Position(views[5]));
        }

        [Fact]
        public void EachFrameRendersTheWaterMapsWithTheWaterOutOfTheSceneAndThroughItsPlane()
        {
            Probe probe = new Probe();
            TestGame game = new TestGame();
            game.BeforeUpdate = (g, t) =>
            {
                // Submitted during the second update, so the probe is in the scene for every later
                // frame's rendering.
                if (g.Frames == 1)
                    TestGame.Scene.ObjectManager.Submit(probe);
            };
            using (game)
                game.Run();

            BaseWater water = ((CustomObjectManager)TestGame.Scene.ObjectManager).WaterBasedEntities[0];
            // Item1 separates the passes rendered for the water maps from those of the main scene.
            List<Tuple<bool, bool, ISceneState>> mapPasses = probe.Passes.Where(pass => pass.Item1).ToList();
            List<Tuple<bool, bool, ISceneState>> mainPasses = probe.Passes.Where(pass => !pass.Item1).ToList();
            Assert.NotEmpty(mainPasses);
            // Each main pass comes with two map passes.
            Assert.Equal(2 * mainPasses.Count, mapPasses.Count);
            // The water is out of the object manager during every map pass and in it during every
            // main pass.
            Assert.All(mapPasses, pass => Assert.False(pass.Item2));
            Assert.All(mainPasses, pass => Assert.True(pass.Item2));
            // The plane is y = 2.5, so (1, 0, 3) is the mirror image of (1, 5, 3).
            foreach (RenderTargetHelper target in new[] { water.RefractionTarget, water.ReflectionTarget })
                AssertNear(Vector3.Transform(new Vector3(1, 5, 3), water.SceneState.View), Vector3.Transform(new Vector3(1, 0, 3), target.SceneState.View));
            // The water's depth map is the one from the last main pass's frame buffers, so the
            // binding follows the latest frame.
            Assert.Same(mainPasses.Last().Item3.FrameBuffers.GetBuffer(FrameBufferType.DepthAndSpecularPower, false),
                water.WaterEffect.Parameters.GetParameterBySemantic("DEPTHANDSPECULARPOWERMAP").GetValueTexture2D());
            // After the frames the water is back among the scene's objects and the rendering flag
            // is cleared.
            Assert.Contains(water, ((ObjectManager)TestGame.Scene.ObjectManager).Objects);
            Assert.False(WaterRenderHelper.IsRendering);
        }
    }
}
