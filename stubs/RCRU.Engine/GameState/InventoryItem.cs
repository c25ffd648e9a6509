// Stand-in for the RCRU engine: an item carried in a player's backpack.
namespace RCRU.Engine
{
	public class InventoryItem
	{
		public string itemTag;
	}
}
