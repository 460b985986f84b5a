// Stand-in for Master Audio's MasterAudioGroup: a named child of MasterAudio that holds its mute state.
using UnityEngine;

public class MasterAudioGroup : MonoBehaviour
{
	public bool isMuted;
}
