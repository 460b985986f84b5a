// Stand-in for Master Audio's PlaySoundResult: what a PlaySound call did.
public class PlaySoundResult
{
	public bool SoundPlayed { get; set; }
	public SoundGroupVariation ActingVariation { get; set; }
}
