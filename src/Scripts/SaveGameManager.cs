using System.Collections;

using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace TorvaTec {
/// <summary>
/// Saves and loads the player's persistent data to a file, player prefs or the web.
/// </summary>
public class SaveGameManager : MonoBehaviour {
  #region private variables
  private static SaveGameManager m_instance;
  #endregion

  private const string SAVE_GAME_FILE = "sg_nc.dat";
  #region properties
  /// <summary>
  /// Found in the scene on first use and cached. Returns null if no instance exists.
  /// </summary>
  public static SaveGameManager Instance { 
    get { 
      return m_instance != null ? m_instance : (m_instance = FindObjectOfType<SaveGameManager>()); 
    }
  }
  #endregion

  #region public methods
  public void OnApplicationQuit() {
    Save();
  }

  public void Save() {
		// Keys are randomized before every save, so they are in place when the data is written.
		GachaManager.Instance.RandomizeCryptoKeys();

		SaveToFile();
  }

	public bool Load() {
		return LoadFromFile();
  }

  public void SaveToFile() {
		ES2Writer writer = ES2Writer.Create(SAVE_GAME_FILE);
	  Game.Instance.Player.PersistentData.Save(writer);
	  writer.Save(false);
	  writer.Dispose();
  }

	public bool LoadFromFile() {
		// Returns false without touching the player's data when no save file exists.
		if (!ES2.Exists(SAVE_GAME_FILE)) {
			return false;
		}
		ES2Reader reader = ES2Reader.Create(SAVE_GAME_FILE);
		Game.Instance.Player.PersistentData.Load(reader);
		reader.Dispose();
		return true;
  }

	public void SaveToPlayerPrefs() {
		ES2Settings settings = new ES2Settings(ES2Settings.SaveLocation.PlayerPrefs);
		ES2Writer writer = ES2Writer.Create(settings);
		Game.Instance.Player.PersistentData.Save(writer);
		// Player data goes first, then draw pools. LoadFromPlayerPrefs and LoadFromWeb read in the
		// same order.
		GachaManager.Instance.SaveDrawPools(writer);
		writer.Save(false);
		writer.Dispose();
	}

	public void LoadFromPlayerPrefs() {
		ES2Settings settings = new ES2Settings(ES2Settings.SaveLocation.PlayerPrefs);
		ES2Reader reader = ES2Reader.Create(settings);
		Game.Instance.Player.PersistentData.Load(reader);
		GachaManager.Instance.LoadDrawPools(reader);
		reader.Dispose();
	}

  public IEnumerator SaveToWeb(ES2Writer _writer) {
    // The url for your php script. The rest of the parameters are the same as ES2Save.
    string url = "https://saves.example/save/ES2.php";
    url += "?webfilename=" + SAVE_GAME_FILE;         // The file to save or load in the web folder. Will override the filename parameter.
    url += "&webusername=es2" + "&webpassword=YOUR_WEB_PASSWORD"; // Required to determine which folder in the script that will be used to store the save file.
    url += "&tag=" + SystemInfo.deviceUniqueIdentifier;   // To categorizes which app generated the save. Because then you can use one web-script for every app you have.

    ES2Web web = new ES2Web(url);
    // Uploads whatever the writer's stream holds. Errors are only logged.
    yield return StartCoroutine(web.UploadRaw(_writer.stream.ReadAllBytes()));
    if (web.isError) {
        Debug.LogError(web.errorCode + ":" + web.error);
    }
  }

  public IEnumerator LoadFromWeb() {
    // The url for your php script. The rest of the parameters are the same as ES2Save.
    string url = "https://saves.example/save/ES2.php";
    url += "?webfilename=" + SAVE_GAME_FILE;         // The file to save or load in the web folder. Will override the filename parameter.
    url += "&webusername=es2" + "&webpassword=YOUR_WEB_PASSWORD"; // Required to determine which folder in the script that will be used to store the save file.
    url += "&tag=" + SystemInfo.deviceUniqueIdentifier;   // To categorizes which app generated the save. Because then you can use one web-script for every app you have.

    ES2Web web = new ES2Web(url);

    yield return StartCoroutine(web.Download());
    // On error nothing is loaded and the current data stays as it is.
    if (web.isError) {
        Debug.LogError(web.errorCode + ":" + web.error);
    }
    else {
        // The downloaded bytes are read from memory in the same order SaveToPlayerPrefs writes
        // them.
        ES2Settings settings = new ES2Settings();
        settings.saveLocation = ES2Settings.SaveLocation.Memory;
        ES2Reader reader = ES2Reader.Create(web.LoadRaw(), settings);

      Game.Instance.Player.PersistentData.Load(reader);
      GachaManager.Instance.LoadDrawPools(reader);
    }
  }
  #endregion
}
}
