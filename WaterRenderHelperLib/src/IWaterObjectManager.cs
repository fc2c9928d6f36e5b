/*
 * Extends the lighting system's object manager with a list of water entities and one call each to
 * suspend and restore them.
 */
using System.Collections.Generic;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Editor;
using SynapseGaming.LightingSystem.Effects;

namespace WaterRenderHelperLib
{
	public interface IWaterObjectManager : IObjectManager
	{
		/// <summary>
		/// The getter returns a mutable List, so callers can add or remove water entities directly.
		/// </summary>
		List<BaseWater> WaterBasedEntities { get; }
		void SuspendWaterBasedEntities();
		void RestoreWaterBasedEntities();
	}
}
