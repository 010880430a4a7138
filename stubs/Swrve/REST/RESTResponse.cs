// Stand-in for the Swrve SDK's RESTResponse, which the tree's IRESTClient names; nothing makes Swrve requests, so it holds nothing.
namespace Swrve.REST
{
    public class RESTResponse
    {
    }
}
