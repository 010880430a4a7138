// Stand-in for the PlayFab SDK's errors: PlayFabErrorCode (the codes the stand-in answers with) and PlayFabError.
using System.Collections.Generic;

namespace PlayFab
{
    public enum PlayFabErrorCode
    {
        /// <summary>
        /// Numbered from 0 here, not by the SDK's server codes.
        /// </summary>
        Unknown,
        AccountNotFound,
        AccountBanned,
        InvalidReceipt,
        ItemNotFound,
        NotAuthenticated,
        CloudScriptNotFound,
        JavascriptException,
    }

    public class PlayFabError
    {
        public int HttpCode;
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;
    }
}
