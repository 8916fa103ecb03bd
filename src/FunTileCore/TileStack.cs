using System;
using System.Collections.Generic;
using UnityEngine;
using QuareVia;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace FunTileCore {
public class TileStack : ScriptableObject {
  [SerializeField] private TileSet m_tileSet;                   // Base tileBook for all submaps
  [SerializeField] private RoleSet m_roleSet;                    // Set for mob tracking
  [SerializeField] private int m_width;                          // Width in cells
  [SerializeField] private int m_height;                         // Height in cells
  [SerializeField] private int m_blockSize;                      // Width/height in cells for each block
  [SerializeField] private List<TileMap> m_submaps;              // Layers of tile maps
  [SerializeField] private TileMap m_roles;

  public enum MoveDirection {LOWER,HIGHER}
  public struct CellUndo {
    private int m_x;
    private int m_y;
    private int m_depth;
    private TileMap.Cell m_cell;
    public CellUndo(int x,int y,int depth,TileMap.Cell cell) {
      m_x = x;
      m_y = y;
      m_depth = depth;
      m_cell = cell;
    }
    public int x { get { return m_x; } }
    public int y { get { return m_y; } }
    public int depth { get { return m_depth; } }
    public TileMap.Cell cell { get { return m_cell; } }
  }

  public TileSet tileSet { get { return m_tileSet; } }
  public RoleSet roleSet { get { return m_roleSet; } }
  public int cellWidth { get { return m_width; } }
  public int cellHeight { get { return m_height; } }
  public int cellCount { get { return m_width * m_height; } }
  public int blockSize { get { return m_blockSize; } }
  public int blockWidth { get { return m_width / m_blockSize; } }
  public int blockHeight { get { return m_height / m_blockSize; } }
  public int blockCount { get { return blockWidth * blockHeight; } }
  public int submapCount { get { return m_submaps.Count; } }
  public TileMap[] submapArray { get { return m_submaps.ToArray(); } }

  public void InitializeStack(TileSet tileSet,int width,int height,int blockSize) {
    m_tileSet = tileSet;
    m_width = Mathf.Max(width,1);
    m_height = Mathf.Max(height,1);
    m_blockSize = Mathf.Max(blockSize,1);
    m_submaps = new List<TileMap>();
    TileMap map = new TileMap("Layer 1",cellWidth,cellHeight,BoolReset.RESET);
    m_submaps.Add(map);
    AssureRoles();
  }

  public void InitializeStack(TileStack tileStack,int width,int height) {
    m_tileSet = tileStack.tileSet;
    m_width = Mathf.Max(width,1);
    m_height = Mathf.Max(height,1);
    m_blockSize = tileStack.blockSize;
    m_submaps = new List<TileMap>();
    for(int ii = 0; ii < tileStack.m_submaps.Count; ++ii) {
      TileMap map = new TileMap(tileStack.m_submaps[ii].name,cellWidth,cellHeight,BoolReset.RESET);
      m_submaps.Add(map);
    }
    m_roleSet = tileStack.roleSet;
    AssureRoles();
  }

  public void UninitializeRoles() { // Before destroying this instance
    if(roleSet == null) {
      return;
    }
    for(int ii = 0; ii < roleSet.roleCount; ++ii) {
      uint roleKey = roleSet.GetOrderRole(ii);
      RoleBase roleBase = roleSet.GetRoleBase(roleKey);
      if(roleBase != null) {
        roleBase.DestroyInstances();
      }
    }
  }

  public int GuiToMapY(int guiY) {
    return cellHeight - guiY - 1;
  }

  public void Resize(int newWidth,int newHeight) {
    newWidth = Mathf.Max(newWidth,1);
    newHeight = Mathf.Max(newHeight,1);
    if(newWidth == m_width && newHeight == m_height) {
      return; // No change
    }
    for(int ii = 0; ii < m_submaps.Count; ++ii) {
      m_submaps[ii].Resize(newWidth,newHeight);
    }
    if(m_roles != null) {
      m_roles.Resize(newWidth,newHeight);
    }
    m_width = newWidth;
    m_height = newHeight;
  }

  public bool SetBlockSize(int blockSize) {
    if(blockSize < 1 || blockSize > cellWidth || blockSize > cellHeight) {
      return false; // Invalid size
    }
    m_blockSize = blockSize;
    return true;
  }

  public void SetLevelBlock(int blockX,int blockY,TileMap.Rotation rotation,IntRect blockRect,TileStack levelStack) {
    // Copy from this tile stack to specified level stack starting at block coordinates
    {
      TileMap sourceMap,targetMap;
      for(int ii = 0; ii < submapCount; ++ii) {
        sourceMap = GetSubmap(ii);
        targetMap = levelStack.GetSubmap(ii);
        targetMap.CopyBlock(blockX * blockSize,blockY * blockSize,rotation,sourceMap,blockRect);
      }
    }
  }

  public void GetTileRect(int tileIndex,out IntRect tileRect) {
    int blockY = tileIndex / blockWidth;
    int blockX = tileIndex - blockY * blockWidth;
    tileRect = new IntRect(blockX * blockSize,blockY * blockSize,blockSize,blockSize);
  }

  public bool GetSubmapBits(int index,ref TileMap.Bits[] bits) {
    if(index >= 0 && index < cellCount && bits.Length == submapCount - 1) {
      for(int ii = 0; ii < (submapCount - 1); ++ii) {
        bits[ii] = m_submaps[ii].GetBits(index);
      }
      return true;
    }
    return false;
  }

  public TileMap GetSubmap(int depth) {
    if(depth >= 0 && depth < m_submaps.Count) {
      return m_submaps[depth];
    }
    Debug.LogError("Submap layer invalid: " + depth);
    return null;
  }

  public TileMap AddSubmap(string name) {
    if(string.IsNullOrEmpty(name)) {
      name = "Layer " + (m_submaps.Count + 1);
    }
    TileMap submap = new TileMap(name,cellWidth,cellHeight,BoolReset.RESET);
    m_submaps.Insert(m_submaps.Count - 1,submap);
    return submap;
  }

  public bool MoveSubmap(int depth,MoveDirection direction) {
    if(submapCount < 2) {
      return false; // Ignore
    }
    if(direction == MoveDirection.LOWER && depth > 0 && depth < (submapCount - 1)) {
      TileMap map = m_submaps[depth];
      m_submaps[depth] = m_submaps[depth - 1];
      m_submaps[depth - 1] = map;
    }
    else if(direction == MoveDirection.HIGHER && depth < (submapCount - 2)) {
      TileMap map = m_submaps[depth];
      m_submaps[depth] = m_submaps[depth + 1];
      m_submaps[depth + 1] = map;
    }
    return true;
  }

  public bool RemoveSubmap(int depth) {
    if(submapCount < 3 || depth < 0 || depth >= (submapCount - 1)) {
      return false; // Ignore
    }
    m_submaps.RemoveAt(depth);
    return true;
  }

  public bool SetRoleSet(RoleSet roleSet) {
    if(roleSet != m_roleSet) {
      m_roleSet = roleSet;
      m_roles = null;
      return true;
    }
    return false;
  }

  public void AssureRoles() {
    if(m_submaps.Count > 1 && m_submaps[m_submaps.Count - 1].name == "Roles") {
      return; // Already done
    }
    TileMap submap = new TileMap("Roles",cellWidth,cellHeight,BoolReset.RESET);
    m_submaps.Add(submap);
    if(m_roles != null && m_roles.cellCount > 1) { // Preserve old values, import from pre-1.2.2
      submap.CopyBlock(0,0,TileMap.Rotation.ANGLE_0,m_roles,new IntRect(0,0,cellWidth,cellHeight));
      m_roles.Resize(1,1);
    }
  }
}
}
