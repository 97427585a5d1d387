// Stand-in for Easy Save 2's ES2Settings: where a reader or writer keeps its data.
public class ES2Settings
{
	public enum SaveLocation
	{
		File,
		PlayerPrefs,
		Memory,
		Resources
	}

	public SaveLocation saveLocation;

	public ES2Settings(SaveLocation _saveLocation = SaveLocation.File)
	{
		saveLocation = _saveLocation;
	}
}
