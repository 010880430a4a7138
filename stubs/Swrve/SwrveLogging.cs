// Stand-in for the Swrve SDK's logging namespace (Swrve.Logging), which the tree's IRESTClient imports and uses nothing from: the namespace only.
namespace Swrve.Logging
{
}
