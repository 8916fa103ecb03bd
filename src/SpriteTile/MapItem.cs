/*
 * Compact map cell: a tile id plus a 16-bit info field whose low 11 bits hold the rotation in
 * fifth-of-a-degree steps. MapElement pairs an item with its position.
 */
using UnityEngine;
using QuareVia;

namespace SpriteTile
{
	public struct MapItem
	{
		private const ushort ROTATIONBITS = 0x07FF; // 0000 0111 1111 1111
		private const ushort ROTATIONBITSINVERSE = 0xF800; // 1111 1000 0000 0000
		
		public short tile;
		public ushort info;
		
		public void Set(short tile, float rotation)
		{
			this.tile = tile;
			SetRotation(rotation);
		}
		
		public float GetRotation()
		{
			return (info & ROTATIONBITS) / 5f;
		}
		
		/// <summary>
		/// Wraps the angle into [0, 360) and stores it in 0.2-degree steps, keeping the top 5 bits
		/// of info. Example: 90 is stored as 450 and read back as 90.
		/// </summary>
		public void SetRotation(float rotation)
		{
			info &= ROTATIONBITSINVERSE;
			info |= (ushort)(Mathf.Repeat(rotation, 360) * 5);
		}
	}
	
	public struct MapElement
	{
		public Int2 position;
		public MapItem item;
		
		public MapElement(Int2 position, ref MapItem item)
		{
			this.position = position;
			this.item = item;
		}
	}
}
