using UnityEngine;
using Melvezo;


public class ParticleListener : MonoBehaviour
{
	#region Private Fields

	// Aggregated System
	private ParticleSystem	ps;

	// Event
	private bool	playEvent = false;


	public bool	despawnWhenCompleted = true;
	public string	poolName = "All";

	public class PlayCompleted : MessageBase
	{
	}

		
	void Awake()
	{
		ps = GetComponent<ParticleSystem>();
	}
		
	/// <summary>
	/// Two phases: wait until the system starts playing, then fire once when time reaches duration.
	/// playEvent is reset afterwards so the next play triggers again.
	/// </summary>
	void Update()
	{
		if (ps == null)
			return;

		if (playEvent == false)
		{	// not after play event notified yet
			if (ps.isPlaying)
				playEvent = true;	// PlayEvent OK
		}
		else
		{
			if (ps.time >= ps.duration)	// Play Completed
			{
				if (despawnWhenCompleted)
					PathologicalGames.PoolManager.Pools[poolName].Despawn(transform);
				else
					GameSystem.Dispatch(new PlayCompleted(), null, this);	// send message if you want
					
				playEvent = false;		// reset
			}
		}
	}

	#endregion Private Methods

}
