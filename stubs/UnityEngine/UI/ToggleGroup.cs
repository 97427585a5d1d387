// Stand-in for Unity's UnityEngine.UI: ToggleGroup, keeping at most one of its toggles on (one always, unless switch-off is allowed).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ToggleGroup : UIBehaviour
	{
		// the toggles that name this group (not readonly: Instantiate copies it, repointed to the clone's toggles)
		private List<Toggle> m_Toggles = new List<Toggle>();

		public bool allowSwitchOff;

		internal void RegisterToggle(Toggle _toggle) { m_Toggles.Add(_toggle); }

		internal void UnregisterToggle(Toggle _toggle) { m_Toggles.Remove(_toggle); }

		internal bool AnyTogglesOn() { return m_Toggles.Exists(_t => _t.isOn); }

		// the group's other toggles turned off, each firing its own event
		internal void NotifyToggleOn(Toggle _toggle)
		{
			foreach (Toggle toggle in m_Toggles)
			{
				if (toggle != _toggle) { toggle.isOn = false; }
			}
		}
	}
}
