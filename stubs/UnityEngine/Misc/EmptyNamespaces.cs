// Stand-in for Unity's UnityEngine.Assertions and UnityEngine.Analytics namespaces: the tree imports them and uses
// nothing from them, so they only need to exist.
namespace UnityEngine.Assertions
{
	internal static class NamespaceMarker { }
}

namespace UnityEngine.Analytics
{
	internal static class NamespaceMarker { }
}
