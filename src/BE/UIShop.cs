/*
 * The shop panel that holds the UIShopItem entries. Hide closes it by deactivating its object.
 */
using UnityEngine;

namespace BE
{
	public class UIShop : MonoBehaviour
	{
		public static UIShop instance;

		void Awake()
		{
			instance = this;
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}
	}
}
