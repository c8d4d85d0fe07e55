/*
 * Shows one shop entry, either a building type or an in-app gem pack, and turns a click into a new
 * building placed in the town. Init(BuildingType) fills the labels from the type's first
 * definition and keeps bt and bd for Clicked. Init(InAppItem) fills only the name, gem count and
 * price, and blanks the build labels. Both Init overloads tint the border and icon by
 * CountAvailable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BE
{
	public class UIShopItem : MonoBehaviour
	{
		private BuildingType bt;
		private BuildingDef bd;

		private InAppItem ia;

		public Image Border;
		public Image Background;
		public Text Name;
		public Text Info;
		public Image Icon;

		public GameObject goDisabled;
		public Text DisabledInfo;

		public GameObject goBuild;
		public Image PriceIcon;
		public Text Price;

		public Text BuildTimeInfo;	// Build time
		public Text BuildTime;

		public Text BuildCountInfo;
		public Text BuildCount;

		private bool CountAvailable = true;
		private bool PriceAvailable = true;

		// Use this for initialization
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{

		}

		public void Init(BuildingType _bt)
		{
			bt = _bt;
			Name.text = bt.Info;
			// Price and build time come only from the first definition in Defs.
			bd = bt.Defs[0];

			bd.PriceInfoApply(PriceIcon, Price);

			BuildTimeInfo.text = "Build time:";
			BuildTime.text = BENumber.SecToString(bd.BuildTime);

			BuildCountInfo.text = "Built:";

			Border.color = CountAvailable ? new Color32(0, 150, 186, 255) : new Color32(133, 119, 108, 255);
			// The sprite is found by the building's Name under Resources/Icons/Building;
			// Resources.Load returns null when nothing matches.
			Icon.sprite = Resources.Load<Sprite>("Icons/Building/" + bt.Name);
			Icon.color = CountAvailable ? new Color32(255, 255, 255, 255) : new Color32(133, 119, 108, 255);
		}

		public void Init(InAppItem _ia)
		{
			ia = _ia;
			Name.text = ia.Name;
			// For example, 12500 gems show as "12,500", with the group separator taken from the
			// current culture.
			Info.text = ia.Gem.ToString("#,##0");

			Price.text = ia.Price;

			BuildTimeInfo.text = string.Empty;
			BuildTime.text = string.Empty;
			BuildCountInfo.text = string.Empty;
			BuildCount.text = string.Empty;

			Border.color = CountAvailable ? new Color32(0, 150, 186, 255) : new Color32(133, 119, 108, 255);
			Icon.color = CountAvailable ? new Color32(255, 255, 255, 255) : new Color32(133, 119, 108, 255);
		}

		public void Clicked()
		{
			// Uses bt and bd, which only Init(BuildingType) sets. CheckLandable runs after
			// MoveToVacantTilePos, so it tests the tile the building ends on. The shop hides only
			// after the new building is selected.
			var b = BEGround.instance.BuildingAdd(bt.ID, bd.BuildTime == 0 ? 1 : 0);
			b.Move(Vector3.zero);
			BEGround.instance.MoveToVacantTilePos(b);
			b.CheckLandable();
			SceneTown.instance.BuildingSelect(b);
			UIShop.instance.Hide();
			BEGround.instance.AllboxColliderContril(b, true);
		}
	}
}
