/*
 * The town's ground: a grid of Width x Height tiles of TileSize, tile (x, z) lying at local
 * position (x * TileSize, 0, z * TileSize). It creates and holds the buildings, finds free tiles,
 * limits picking to the building being placed and switches the buildings' night lights.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BE
{
	public class BEGround : MonoBehaviour
	{
		public static BEGround instance;

		public float TileSize = 1f;
		public int Width = 8;
		public int Height = 8;

		public List<Building> Buildings = new List<Building>();
		private bool lightOn = false;

		// true lights every building (night), false puts the lights out.
		public bool BuildingLightControl
		{
			get { return lightOn; }
			set
			{
				lightOn = value;
				foreach (Building b in Buildings)
					b.goLight.SetActive(value);
			}
		}

		void Awake()
		{
			instance = this;
		}

		// level 0 is under construction, 1 is built.
		public Building BuildingAdd(int typeId, int level)
		{
			GameObject go = new GameObject("Building" + typeId);
			go.transform.SetParent(transform, false);
			GameObject light = new GameObject("Light");
			light.transform.SetParent(go.transform, false);
			light.SetActive(lightOn);

			Building b = go.AddComponent<Building>();
			b.Ground = this;
			b.TypeID = typeId;
			b.Level = level;
			b.Collider = go.AddComponent<BoxCollider>();
			b.goLight = light;
			Buildings.Add(b);
			return b;
		}

		public bool IsVacant(Building b, int x, int z)
		{
			if (x < 0 || z < 0 || x >= Width || z >= Height)
				return false;
			foreach (Building other in Buildings)
			{
				if (other != b && other.TileX == x && other.TileZ == z)
					return false;
			}
			return true;
		}

		// Moves b to the first free tile, row by row from tile (0, 0); with none free it stays.
		public void MoveToVacantTilePos(Building b)
		{
			for (int z = 0; z < Height; z++)
			{
				for (int x = 0; x < Width; x++)
				{
					if (IsVacant(b, x, z))
					{
						b.Move(new Vector3(x * TileSize, 0, z * TileSize));
						return;
					}
				}
			}
		}

		// op true leaves only b's collider on, so only b can be picked; op false turns all on again.
		public void AllboxColliderContril(Building b, bool op)
		{
			foreach (Building other in Buildings)
				other.Collider.enabled = !op || other == b;
		}
	}
}
