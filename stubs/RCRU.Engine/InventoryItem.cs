namespace RCRU.Engine
{
	public class InventoryItem
	{
	}
}
