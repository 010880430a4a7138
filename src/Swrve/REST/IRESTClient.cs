/*
 * HTTP client contract whose GET and POST return coroutine enumerators and report each result to a
 * RESTResponse listener.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Swrve.Helpers;
using Swrve.Logging;

namespace Swrve.REST
{
    public interface IRESTClient
    {
        IEnumerator Get(string url, Action<RESTResponse> listener);

        IEnumerator Post(string url, byte[] encodedData, Dictionary<string, string> headers, Action<RESTResponse> listener);
    }
}
