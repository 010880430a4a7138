// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB): initialises on a later frame; the player is never signed in, so logins answer cancelled and Graph calls and token refreshes answer an error.
using System.Collections.Generic;
using StandIns;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE,
    }

    public static class FB
    {
        private const string NotLoggedIn = "The user is not logged in to Facebook";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init(InitDelegate onInitComplete = null)
        {
            Debug.Log("[Facebook stand-in] Init");
            StandInLoop.Later(() =>
            {
                IsInitialized = true;
                if (onInitComplete != null)
                {
                    onInitComplete();
                }
            });
        }

        /// <summary>
        /// The Facebook SDK opens a login dialog, but this stub shows none and answers Cancelled a
        /// frame later, so IsLoggedIn stays false.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Debug.Log("[Facebook stand-in] LogInWithReadPermissions: the player does not sign in");
            Answer(callback, new StandInResult { Cancelled = true });
        }

        /// <summary>
        /// No Graph request is sent, and the callback gets the not-logged-in error instead.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Debug.Log("[Facebook stand-in] API " + method + " " + query + ": not logged in");
            Answer(callback, new StandInResult { Error = NotLoggedIn });
        }

        public static class Mobile
        {
            public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback = null)
            {
                Answer(callback, new StandInResult { Error = NotLoggedIn });
            }
        }

        private static void Answer<T>(FacebookDelegate<T> callback, T result) where T : IResult
        {
            StandInLoop.Later(() =>
            {
                if (callback != null)
                {
                    callback(result);
                }
            });
        }
    }
}
