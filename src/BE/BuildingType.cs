/*
 * One kind of building the shop offers: ID is the type id handed to BEGround.BuildingAdd, Name the
 * key of its icon under Resources/Icons/Building, Info the text shown on its shop item, and Defs
 * one definition per level.
 */
using System.Collections.Generic;

namespace BE
{
	public class BuildingType
	{
		public int ID;
		public string Name;
		public string Info;
		public List<BuildingDef> Defs = new List<BuildingDef>();
	}
}
