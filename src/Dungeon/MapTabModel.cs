/*
 * Tells RegionScene the map tab opened, then returns the base tab-open result.
 */
using UnityEngine;
using QuareVia;

namespace Dungeon
{
    public class MapTabModel : TabPanelModel
    {
        public override bool TabOpen()
        {
            RegionScene.MapTabOpened();

            return base.TabOpen();
        }
    }
}
