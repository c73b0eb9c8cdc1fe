/*
 * Fills the tk2dTextMesh on the same GameObject with text from the Locales singleton and refreshes
 * it whenever that singleton raises OnLocalesUpdated. Start can run the first lookup and then
 * subscribes, and OnDestroy unsubscribes. Unless IsKeyAbsolute is set, the key gets a prefix: the
 * name of the outermost ancestor that has a TaldaRio.Node, or the label's own name if there is
 * none, with any "(Clone)" suffix cut off. The arguments of the last call are kept, so a locale
 * change renders the text again with the same values.
 */
using System.Collections.Generic;

using TaldaRio.Extensions;

using UnityEngine;

public class LocalizedLabel : MonoBehaviour
{
	[Header("LocalizableLabel: Configuration")]
	public bool IsKeyAbsolute;
	public string LocaleKey;

	[Header("LocalizableLabel: Init OnAwake event")]
	public bool OnAwake = true;
	public bool overrideMaxChars = true;

	/// <summary>
	/// Arguments from the last SetLabelText call that found a text mesh. UpdateLocale passes a copy
	/// back, so clearing this list inside SetLabelText loses nothing.
	/// </summary>
	private List<object> args = new List<object>();

	private void Start()
	{
		if (OnAwake)
		{
			UpdateLocale(LocaleKey);
		}
		RegisterCallbacks();
	}

	private void OnDestroy()
	{
		UnregisterCallbacks();
	}

	private void UpdateLocale(string localeKey)
	{
		// With an empty key the object's name is used, so a label named Title under a Node root
		// named Shop looks up Shop.Title.
		if (string.IsNullOrEmpty(localeKey))
		{
			localeKey = gameObject.name;
		}

		SetLabelText(localeKey, this.args.ToArray());
	}

	private void RegisterCallbacks()
	{
		TaldaRio.Locales loc = TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.Instance;
		
		if (loc != null)
		{
			// Removing the handler before adding it keeps a repeated registration from adding a
			// second handler.
			loc.OnLocalesUpdated -= OnLocalesUpdated;
			loc.OnLocalesUpdated += OnLocalesUpdated;
		}
	}

	private void UnregisterCallbacks()
	{
		TaldaRio.Locales loc = TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.Instance;
		
		if (loc != null)
		{
			loc.OnLocalesUpdated -= OnLocalesUpdated;
		}
	}
	
	private void OnLocalesUpdated(string localeCode)
	{	
		UpdateLocale(LocaleKey);
	}

	private string GetRootName()
	{
		string rootName = name;
		// The loop keeps overwriting until it reaches the scene root, so the topmost Node ancestor
		// wins, not the nearest one.
		for (Transform parent = this.transform.parent; parent != null; parent = parent.parent)
		{
			if (parent.GetComponent<TaldaRio.Node>() != null)
			{
				rootName = parent.name;
			}
		}
		return rootName;
	}

	public void SetLabelText(string baseKey, params object[] args)
	{
		string rootName = CleanRoot(GetRootName());
		
		string concatKey = !IsKeyAbsolute ? $"{rootName}.{baseKey}" : baseKey;

		tk2dTextMesh text = GetComponent<tk2dTextMesh>();
		if (text != null)
		{
			string localizedText = string.Empty;

			try
			{
				localizedText = TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.Instance.Get(concatKey, args);
        		// LocaleKey is stored only when the lookup did not throw.
        		LocaleKey = baseKey;
			}
			catch (System.Exception e)
			{
				TaldaRio.PSLog.E(TaldaRio.CommonLogCategories.Locales).Invoke(TaldaRio.PSLog.Format("Failed to get localization with key '{0}' for label {1}. Error: {2}", baseKey, this.GetGameObjectPath(), e));
			}

			text.text = localizedText;
			
			if (overrideMaxChars)
			{
				// On a failed lookup the text is empty, so maxChars becomes 0.
				text.maxChars = text.text.Length;
			}

			// This runs even when the lookup threw, so a later refresh still has the arguments.
			this.args.Clear();
			if (args != null)
			{
				this.args.AddRange(args);
			}
		}
		else 
		{
			TaldaRio.PSLog.E(TaldaRio.CommonLogCategories.Locales).Invoke(TaldaRio.PSLog.Format("LocalizedLabel attached to GameObject without a tk2dTextMesh: {0}", this.GetGameObjectPath()));
		}
	}

	private string CleanRoot(string root)
	{
		if (root.Contains("(Clone)") )
		{
			// Cuts at the first '(', so "Popup(Clone)" becomes "Popup".
			return root.Substring(0, root.IndexOf('(') );
		}
		else
		{
			return root;
		}
	}

	public string GetLocalKey()
	{
		// Builds the same key SetLabelText would use for the stored LocaleKey, without looking it
		// up.
		return (!IsKeyAbsolute) ? $"{CleanRoot(GetRootName())}.{LocaleKey}" : LocaleKey;
	}
}
