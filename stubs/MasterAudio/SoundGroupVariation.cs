// Stand-in for Master Audio's SoundGroupVariation: a child of a group whose AudioSource (.audio) holds the clip.
using UnityEngine;

public class SoundGroupVariation : MonoBehaviour
{
}
