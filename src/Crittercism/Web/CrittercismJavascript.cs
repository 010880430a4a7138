/*
 * Holds JavaScript snippets for the Crittercism web SDK as string constants, each with #...#
 * tokens that stand in for values such as the app ID, version, listener object name, error text,
 * user name or breadcrumb.
 */
namespace Crittercism.Web
{
    /// <summary>
    /// JavaScript methods for interfacing with the Crittercism web SDK.
    /// </summary>
	public static class CrittercismJavascript
	{

        /// <summary>
        /// Uses jQuery's getScript through $j when it is defined and $ otherwise. Once the library
        /// loads, it calls init and sends OnInitComplete to the #LISTENER# object through the Unity
        /// object from 'u' or else from sollenexUnitySupport. If neither object exists, no message
        /// is sent.
        /// </summary>
        internal const string INITIALIZE_JS =
            @"
			console.log('Initializing Crittercism');

			var source = (typeof $j == 'undefined') ? $ : $j; 

			source.getScript('https://d1a62freaxhn7x.cloudfront.net/v2/24/crittercismClientLibraryMin.js', function() 
			{
				Crittercism.init({
			          appId: '#APP_ID#',
			          appVersion: '#GAME_VERSION#'
			    });
				
				console.log('Initialized Crittercism');
				
				//Get the unity object
				if (typeof u != 'undefined')
				{
					console.log('Getting UnityObject2 from local object \'u\'');
					var unity = u.getUnity();
					unity.SendMessage('#LISTENER#', 'OnInitComplete', '');
				}
				//Get the unity object from sollevia if it doesn't exist
				else if (typeof sollenexUnitySupport != 'undefined')
				{
					console.log('Getting UnityObject2 from sollenex');
					var unity = sollenexUnitySupport.getUnityObject();
					unity.SendMessage('#LISTENER#', 'OnInitComplete', '');
				}
			});";

        /// <summary>
        /// The message and stack are placed inside single-quoted JavaScript strings, so the text
        /// put in must not hold an unescaped single quote or line break.
        /// </summary>
        internal const string HANDLED_EXCEPTION_JS =
            @"
			var error = new Error('#ERROR_MESSAGE#');
		    error.stack = '#STACK#';
		    Crittercism.logHandledException(error);
			";

        internal const string SET_USERNAME_JS =
            "Crittercism.setUsername('#USERNAME#');";

        internal const string LEAVE_BREADCRUMBS_JS =
            "Crittercism.leaveBreadcrumb('#BREADCRUMBS#');";
	}
}
