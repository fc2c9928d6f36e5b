/*
 * Drives WaterRenderHelper and CustomObjectManager directly, without running the game. One test
 * checks that the helper needs an object manager implementing IWaterObjectManager, renders nothing
 * while there is no water and ignores a Render call made while it is already rendering. The other
 * follows how the manager tracks water as it is submitted, suspended, restored, removed and
 * cleared.
 */
using System;
using Microsoft.Xna.Framework;
using SunBurnWaterEntitySample;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;
using WaterRenderHelperLib;
using Xunit;

namespace Tests
{
    public class ManagerTests
    {
        [Fact]
        public void TheHelperRefusesAPlainObjectManagerAndReturnsAtOnceWithNoWaterOrWhileRendering()
        {
            SceneInterface plain = new SceneInterface();
            plain.CreateDefaultManagers(RenderingSystemType.Deferred, true);
            // A scene with only the default managers is refused by the constructor.
            Exception refusal = Assert.Throws<Exception>(() => new WaterRenderHelper(null, plain));
            Assert.Equal("ObjectManager must implement IWaterObjectManager", refusal.Message);

            Setup setup = new Setup();
            // The render manager clears, so the passes need no window's device.
            setup.Scene.RenderManager.ClearBackBufferEnabled = true;
            WaterRenderHelper helper = new WaterRenderHelper(null, setup.Scene);
            Action render = () => helper.Render(Matrix.Identity, Matrix.Identity, Setup.At(1), setup.Environment());
            Probe probe = new Probe();
            setup.Manager.Submit(probe);
            // With no water, Render returns before any pass reaches the probe.
            render();
            Assert.Empty(probe.Passes);

            setup.Manager.Submit(setup.SceneWater());
            // Each pass calls Render again; these nested calls return at once, so only the outer
            // call's two passes are recorded.
            probe.DuringPass = render;
            render();
            Assert.Equal(2, probe.Passes.Count);
            Assert.False(WaterRenderHelper.IsRendering);
        }

        [Fact]
        public void TheManagerRecordsItsWaterAndSuspendsAndRestoresItOnce()
        {
            SceneInterface scene = new SceneInterface();
            CustomObjectManager manager = new CustomObjectManager(scene);
            ReflectRefractWater water = new ReflectRefractWater();
            Probe other = new Probe();

            // Suspending no water leaves nothing to restore.
            manager.SuspendWaterBasedEntities();
            manager.Submit(water);
            manager.Submit(other);
            manager.RestoreWaterBasedEntities();
            Assert.Equal(new SceneEntity[] { water, other }, manager.Objects);
            Assert.Same(water, Assert.Single(manager.WaterBasedEntities));

            manager.SuspendWaterBasedEntities();
            // A second suspend and a second restore change nothing: the water leaves the objects
            // once and comes back once, now after other.
            manager.SuspendWaterBasedEntities();
            Assert.Equal(new SceneEntity[] { other }, manager.Objects);
            Assert.Same(water, Assert.Single(manager.WaterBasedEntities));
            manager.RestoreWaterBasedEntities();
            manager.RestoreWaterBasedEntities();
            Assert.Equal(new SceneEntity[] { other, water }, manager.Objects);

            // Remove and Clear drop the water from the water list as well as from the objects.
            manager.Remove(water);
            Assert.Empty(manager.WaterBasedEntities);
            Assert.Equal(new SceneEntity[] { other }, manager.Objects);
            manager.Submit(water);
            manager.Clear();
            Assert.Empty(manager.WaterBasedEntities);
            Assert.Empty(manager.Objects);
        }
    }
}
