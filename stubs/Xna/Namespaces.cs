// Stand-in for Microsoft XNA Framework 3.1: namespaces the game imports but uses nothing from.
namespace Microsoft.Xna.Framework.GamerServices
{
    internal static class Placeholder { }
}

namespace Microsoft.Xna.Framework.Storage
{
    internal static class Placeholder { }
}

namespace Microsoft.Xna.Framework.Design
{
    internal static class Placeholder { }
}
