/*
 * Attaches an arbitrary key object, null by default, to a game object.
 */
using UnityEngine;

namespace Melvezo
{
    public class TagComponent : MonoBehaviour
    {
        public object KeyName = null;
    }
}
