/*
 * Defines a readied action slot; GetSave keeps the plunder's save and the auto-use flag, but not
 * the action.
 */
namespace Dungeon
{
	public struct ReadySlot
	{
		public Plunder plunder;
		public ActionInterface action;
		public bool autoUse;

		public ReadySave GetSave()
		{
			ReadySave save = new ReadySave();
			save.plunder = (plunder != null) ? plunder.GetSave() : null;
			save.autoUse = autoUse;
			return save;
		}
	}
}
