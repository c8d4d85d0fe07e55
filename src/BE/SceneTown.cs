/*
 * The town scene's controller: it holds the selected building.
 */
using UnityEngine;

namespace BE
{
	public class SceneTown : MonoBehaviour
	{
		public static SceneTown instance;

		public Building Selected;

		void Awake()
		{
			instance = this;
		}

		public void BuildingSelect(Building b)
		{
			Selected = b;
		}
	}
}
