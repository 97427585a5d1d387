// Stand-in for Master Audio's DarkTonic.MasterAudio: the variation a PlaySound call started.
namespace DarkTonic.MasterAudio
{
	public class PlaySoundResult
	{
		internal PlaySoundResult(SoundGroupVariation _actingVariation)
		{
			ActingVariation = _actingVariation;
		}

		public SoundGroupVariation ActingVariation { get; private set; }
	}
}
