#region Using Statements
using System;
using System.Collections.Generic;

using WaterRenderHelperLib;
using Microsoft.Xna.Framework;

using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;
#endregion

namespace SunBurnWaterEntitySample
{
	/// <summary>
	/// Object manager that keeps track of water entities so they can be suspended and restored.
	/// </summary>
  public class CustomObjectManager : ObjectManager, IWaterObjectManager
	{
		/// <summary>
		/// This is true only while the water entities are out of the base manager. Suspending an
		/// empty list leaves it false, so the later restore does nothing.
		/// </summary>
		private bool _waterSuspended;
		private List<BaseWater> _waterEntities;

		public List<BaseWater> WaterBasedEntities { get { return _waterEntities; } }

		public CustomObjectManager(IManagerServiceProvider provider) : base(provider) { CommonConstructor(); }
		public CustomObjectManager(IManagerServiceProvider provider, BoundingBox worldboundingbox, int worldtreemaxdepth) : base (provider, worldboundingbox, worldtreemaxdepth) { CommonConstructor(); }

		private void CommonConstructor()
		{
			this._waterEntities = new List<BaseWater>();
		}

		public override void Clear()
		{
			// The list is cleared together with the base manager, so a later restore cannot bring
			// back entities that belong to a cleared scene.
			WaterBasedEntities.Clear();
			base.Clear();
		}

		public override void Move(SceneEntity obj)
		{
			base.Move(obj);
		}

		public override void Remove(SceneEntity obj)
		{
			if (obj is BaseWater)
			{
				// Keeps the list in step with the base manager, so a restore does not submit a
				// removed entity again.
				WaterBasedEntities.Remove(obj as BaseWater);
			}

			base.Remove(obj);
		}

		/// <summary>
		/// base.Submit is used so the entities go back into the engine without being added to the
		/// list a second time.
		/// </summary>
		public void RestoreWaterBasedEntities()
		{
			// No need to restore if they aren't suspended.
			if(!_waterSuspended)
				return;

			// Put all the water items back into the engine.
			for (int i = 0; i < WaterBasedEntities.Count; i++)
				base.Submit(WaterBasedEntities[i]);

			// Update the toggle.
			_waterSuspended = false;
		}

		/// <summary>
		/// base.Remove is used so the entities leave the engine but stay in the list for the
		/// restore.
		/// </summary>
		public void SuspendWaterBasedEntities()
		{
			// No need to suspend if already suspended.
			if (_waterSuspended)
				return;

			// Remove all the water items from the engine.
			for (int i = 0; i < WaterBasedEntities.Count; i++)
				base.Remove(WaterBasedEntities[i]);

			// Update the toggle.
			if(WaterBasedEntities.Count > 0)
				_waterSuspended = true;
		}

		public override void Submit(SceneEntity obj)
		{
			if (obj is BaseWater)
			{
				WaterBasedEntities.Add(obj as BaseWater);
			}

			base.Submit(obj);
		}
	}
}
