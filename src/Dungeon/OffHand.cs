using UnityEngine;

namespace Dungeon
{
	/// <summary>
	/// OffHand specifier.
	/// </summary>
	public abstract class OffHand : Gadget
	{
		/// <summary>
		/// Sprite set for biped rendering.
		/// </summary>
		/// <value>The bipedal weapon.</value>
		public abstract BipedWeapon bipedSprites { get; }

		/// <summary>
		/// Set up.
		/// </summary>
		protected void InitializeOffHand(string name, PlunderData plunder, GadgetData data, BoostData boost, PlunderSave save)
		{
			// Passes every argument straight to the gadget setup. An off-hand adds no state of its
			// own here.
			InitializeGadget(name, plunder, data, boost, save);
		}
	}
}
