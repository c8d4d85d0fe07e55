/*
 * A building standing on a BEGround. Its tile is read from its local position on the ground
 * (rounded to whole tiles). Move places it; CheckLandable stores and returns whether its tile is
 * inside the grid and free of other buildings. goLight is the child switched on for night lighting.
 */
using System;
using UnityEngine;

namespace BE
{
	public class Building : MonoBehaviour
	{
		public BEGround Ground;
		public int TypeID;
		public int Level;		// 0 under construction, 1 built
		public BoxCollider Collider;
		public GameObject goLight;
		public bool Landable;

		public int TileX { get { return (int)Math.Round(transform.localPosition.x / Ground.TileSize); } }
		public int TileZ { get { return (int)Math.Round(transform.localPosition.z / Ground.TileSize); } }

		public void Move(Vector3 pos)
		{
			transform.localPosition = pos;
		}

		public bool CheckLandable()
		{
			Landable = Ground.IsVacant(this, TileX, TileZ);
			return Landable;
		}
	}
}
