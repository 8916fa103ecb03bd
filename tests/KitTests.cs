/*
 * Drives the tile, path and save kit through the calls the game makes: path search round walls,
 * collider bits on the tile layer, field of view, parsing of save XML, block copying and rotation
 * on tile maps, role and tile lists, and sprite pools. FindPath searches a small bounded grid
 * between two fixed cells, with Open as its validator. Layer builds a tile stack with a submap for
 * every depth the game uses and hands it to a new TileManager; several tests read colliders and
 * sight through the layer it returns. This class is outside the "Game" collection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Dungeon;
using FunTileCore;
using QuareVia;
using SpriteTile;
using UnityEngine;
using Xunit;

// The tile, path and save kit (QuareVia, SpriteTile, FunTileCore) through the game's own callers.
public class KitTests
{
    /// <summary>
    /// Start and goal lie four cells apart on row 0, both inside the area Open allows.
    /// </summary>
    static readonly Int2 s_start = new Int2(0, 0);
    static readonly Int2 s_goal = new Int2(4, 0);

    /// <summary>
    /// Each call searches afresh against the current blocked set and returns null when no path is
    /// found.
    /// </summary>
    static PathList FindPath(HashSet<Int2> blocked, float range)
    {
        // as Monster.StartNewAction: from its cell to the player's, blocked cells refused by the validator
        PathData data = new PathData(new MapPathStep(s_start, null, 0f), new MapPathStep(s_goal, null, 0f),
            step => Open(blocked, ((MapPathStep)step).pos), range, PathData.Vision.FOV_270);
        // The result holds the last step, and the path is read back through each step's previous
        // link.
        return PathList.FindPath(data);
    }

    static bool Open(HashSet<Int2> blocked, Int2 pos)
    {
        // The bounds also keep the search from wandering off without end.
        return !blocked.Contains(pos) && Mathf.Abs(pos.x) <= 6 && Mathf.Abs(pos.y) <= 6; // a 13 x 13 map
    }

    /// <summary>
    /// Five cells at x = 2 from y = -2 to 2 cross the straight line from start to goal, so the path
    /// must pass an end of the wall.
    /// </summary>
    static HashSet<Int2> Wall()
    {
        HashSet<Int2> wall = new HashSet<Int2>();
        for (int y = -2; y <= 2; y++)
        {
            wall.Add(new Int2(2, y));
        }
        return wall;
    }

    [Fact]
    public void PathGoesRoundAWallAndStopsBesideABlockedGoal()
    {
        HashSet<Int2> blocked = Wall();
        PathList path = FindPath(blocked, 0f);
        Assert.Equal(s_goal, ((MapPathStep)path.lastStep).pos);
        // Each half is two diagonal steps and one straight step, which makes 3.8 if a diagonal
        // costs 1.4.
        Assert.Equal(7.6f, path.totalCost, 3); // (0,0) to (2,3) to (4,0): 3.8 + 3.8
        Int2 pos = s_goal;
        // Walks back from the step before the goal to the start.
        for (MapPathStep step = (MapPathStep)path.lastStep.previous; step != null; step = (MapPathStep)step.previous)
        {
            Assert.DoesNotContain(step.pos, blocked);
            // 1.5 admits a diagonal neighbour (about 1.41) but not a cell two steps away.
            Assert.True(step.pos.PathDistanceTo(pos) <= 1.5f);
            pos = step.pos;
        }
        Assert.Equal(s_start, pos);

        // the goal is an occupied cell: the best partial path ends beside it (Monster checks distance <= 1.5)
        blocked.Add(s_goal);
        path = FindPath(blocked, 0f);
        Assert.NotEqual(s_goal, ((MapPathStep)path.lastStep).pos);
        // Here distance is the last step's distance to the goal.
        Assert.True(path.lastStep.distance <= 1.5f);

        // never past the range; no path when no step gets nearer
        Assert.True(FindPath(blocked, 3f).totalCost <= 3f);
        foreach (Int2 dir in new[] { Int2.UP, Int2.DOWN, Int2.LEFT, Int2.RIGHT, Int2.UP_LEFT, Int2.UP_RIGHT, Int2.DOWN_LEFT, Int2.DOWN_RIGHT })
        {
            blocked.Add(s_start + dir);
        }
        // All eight neighbours of the start are blocked.
        Assert.Null(FindPath(blocked, 0f));
    }

    [Fact]
    public void CollidersFollowTheTilesAndTheGameSetsAndClearsItsBits()
    {
        // A 5 x 5 level with a single wall at (1, 1) and no camera.
        TileLayer layer = Layer(5, new Camera[0], new Int2(1, 1));
        Int2 wall = new Int2(1, 1), floor = new Int2(2, 2);
        Assert.Equal(GameScene.WALL_COLLIDER_MASK, layer.GetColliders(wall));
        Assert.Equal(0, layer.GetColliders(floor));
        // A cell off the map has a move bit set, so movement cannot leave the map.
        Assert.NotEqual(0, layer.GetColliders(new Int2(-1, 2)) & GameScene.MOVE_COLLIDER_MASK);

        // Character.SetMapCollider / Door.ListAdd
        layer.SetCollider(floor, GameScene.PIECE_COLLIDER_DEPTH, true);
        // Each depth has its own bit, so setting and clearing one leaves the other bits alone.
        Assert.Equal(GameScene.PIECE_COLLIDER_MASK, layer.GetColliders(floor));
        layer.SetCollider(floor, GameScene.PIECE_COLLIDER_DEPTH, false);
        Assert.Equal(0, layer.GetColliders(floor));
        // The block from (3, 1) to (1, 1) covers x 1 to 3 on row 1, adding the door bit to the
        // wall bit already at (1, 1).
        layer.SetColliderBlock(new Int2(3, 1), new Int2(1, 1), GameScene.DOOR_COLLIDER_DEPTH, true);
        Assert.Equal(GameScene.WALL_COLLIDER_MASK | GameScene.DOOR_COLLIDER_MASK, layer.GetColliders(wall));
        Assert.Equal(GameScene.DOOR_COLLIDER_MASK, layer.GetColliders(new Int2(3, 1)));
        Assert.Equal(0, layer.GetColliders(new Int2(4, 1)));

        // MapModel.SetLineOfSight / FovShadow: the cell is a cursor that positions move
        ColliderCell cell = layer.GetColliderCell(floor);
        cell.SetCollider(GameScene.VISIBLE_COLLIDER_MASK);
        Assert.Equal(GameScene.VISIBLE_COLLIDER_MASK, layer.GetColliders(floor));
        // GetCollider with a position moves the cursor there before reading.
        Assert.Equal(GameScene.WALL_COLLIDER_MASK | GameScene.DOOR_COLLIDER_MASK, cell.GetCollider(wall));
        // The cursor now stands on the wall, so this sets the visible bit there, not on the floor.
        cell.SetCollider(GameScene.VISIBLE_COLLIDER_MASK);
        Assert.NotEqual(0, layer.GetColliders(wall) & GameScene.VISIBLE_COLLIDER_MASK);
        // Moves the cursor back to the floor and clears only the visible bit there.
        cell.ResetCollider(floor, GameScene.VISIBLE_COLLIDER_MASK);
        Assert.Equal(floor, cell.pos);
        Assert.Equal(0, cell.GetCollider());
    }

    // A square level of this size with a wall tile on these cells, seen by these cameras.
    static TileLayer Layer(int size, Camera[] cameras, params Int2[] walls)
    {
        TileSet tileSet = ScriptableObject.CreateInstance<TileSet>();
        // One 1 x 1 sprite as tile 0, marked as a collider so that placing it makes a wall.
        tileSet.AddTile(Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero, 1f), 0);
        tileSet.GetTileData(0).SetCollider(true);
        TileStack stack = ScriptableObject.CreateInstance<TileStack>();
        stack.InitializeStack(tileSet, size, size, size);
        // Submaps are added until every depth up to one past CEILING_DEPTH exists.
        while (stack.submapCount <= GameScene.CEILING_DEPTH + 1)
        {
            stack.AddSubmap(null);
        }
        foreach (Int2 wall in walls)
        {
            stack.GetSubmap(GameScene.WALL_DEPTH).SetCell(wall.x, wall.y, 0, 0f);
        }
        TileManager manager = new GameObject("TileManager").AddComponent<TileManager>();
        manager.InitializeLevel(stack, 1f, cameras, 2, 0);
        return manager.tileLayer;
    }

    [Fact]
    public void SightReachesItsRangeAndWallsShowButHideWhatIsBehind()
    {
        // as MapModel.SetLineOfSight: from the hero's cell, walls and doors stop the sight
        TileLayer layer = Layer(13, new Camera[0], new Int2(8, 5), new Int2(8, 6), new Int2(8, 7));
        HashSet<Int2> seen = new HashSet<Int2>();
        new FovShadow().SetVisibleMap(layer.GetColliderCell(new Int2(6, 6)), 4, FovShadow.Walls.SHOW, GameScene.WALL_COLLIDER_MASK | GameScene.DOOR_COLLIDER_MASK,
            (cell, visible) => seen.Add(cell.pos));
        Assert.Contains(new Int2(6, 6), seen);
        Assert.Contains(new Int2(2, 6), seen);
        Assert.Contains(new Int2(8, 6), seen); // the wall itself
        Assert.DoesNotContain(new Int2(9, 6), seen); // behind it
        Assert.Contains(new Int2(9, 9), seen); // past its end
        Assert.DoesNotContain(new Int2(1, 6), seen); // out of range
    }

    [Fact]
    public void SaveValueThatDoesNotParseIsRefused()
    {
        XmlDocument xml = new XmlDocument();
        // A null variant and a negative degrade are still expected to parse.
        ReadySave ready = new ReadySave { plunder = new PlunderSave { type = "Potion", variant = null, degrade = -3, uses = 2, gold = 1500, ruby = 0 } };
        // GetXml wraps the plunder element inside a "ready" element, so it is the first child.
        XmlElement plunder = (XmlElement)ready.GetXml(xml, "ready").FirstChild;
        Assert.NotNull(PlunderSave.ParseXml(plunder, "plunder"));

        // a value that does not parse, or a missing attribute, makes the save unreadable
        plunder.SetAttribute("uses", "two");
        Assert.Null(PlunderSave.ParseXml(plunder, "plunder"));
        plunder.RemoveAttribute("uses");
        Assert.Null(PlunderSave.ParseXml(plunder, "plunder"));
    }

    [Fact]
    public void BlocksAreClampedToTheMap()
    {
        TileMap map = new TileMap("map", 4, 3, BoolReset.RESET);
        // The corners (5, -2) and (2, 1) clamp to x 2 to 3 and y 0 to 1.
        map.SetBlockTile(5, -2, 2, 1, 7u); // corners in any order, partly off the map
        for (int y = 0; y < 3; y++)
        {
            for (int x = 0; x < 4; x++)
            {
                Assert.Equal(x >= 2 && y <= 1 ? 7u : TileData.TILE_EMPTY, map.GetTile(x, y));
            }
        }

        // The corners clamp to x 0 to 3 and y 0 to 2, the whole 4 x 3 map.
        TileMap block = map.GetBlock(3, 2, -1, 0);
        Assert.Equal(new[] { 4, 3 }, new[] { block.cellWidth, block.cellHeight });
        // At x = 1, a 4-wide block runs one column past the map.
        Assert.False(map.CopyBlock(1, 0, TileMap.Rotation.ANGLE_0, block, new IntRect(0, 0, 4, 3))); // would not fit
        map.SetTile(3, 1, TileData.TILE_EMPTY);
        // The oversized source rectangle clamps to the block, and copying at the origin puts the
        // saved 7 back at (3, 1).
        Assert.True(map.CopyBlock(0, 0, TileMap.Rotation.ANGLE_0, block, new IntRect(-2, 0, 9, 9)));
        Assert.Equal(7u, map.GetTile(3, 1));
    }

    [Fact]
    public void BlockTurnedAQuarterTakesItsTurnedPlace()
    {
        // Tiles 1, 2 and 3 in a row, so their placement shows the turn.
        TileMap row = new TileMap("row", 3, 1, BoolReset.RESET);
        for (int x = 0; x < 3; x++)
        {
            row.SetTile(x, 0, (uint)x + 1);
        }
        TileMap map = new TileMap("map", 4, 4, BoolReset.RESET);
        Assert.True(map.CopyBlock(0, 1, TileMap.Rotation.ANGLE_90, row, new IntRect(0, 0, 3, 1))); // a column, from the bottom up
        Assert.Equal(new[] { 1u, 2u, 3u }, new[] { map.GetTile(0, 1), map.GetTile(0, 2), map.GetTile(0, 3) });
        Assert.True(map.CopyBlock(1, 0, TileMap.Rotation.ANGLE_270, row, new IntRect(0, 0, 3, 1))); // from the top down
        Assert.Equal(new[] { 3u, 2u, 1u }, new[] { map.GetTile(1, 0), map.GetTile(1, 1), map.GetTile(1, 2) });
        // A column of three from y = 2 would need y = 4 on a 4-high map.
        Assert.False(map.CopyBlock(2, 2, TileMap.Rotation.ANGLE_90, row, new IntRect(0, 0, 3, 1))); // its column would leave the map
    }

    [Fact]
    public void DeletedRolesAndTilesLeaveTheirListsAndRolesStayTheTopLayer()
    {
        RoleSet roles = ScriptableObject.CreateInstance<RoleSet>();
        uint exit = roles.AddRole(new GameObject("Exit").AddComponent<RoleExit>());
        uint door = roles.AddRole(new GameObject("Door").AddComponent<RoleDoor>());
        Assert.True(roles.AddOrder(2, exit)); // listed twice
        // Deleting the role leaves one of its orders, which RefreshOrder then drops.
        Assert.True(roles.DeleteRole(exit)); // leaves one of its orders
        Assert.Null(roles.GetSprite(exit));
        Assert.False(roles.AddOrder(0, exit));
        Assert.True(roles.RefreshOrder(BoolLog.OFF));
        Assert.Equal(1, roles.roleCount);
        roles.RemoveOrder(0);
        Assert.True(roles.AddOrder(0, door)); // an existing role, past the orders' count
        Assert.Equal(door, roles.GetOrderRole(0));
        roles.ClearList();
        roles.RefreshOrder(BoolLog.OFF);
        Assert.Equal(0, roles.roleCount);

        TileSet tiles = ScriptableObject.CreateInstance<TileSet>();
        tiles.AddTile(Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero, 1f), 0);
        tiles.ClearList();
        // True when an entry was dropped; the second call has nothing left to drop.
        Assert.True(tiles.RefreshSubsets(BoolLog.OFF)); // its subset entry dropped
        Assert.False(tiles.RefreshSubsets(BoolLog.OFF));

        TileStack stack = ScriptableObject.CreateInstance<TileStack>();
        stack.InitializeStack(tiles, 4, 4, 4);
        stack.AddSubmap("Walls");
        stack.MoveSubmap(1, TileStack.MoveDirection.HIGHER);
        stack.MoveSubmap(0, TileStack.MoveDirection.HIGHER);
        stack.MoveSubmap(2, TileStack.MoveDirection.LOWER);
        // Whatever the moves, the roles submap is expected to end last, at the top.
        Assert.Equal(new[] { "Walls", "Layer 1", "Roles" }, stack.submapArray.Select(map => map.name));
    }

    [Fact]
    public void TilesAtTheViewsEdgeTakeTheirTintAndAReusedSpriteShows()
    {
        // The pools are static, so they are only initialized when no earlier test has made them.
        if (typeof(ContainerCache).GetField("s_containerPool", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) == null)
            ContainerCache.ContainerPool.Initialize(4, 4);
        if (typeof(SpriteCache).GetField("s_spritePool", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) == null)
            SpriteCache.SpritePool.Initialize(32, 32);
        // as MapModel.SetLineOfSight on the map camera's view: the last column and row of the map are in it
        TileLayer layer = Layer(5, new[] { new GameObject("Camera").AddComponent<Camera>() });
        layer.Initialize();
        layer.SetTint(4, 4, Color.gray);
        Assert.Contains(Engine.liveObjects, go => go.GetComponent<SpriteRenderer>() != null && go.GetComponent<SpriteRenderer>().color == Color.gray);
        layer.Release();

        // a pooled sprite taken again and given the sprite it showed before
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero, 1f);
        SpriteCache drop = SpriteCache.SpritePool.TakeFrom("Drop", null);
        drop.sprite = sprite;
        drop.Release();
        SpriteCache again = SpriteCache.SpritePool.TakeFrom("Drop", null);
        again.sprite = sprite;
        // Setting the same sprite it showed before must still enable the renderer of the reused
        // object.
        Assert.True(again.gameObject.GetComponent<SpriteRenderer>().enabled);
        again.Release();
    }
}
