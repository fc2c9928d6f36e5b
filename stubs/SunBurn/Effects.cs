// Stand-in for SynapseGaming.LightingSystem.Effects and .Effects.Deferred: the engine's effects.
// Nothing is drawn with them here. Only the members the project calls.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SynapseGaming.LightingSystem.Effects
{
    /// <summary>
    /// Marks an effect that the deferred renderer draws with.
    /// </summary>
    public interface IDeferredObjectEffect
    {
    }

    public class SunBurnBasicEffect
    {
        public SunBurnBasicEffect(GraphicsDevice device) { }

        public float Alpha { get; set; }
        public Vector3 DiffuseColor { get; set; }
        public bool VertexColorEnabled { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
    }
}

namespace SynapseGaming.LightingSystem.Effects.Deferred
{
    /// <summary>
    /// An effect, loaded like any other, that the deferred renderer draws with.
    /// </summary>
    public class DeferredSasEffect : Effect, IDeferredObjectEffect
    {
        internal DeferredSasEffect(ContentManager content, IList<KeyValuePair<string, string>> entries) : base(content, entries) { }

        private DeferredSasEffect(DeferredSasEffect cloneSource) : base(cloneSource)
        {
            DoubleSided = cloneSource.DoubleSided;
        }

        public bool DoubleSided { get; set; }

        public override Effect Clone() { return new DeferredSasEffect(this); }
    }
}
