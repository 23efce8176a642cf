// Stand-in for namespaces the scripts import but take nothing from: UnityEngine.Rendering, Gamelogic.Extensions, BestHTTP.JSON.
namespace UnityEngine.Rendering
{
    internal static partial class RenderingPlaceholder
    {
    }
}

namespace Gamelogic.Extensions
{
    internal static partial class GamelogicPlaceholder
    {
    }
}

namespace BestHTTP.JSON
{
    internal static partial class JsonPlaceholder
    {
    }
}
