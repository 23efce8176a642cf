// Stand-in for UnityEngine.SendMessageOptions (used by GameObject.SendMessage).
namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1,
    }
}
