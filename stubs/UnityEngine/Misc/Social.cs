// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms.ILocalUser/ISocialPlatform): by
// default a platform whose local user is never signed in (Authenticate answers false). A sign-in stand-in may set
// Social.Active, as Google Play Games' Activate() does.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		static ISocialPlatform s_Active;

		public static ISocialPlatform Active
		{
			get { return s_Active ?? (s_Active = new NotSignedInPlatform()); }
			set { s_Active = value; }
		}

		public static ILocalUser localUser { get { return Active.localUser; } }

		public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }

		sealed class NotSignedInPlatform : ISocialPlatform
		{
			readonly NotSignedInUser m_User = new NotSignedInUser();
			public ILocalUser localUser { get { return m_User; } }
			public void ShowAchievementsUI() { Debug.Log("Social: no achievements screen; the player is not signed in"); }
		}

		sealed class NotSignedInUser : ILocalUser
		{
			public bool authenticated { get { return false; } }
			public string userName { get { return ""; } }
			public string id { get { return "0"; } }

			public void Authenticate(Action<bool> callback)
			{
				Debug.Log("Social: sign-in is not available; the player is not signed in");
				if (callback != null) callback(false);
			}
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		string userName { get; }
		string id { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ShowAchievementsUI();
	}
}
