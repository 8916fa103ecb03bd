/*
 * Runs pickups through Inventory's private AddPlunder, called by reflection, against the game's
 * own helmet and potion data loaded through Resources. The constructor points UNITY_DATA_PATH at
 * the Data folder beside the test assembly so those loads find the assets. The test builds its
 * state in order: a save with SELL_COMMON on, a Master holding that save, Master's static
 * instance, the three plunder factories, and only then the plunders. Dispose clears the static
 * instance and destroys the object, so a later test in the "Game" collection never meets this
 * test's Master.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Fields;

namespace Dungeon.Tests
{
    // Drops and the pack: what a pickup does (Inventory.AddDrop through AddPlunder) to the game's own helmets and potions.
    [Collection("Game")]
    public class PackTests : IDisposable
    {
        /// <summary>
        /// Holds the Master component the test adds; Dispose destroys it.
        /// </summary>
        private readonly GameObject m_master = new GameObject("Master");

        public PackTests()
        {
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.Combine(AppContext.BaseDirectory, "Data")); // the game's data
        }

        public void Dispose()
        {
            // Cleared before the object is destroyed, so nothing reaching Master's singleton
            // afterwards finds a destroyed component.
            typeof(Master).GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            UnityEngine.Object.DestroyImmediate(m_master);
        }

        [Fact]
        public void GearGoesInADuplicateMendsOrIsCashedAndAutoSellSellsWhatTheSettingsName()
        {
            GameSave save = new GameSave();
            save.SetSetting(GameSave.Setting.SELL_COMMON, 1); // common gear, not +1
            Master master = m_master.AddComponent<Master>();
            Set(master, "m_emptyPotion", Resources.LoadAll<PotionData>("Dungeon/Plunders/Potions")[0],
                "m_emptyTreasure", Resources.LoadAll<TreasureData>("Dungeon/Plunders/Treasures")[0], "m_gameSaves", new[] { save }, "m_gameSaveSlot", 0);
            // Installs this Master as the singleton; the pack and plunder calls below run after
            // it, so they see this save and its SELL_COMMON setting.
            typeof(Master).GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, master);
            // The factories are set up before any Plunder.GetByData or Helmet.Factory call below.
            Helmet.SetupFactory();
            Potion.SetupFactory();
            Treasure.SetupFactory();
            Dictionary<string, HelmetData> helmets = Resources.LoadAll<HelmetData>("Dungeon/Plunders/Helmets").ToDictionary(h => h.name);
            Inventory pack = new Inventory(null, new List<PlunderSave>());
            // Builds a cap with degrade 3 through Helmet's private static Factory, so the next cap
            // that arrives has a worn copy to mend.
            Plunder wornCap = (Plunder)typeof(Helmet).GetMethod("Factory", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { helmets["Cap"], new PlunderSave { type = "Helmet", variant = "Cap", degrade = 3 } });

            Assert.Equal("PACK", Add(pack, wornCap, Inventory.AutoSell.DISABLED));
            Assert.Equal("UPGRADE", Add(pack, Plunder.GetByData(helmets["Cap"]), Inventory.AutoSell.ENABLED)); // the worn one as good as new
            Assert.Equal("CASH", Add(pack, Plunder.GetByData(helmets["Cap"]), Inventory.AutoSell.ENABLED)); // no better: sold
            Assert.Equal("CASH", Add(pack, Plunder.GetByData(helmets["Hood"]), Inventory.AutoSell.ENABLED)); // common: sold
            Assert.Equal("PACK", Add(pack, Plunder.GetByData(helmets["SturdyHelm"]), Inventory.AutoSell.ENABLED)); // +1: kept
            Assert.Equal("PACK", Add(pack, Plunder.GetByData(helmets["Helm"]), Inventory.AutoSell.DISABLED)); // a reward: kept
            Potion potion = (Potion)Plunder.GetByData(Resources.LoadAll<PotionData>("Dungeon/Plunders/Potions")[0]);
            potion.Add(2);
            // Two uses are added first, so the pack's potion count can be checked as 2 once it is
            // taken in, even with auto-sell enabled.
            Assert.Equal("PACK", Add(pack, potion, Inventory.AutoSell.ENABLED));
            Assert.Equal(2, pack.potion.uses);

            // Traced through the adds above: the worn cap is mended to degrade 0, the second cap
            // and the hood are cashed, and the sturdy helm and the helm are kept, in that order.
            Assert.Equal(new[] { "Cap:0", "SturdyHelm:0", "Helm:0" },
                pack.GetSave().Where(p => p.type == "Helmet").Select(p => p.variant + ":" + p.degrade));
        }

        /// <summary>
        /// Calls the private AddPlunder with the plunder, the auto-sell mode and two trailing
        /// nulls, and returns the name of the result it gives, such as "PACK", "UPGRADE" or "CASH".
        /// </summary>
        private static string Add(Inventory pack, Plunder plunder, Inventory.AutoSell autoSell)
        {
            object[] args = { plunder, autoSell, null, null };
            return typeof(Inventory).GetMethod("AddPlunder", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pack, args).ToString();
        }
    }
}
