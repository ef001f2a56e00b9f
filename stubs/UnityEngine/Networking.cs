// Stand-in for the Unity engine: the UnityEngine.Networking namespace, plain for this project (not Unity's code).
// Nothing in it is used; this one type lets `using UnityEngine.Networking;` resolve.
namespace UnityEngine.Networking
{
    public sealed class UnityWebRequest
    {
        private UnityWebRequest() { }
    }
}
