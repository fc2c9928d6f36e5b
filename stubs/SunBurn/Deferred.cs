// Stand-in for SynapseGaming.LightingSystem.Rendering.Deferred: the deferred render manager,
// which draws nothing (see BaseRenderManager). Only the members the project calls.
using SynapseGaming.LightingSystem.Core;

namespace SynapseGaming.LightingSystem.Rendering.Deferred
{
    public class DeferredRenderManager : BaseRenderManager
    {
        public DeferredRenderManager(SceneInterface sceneinterface) : base(sceneinterface) { }

        public bool DepthFillOptimizationEnabled { get; set; }
        public bool OcclusionQueryEnabled { get; set; }
    }
}
