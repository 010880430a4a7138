using UnityEngine;

namespace Quavarel
{
	// This is the interface that should be implemented by any class that needs to be
	// presented to the player
	public interface IPresentable
	{
		// Translatable title for this entry
		string TitleID { get; }

		// Translatable description for this entry
		string DescriptionID { get; }

		// Sprite for this entry
		string SpriteID { get; }
	}
}
