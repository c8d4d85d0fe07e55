/*
 * A gem pack sold in the shop: its name, the gems it gives and its price as shown (e.g. "$0.99").
 */
namespace BE
{
	public class InAppItem
	{
		public string Name;
		public int Gem;
		public string Price;
	}
}
