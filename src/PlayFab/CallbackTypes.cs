/*
 * Declares a delegate type whose handlers receive one PlayFabError argument.
 */
namespace PlayFab
{
	public delegate void ErrorCallback(PlayFabError error);
}
