/*
 * A shop entry type that adds nothing of its own and keeps all ShopItemEntry behaviour.
 */
namespace Catastrophe
{
	public class ShopBuffEntry : ShopItemEntry
	{
	}
}
