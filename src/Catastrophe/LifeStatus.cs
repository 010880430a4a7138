/*
 * A two-value state, alive or dead; Alive is zero and so the default.
 */
namespace Catastrophe
{
	public enum LifeStatus
	{
		Alive,
		Dead,
	}
}
