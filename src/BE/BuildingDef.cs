/*
 * One level of a building type: its build time in seconds (0 builds at once) and its price in one
 * currency. PriceInfoApply shows the price: the currency's icon from Resources/Icons/<PayType> and
 * the amount formatted "#,##0".
 */
using UnityEngine;
using UnityEngine.UI;

namespace BE
{
	public class BuildingDef
	{
		public int BuildTime;
		public PayType PriceType = PayType.Gold;
		public int Price;

		public void PriceInfoApply(Image icon, Text text)
		{
			icon.sprite = Resources.Load<Sprite>("Icons/" + PriceType);
			text.text = Price.ToString("#,##0");
		}
	}
}
