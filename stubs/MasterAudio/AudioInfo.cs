// Stand-in for Master Audio's DarkTonic.MasterAudio: a variation of a sound group.
namespace DarkTonic.MasterAudio
{
	public class AudioInfo
	{
		internal AudioInfo(SoundGroupVariation _variation)
		{
			Variation = _variation;
		}

		public SoundGroupVariation Variation { get; private set; }
	}
}
