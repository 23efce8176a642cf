// Stand-in for Unity's Post-processing Stack v1 (UnityEngine.PostProcessing): the camera component and its profile asset, as data.
namespace UnityEngine.PostProcessing
{
    public partial class PostProcessingProfile : ScriptableObject
    {
    }

    public partial class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }
}
