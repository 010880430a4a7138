// Stand-in for spine-unity's namespaces Spine.Unity and Spine.Unity.Examples, which the tree imports and uses nothing from: the namespaces only.
namespace Spine.Unity
{
}

namespace Spine.Unity.Examples
{
}
