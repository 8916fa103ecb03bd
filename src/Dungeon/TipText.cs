/*
 * Hands out tips one at a time from a fixed list for each category, stepping forward or back and
 * wrapping at either end. The position is remembered per category, so the next call carries on
 * from the last tip shown.
 */
namespace Dungeon {
	public static class TipText {
		public enum Category {
			GAME
		}

		/// <summary>
		/// Rows are indexed by the Category value, so each enum member needs a row in the same
		/// order.
		/// </summary>
		static readonly string[][]	s_tips = new string[][] {
			new string[] {	// GAME
				"Defeat all monsters in a dungeon and exit, saving progress, for a star.",
				"A potion is drunk by itself, restoring full health, when a hit would leave you at a quarter of your health or less.",
				"Tap the target button to switch between targets in reach.",
				"The action button picks your best attack for the target, or opens doors and stashes.",
				"Worn items lose condition in use. Repair them at the store before they break.",
				"Step on the exit to save your progress and leave the dungeon.",
				"At higher difficulty settings you may not abandon progress.",
				"The store sells common items and those you have identified in your plunder folio.",
				"Carry no more than eight items of one kind: the store will not let you leave with more.",
				"The mini map shows the areas you have visited.",
			}
		};
		/// <summary>
		/// One entry per category, starting at -1 so the first GetNextTip gives index 0.
		/// </summary>
		static int[]				s_index = new int[] { -1 };

		public static string GetNextTip (Category category)
		{
			return GetTip (category, 1);
		}
		public static string GetPreviousTip (Category category)
		{
			return GetTip (category, -1);
		}
		static string GetTip (Category category, int step)
		{
			string[] tips = s_tips[(int)category];
			// Adding tips.Length keeps the dividend non-negative for a step of -1. With 10 tips,
			// index 9 and step 1 give (9+1+10)%10 = 0, and index 0 and step -1 give 9.
			int index = (s_index[(int)category] + step + tips.Length) % tips.Length;
			s_index[(int)category] = index;
			return tips[index];
		}
	}
}
