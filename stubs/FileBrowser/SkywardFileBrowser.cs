// Stand-in for SkywardRay's SkywardRay.FileBrowser: an open/save window the host answers with a path (SkywardFileBrowser.Choose).
using System;
using System.IO;
using UnityEngine;

namespace SkywardRay.FileBrowser
{
	public class SkywardFileBrowser : MonoBehaviour
	{
		#region private variables
		private static SkywardFileBrowser m_openBrowser;

		private bool m_saving;
		private string m_startPath;
		private string[] m_extensions;
		private Action<string[]> m_onDone;
		private Action m_onCancel;
		#endregion

		static SkywardFileBrowser()
		{
			Host.Resetting += OnHostResetting;
		}

		#region properties
		public bool IsWindowOpen
		{
			get { return m_openBrowser == this; }
		}
		#endregion

		#region public methods
		public void OpenFile(string _startPath, Action<string[]> _onDone, Action _onCancel, string[] _extensions)
		{
			OpenWindow(false, _startPath, _onDone, _onCancel, _extensions);
		}

		public void SaveFile(string _startPath, Action<string[]> _onDone, Action _onCancel, string[] _extensions)
		{
			OpenWindow(true, _startPath, _onDone, _onCancel, _extensions);
		}

		// Host call: answers the open window. A bare file name is taken in the window's folder; null cancels.
		// Opening accepts only an existing file with one of the window's extensions. Returns false when nothing was answered.
		public static bool Choose(string _path)
		{
			SkywardFileBrowser browser = m_openBrowser;
			if (browser == null)
			{
				Debug.Log("SkywardFileBrowser: no window open");
				return false;
			}
			if (_path == null)
			{
				m_openBrowser = null;
				Debug.Log("SkywardFileBrowser: cancelled");
				if (browser.m_onCancel != null)
				{
					browser.m_onCancel();
				}
				return true;
			}
			string path = _path.IndexOf('/') < 0 && _path.IndexOf('\\') < 0 ? browser.m_startPath.TrimEnd('/') + "/" + _path : _path;
			if (!browser.m_saving && !browser.Openable(path))
			{
				Debug.Log("SkywardFileBrowser: cannot open " + path);
				return false;
			}
			m_openBrowser = null;
			Debug.Log("SkywardFileBrowser: " + (browser.m_saving ? "save to " : "open ") + path);
			browser.m_onDone(new[] { path });
			return true;
		}
		#endregion

		#region private methods
		private void OpenWindow(bool _saving, string _startPath, Action<string[]> _onDone, Action _onCancel, string[] _extensions)
		{
			m_saving = _saving;
			m_startPath = _startPath;
			m_onDone = _onDone;
			m_onCancel = _onCancel;
			m_extensions = _extensions;
			m_openBrowser = this;
			Debug.Log("SkywardFileBrowser: " + (_saving ? "save" : "open") + " window at " + _startPath);
		}

		private bool Openable(string _path)
		{
			return File.Exists(_path) && (m_extensions == null || m_extensions.Length == 0 || Array.IndexOf(m_extensions, Path.GetExtension(_path).TrimStart('.')) >= 0);
		}

		private static void OnHostResetting()
		{
			m_openBrowser = null;
		}
		#endregion
	}
}
