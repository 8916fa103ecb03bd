/*
 * Builds a dungeon arena and fills it with monsters. LoadTileStack stacks one start block, a run
 * of middle blocks and one end block into a tile stack, then hands it to the tile manager. Each
 * block is drawn at random, without repeats, from its own source stack. PopulateHorde sets level
 * plunder and derives an experience budget from the player's level. It then places monsters
 * through HordeData: a leader with guards or a boss, chosen by the dungeon's star count, then
 * general horde in rounds until the budget, locations or placeable monsters run out. The three
 * block bags stay on the asset between loads.
 */
using QuareVia;
using FunSound;
using FunTileCore;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Dungeon
{
    public class DungeonData : ScriptableObject, ArenaInterface
    {
        public const string DATA_FOLDER = "Maps";

        #region Configuration

        /// <summary>
        /// Level bounds are reported through ArenaInterface. levelMin also sets the lowest
        /// encounter level used in PopulateHorde.
        /// </summary>
        [Header("Level")]
        [SerializeField] private int m_levelMin;
        [SerializeField] private int m_levelMax;

        /// <summary>
        /// Compared by ValidateRegion and used for the display name; a null region gives an empty
        /// display string.
        /// </summary>
        [Header("Dungeon")]
        [SerializeField] private RegionData m_region;
        [SerializeField] private DungeonLevel m_levelData;
        [SerializeField] private AudioClip m_ambientClip;

        [Header("Horde")]
        [SerializeField] private HordeData m_denizens;

        #endregion

        #region Arena

        //type
        public ArenaInterface arena { get { return this; } }

        //interface methods
        string ArenaInterface.key { get { return GetType().Name + ":" + name; } }
        string ArenaInterface.name { get { return name; } }
        string ArenaInterface.display { get { return m_region != null ? m_region.displayName : string.Empty; } }
        bool ArenaInterface.enableLOS { get { return true; } }
        RegionData ArenaInterface.region { get { return m_region; } }
        int ArenaInterface.levelMin { get { return m_levelMin; } }
        int ArenaInterface.levelMax { get { return m_levelMax; } }
        RegionData.Kind ArenaInterface.kind { get { return RegionData.Kind.DUNGEON; } }
        /// <summary>
        /// Only logs a mismatch; the region stored on the asset is left unchanged.
        /// </summary>
        public void ValidateRegion(RegionData region)
        {
            if (region != m_region)
            {
                Debug.LogError("Dungeon region mismatch: " + name);
            }
        }

        void ArenaInterface.LoadTileStack(TileManager tileManager, Camera camera)
        {
            TileStack levelStack = CreateInstance<TileStack>();

            // At least three blocks are needed: one start, one end and dungeonLength - 2 middle
            // blocks. A configured length of 5 gives 1 + 3 + 1 blocks.
            int dungeonLength = Mathf.Max(3, Master.instance.dungeonLength);
            int blockSize = m_levelData.startStack.blockSize;
            // Block size comes from the start stack alone, and every later block is placed on rows
            // of that size, one row per levelY step.
            levelStack.InitializeStack(m_levelData.startStack, blockSize, blockSize * dungeonLength);

            int levelY = 0;
            // Seeds Unity's random generator from the raw bit pattern of the elapsed real time, so
            // block choices and rotations differ between loads.
            Random.InitState(System.BitConverter.ToInt32(System.BitConverter.GetBytes(Time.realtimeSinceStartup), 0));

            // The order matters because levelY is shared by reference: the start block lands on
            // row 0, the middle blocks on the following rows and the end block on the last row.
            RandomDungeon(levelStack, ref levelY, m_levelData.startStack, m_startBlockList, 1, false);
            RandomDungeon(levelStack, ref levelY, m_levelData.lineStack, m_lineBlockList, dungeonLength - 2, true);
            RandomDungeon(levelStack, ref levelY, m_levelData.endStack, m_endBlockList, 1, false);

            int lineCount = 0;
            tileManager.InitializeLevel(levelStack, 1.0f, new Camera[] { camera }, 2, lineCount);

            tileManager.tileLayer.SetBorder(3, 4u, 0.0f);
            tileManager.tileLayer.Initialize();
        }

        void ArenaInterface.PopulateHorde
            (Player player, ref List<RoleLocation> locations, ref List<MonsterEntry> overflow)
        {
            //generate plunder list (pre-existing plunder is removed)
            List<ScriptableObject> plunderList = PlunderList.AddLevelPlunder(player.level);
            Stash.SetPlunder(plunderList);

            //calculate experience goal
            int encounterLevel = Mathf.Max(player.level, m_levelMin);
            // The budget uses the player's level but never less than the dungeon's minimum, so a
            // level 3 player in a levelMin 5 dungeon gets the level 5 budget.
            int experienceBudget = MonsterList.GetExperienceBudget(encounterLevel);
            // The star count picks the layout. Two or more places a leader with guards, fewer
            // places a boss, and one or more also adds brutes on each horde pass.
            int stars = Master.instance.GetDungeonStars(name);
            
            //add leader
            Monster leader = null;
            int guards = 0;
            if (stars >= 2)
            {
                //leader with guards
                leader = m_denizens.PopulateLeader(locations, null, ref guards);
                // Regular MONSTER locations join the pool only after the leader and guards have
                // been placed.
                RoleMonster.GetLocations(Monster.Role.MONSTER, locations);
            }

            //add bosses and brutes
            int brutes = 0;
            if (stars >= 2)
            {
                brutes += m_denizens.PopulateBrutes(locations, ref experienceBudget, overflow);
            }
            else
            {
                //boss (instead of leader)
                m_denizens.PopulateBoss(locations);
                // Without a leader, brutes follow the boss and draw from the same pool.
                brutes += m_denizens.PopulateBrutes(locations, ref experienceBudget, overflow);
            }

            // Remaining NPC locations are added before the horde loop starts.
            RoleNpc.GetRemainingLocations(locations);

            //add general horde
            int horde = 0;
            // Each pass asks HordeData for another batch of horde monsters. The pass stops on the
            // first matching condition below; otherwise it may add brutes and repeat, so the
            // budget is spent in rounds.
            while (true)
            {
                // Monsters that did not fit stay in overflow, which is why a non-empty overflow
                // stops further passes.
                int added = m_denizens.PopulateHorde(locations, ref experienceBudget, overflow);
                horde += added;
                if (experienceBudget < 0)
                {
                    Debug.Log("End population due to budget");
                    break;
                }
                else if (locations.Count < 1)
                {
                    Debug.Log("End population due to locations");
                    break;
                }
                else if (added < 1)
                {
                    Debug.Log("End population due to no add");
                    break;
                }
                else if (overflow.Count > 0)
                {
                    Debug.Log("End population due to overflow");
                    break;
                }
                else if (stars >= 1)
                {
                    brutes += m_denizens.PopulateBrutes(locations, ref experienceBudget, overflow);
                }
            }

            //validation
            Debug.Log("Dungeon horde(" + horde + ") brute(" + brutes + ") guard(" + guards + ") leader(" + (leader != null ? leader.kind : "none") + ")");

            // Sums the experience of every monster in Monster.monsters. The average uses integer
            // division, so 250 over 3 monsters logs 83.
            List<Monster> monsters = Monster.monsters;
            int experience = 0;
            for (int monster = 0; monster < monsters.Count; monster++)
            {
                experience += monsters[monster].experience;
            }
            Debug.Log("Dungeon experience total(" + experience
                + ") average(" + (monsters.Count > 0 ? experience / monsters.Count : 0) + ")");

            // A positive remainder means another stop condition ended population before the budget
            // was used up.
            if (experienceBudget > 0)
            {
                Debug.LogWarning("Dungeon experience budget remaining: " + experienceBudget);
            }
        }

        void ArenaInterface.PlayAmbient(SoundSource source)
        {
            // Plays at full volume only when both a source and a clip are present; otherwise
            // nothing happens.
            if (source != null && m_ambientClip != null)
            {
                source.Play(m_ambientClip, 1.0f);
            }
        }

        /// <summary>
        /// Shuffle bags of block indexes, one per section. They are not serialized and live with
        /// the loaded asset, so later loads keep drawing from what earlier loads left.
        /// </summary>
        private List<int> m_startBlockList = new List<int>();
        private List<int> m_lineBlockList = new List<int>();
        private List<int> m_endBlockList = new List<int>();

        /// <summary>
        /// Appends blockCount blocks from blockStack onto consecutive rows of levelStack, advancing
        /// levelY once per block.
        /// </summary>
        private void RandomDungeon(TileStack levelStack, ref int levelY,
            TileStack blockStack, List<int> blockList, int blockCount, bool rotate)
        {
            //add blocks to the stack
            for (; blockCount > 0; --blockCount)
            {
                //create an available list if needed
                if (blockList.Count < 1)
                {
                    // Refills the bag with every block index when it is empty, so no block repeats
                    // until all have been used. With 4 blocks and 6 draws, the first 4 are
                    // distinct and the bag refills for the last 2.
                    for (int block = 0; block < blockStack.blockCount; ++block)
                    {
                        blockList.Add(block);
                    }
                }

                //get random block
                int index = Random.Range(0, blockList.Count);
                int blockIndex = blockList[index];
                blockList.RemoveAt(index);

                //rotate (50% chance)
                IntRect origin;
                // The block's source rectangle is read first and passed to SetLevelBlock together
                // with the current row.
                blockStack.GetTileRect(blockIndex, out origin);
                // Only the middle section passes rotate as true, so start and end blocks always
                // keep ANGLE_0.
                TileMap.Rotation rotation = (rotate && Random.Range(0, 2) != 0) ? TileMap.Rotation.ANGLE_90
                    : TileMap.Rotation.ANGLE_0;

                //add to level stack
                blockStack.SetLevelBlock(0, levelY, rotation, origin, levelStack);
                ++levelY;
            }
        }

        #endregion
    }
}
