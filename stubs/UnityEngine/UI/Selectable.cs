// Stand-in for Unity's UnityEngine.UI: Selectable, Button, Toggle and Slider reacting to clicks and value changes as Unity does.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public bool interactable = true;

		public bool IsInteractable() { return interactable && CanvasGroup.Allows(gameObject); }

		protected bool CanPress() { return isActiveAndEnabled && IsInteractable(); }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		/// <summary>
		/// Any click counts here, as the event data has no button; Unity ignores all but the left
		/// button.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData _eventData)
		{
			if (CanPress()) { onClick.Invoke(); }
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		private bool m_IsOn = true;
		private ToggleGroup m_Group;

		public ToggleEvent onValueChanged = new ToggleEvent();

		public ToggleGroup group
		{
			get { return m_Group; }
			set
			{
				if (m_Group != null) { m_Group.UnregisterToggle(this); }
				m_Group = value;
				if (m_Group == null) { return; }
				m_Group.RegisterToggle(this);
				if (m_IsOn) { m_Group.NotifyToggleOn(this); }
			}
		}

		// in a group: turning on turns the others off first; the last one on stays on (its event fires
		// again) unless the group allows switch-off
		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value) { return; }
				m_IsOn = value;
				if (m_Group != null && (m_IsOn || (!m_Group.allowSwitchOff && !m_Group.AnyTogglesOn())))
				{
					m_IsOn = true;
					m_Group.NotifyToggleOn(this);
				}
				onValueChanged.Invoke(m_IsOn);
			}
		}

		public virtual void OnPointerClick(PointerEventData _eventData)
		{
			if (CanPress()) { isOn = !isOn; }
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		private float m_Value;

		/// <summary>
		/// Plain fields here, so changing the range leaves value as it is; Unity's setters clamp
		/// value again.
		/// </summary>
		public float minValue;
		public float maxValue = 1f;
		public SliderEvent onValueChanged = new SliderEvent();

		public float value { get { return m_Value; } set { Set(value, true); } }

		public void Set(float _input, bool _sendCallback)
		{
			float v = Mathf.Clamp(_input, minValue, maxValue);
			if (v == m_Value) { return; }
			m_Value = v;
			if (_sendCallback) { onValueChanged.Invoke(v); }
		}
	}
}
