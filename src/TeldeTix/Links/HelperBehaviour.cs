/*
 * A Unity component whose only code is an empty Start method.
 */
using UnityEngine;

namespace TeldeTix.Links
{
    public class HelperBehaviour : MonoBehaviour
    {
        void Start() { }
    }
}
