// Stands in for Unity UI's controls (Selectable, Button, Toggle, InputField, Dropdown, ScrollRect): they keep their state and raise their events when the code sets values; a Button's onClick is also raised by the EventSystem's click (see EventSystems).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
	}

	public class Toggle : Selectable
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		bool m_IsOn;
		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
		public bool isOn { get { return m_IsOn; } set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); } }
	}

	public class InputField : Selectable
	{
		string m_Text = "";
		public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
	}

	public class Dropdown : Selectable
	{
		[Serializable] public class DropdownEvent : UnityEvent<int> { }
		readonly List<string> m_Options = new List<string>();
		int m_Value;
		public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
		public int value
		{
			get { return m_Value; }
			set
			{
				int v = m_Options.Count == 0 ? 0 : Mathf.Clamp(value, 0, m_Options.Count - 1);
				if (v == m_Value) return;
				m_Value = v; onValueChanged.Invoke(v);
			}
		}
		public void AddOptions(List<string> options) => m_Options.AddRange(options);
	}

	public class ScrollRect : UIBehaviour
	{
		[SerializeField] RectTransform m_Content;
		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
	}
}
