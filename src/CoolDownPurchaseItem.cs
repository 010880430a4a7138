/*
 * Adds a weight and a nullable cooldown (starting at zero) to a store purchase item.
 */
using Quavarel.Store;

public class CoolDownPurchaseItem : KoPurchaseItem
{
	public				int						weight;
	public				double?					cooldown = 0d;
}
