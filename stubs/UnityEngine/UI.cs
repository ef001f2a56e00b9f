// Stand-in for the Unity engine: the three UnityEngine.UI components the project reads, plain for this project
// (not Unity's code). Unity's UI base classes are flattened into MonoBehaviour.
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : MonoBehaviour
    {
        public Texture texture { get; set; }
    }
}
