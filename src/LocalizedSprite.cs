/*
 * Swaps a tk2dSprite to the variant for the current locale when the sprite name ends in an
 * underscore followed by a known locale code. Awake caches the sprite, can localize it once, and
 * registers for per-frame updates through GameController. OnEnable and OnDisable attach and detach
 * the OnLocalesUpdated handler. HandleUpdate localizes again when another component has set a name
 * different from the one applied here. A locale change does so only when its code differs from the
 * one last used. SetSprite tries the current locale code first, then the fallback code from
 * LocaleCodes.
 */
using static TaldaRio.UI.UITypes;

using System.Linq;

using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class LocalizedSprite : MonoBehaviour, IUpdateHandler
{
	private tk2dSprite sprite;
	/// <summary>
	/// The name last applied by SetSprite. HandleUpdate compares against it to notice sprite
	/// changes made elsewhere.
	/// </summary>
	private string cachedSpriteName;

	/// <summary>
	/// The code used by the last SetSprite call. It can be the fallback code rather than the
	/// current one.
	/// </summary>
	private string localeCode;

	[Header("LocalizableSprite: Init OnAwake event")]
	public bool OnAwake = true;
	
	private void Awake()
	{
		this.sprite = gameObject.GetComponent<tk2dSprite>();
		if (OnAwake && this.sprite != null)
		{
			UpdateSpriteLocale(this.sprite);
		}
		
		// The two false flags are passed as they stand. Unregistration happens only in OnDestroy,
		// while the locale handler follows enable and disable.
		GameController.RegisterUpdateCallback(this, false, false);
	}

	private void OnDestroy()
	{
		GameController.UnregisterUpdateCallback(this);
	}

	private void OnEnable()
	{
		Locales locales = Singleton<Locales, SingletonNoFeatures>.GetInstance();
		
		if (locales != null)
		{
			locales.OnLocalesUpdated -= OnLocalesUpdated;
			locales.OnLocalesUpdated += OnLocalesUpdated;
		}
	}

	private void OnDisable()
	{
		Locales locales = Singleton<Locales, SingletonNoFeatures>.GetInstance();
		if (locales != null)
		{
			locales.OnLocalesUpdated -= OnLocalesUpdated;
		}
	}

	private void OnLocalesUpdated(string newLocaleCode)
	{
		if (this.sprite != null && (this.sprite.CurrentSprite != null))
		{
			if (this.sprite != null)
			{
				if (localeCode != newLocaleCode) // skipping an extra loop for selfloc, Handleupdate does the same thing.
				{
					UpdateSpriteLocale(this.sprite);
				}
			}
		}
		else
		{
			PSLog.W(CommonLogCategories.UI).Invoke(PSLog.Format("LocalizedSprite {0} has a null sprite and wont work.", this.GetGameObjectPath()));
		}
	}

	private void UpdateSpriteLocale(tk2dSprite sprite)
	{
		if (sprite != null && (sprite.CurrentSprite != null))
		{
			SetSprite(sprite.CurrentSprite.name);
		}
		else
		{
			PSLog.W(CommonLogCategories.UI).Invoke(PSLog.Format("LocalizedSprite {0} has a null sprite and wont work.", this.GetGameObjectPath()));
		}
	}

	public void HandleUpdate()
	{
		if (this.sprite != null && (this.sprite.CurrentSprite != null))
		{
			if (this.sprite != null && !this.sprite.CurrentSprite.name.Equals(cachedSpriteName))
			{
				UpdateSpriteLocale(this.sprite);
			}
		}
		else
		{
			PSLog.W(CommonLogCategories.UI).Invoke(PSLog.Format("LocalizedSprite {0} has a null sprite and wont work.", this.GetGameObjectPath()));
		}
	}

	public void HandleLateUpdate()
	{
	}

	public virtual int GetUpdateOrder()
	{
		return 0;
	}

	public virtual bool CanUpdate()
	{
		// Reports false while this component or its GameObject is inactive.
		return isActiveAndEnabled;
	}

	public void SetSprite(string spriteName)
	{
		if (this.sprite == null)
		{
			return;
		}
		
		string localeCode = Singleton<Locales, SingletonNoFeatures>.Instance.LocaleCode;
		Pair<string, bool> locData = PollLocalizedSpriteName(spriteName, localeCode);

		// Second is false when the name has no locale suffix or no definition in the collection
		// matches. The fallback locale is then tried, and if that also fails the original name is
		// applied unchanged.
		if (!locData.Second)
		{
			localeCode = LocaleCodes.GetFallbackLocaleCode();
			locData = PollLocalizedSpriteName(spriteName, localeCode);
		}

		this.localeCode = localeCode;
		this.sprite.SetSprite(locData.First);
		this.cachedSpriteName = locData.First;
	}

	private Pair<string, bool> PollLocalizedSpriteName(string spriteName, string locale)
	{
		if (!IsLocalizedSprite(spriteName))
		{
			return new Pair<string, bool>(spriteName, false);
		}

		// Definitions are scanned in collection order and the first match is returned.
		foreach (tk2dSpriteDefinition spriteDef in this.sprite.Collection.inst.spriteDefinitions)
		{
			if (IsDesiredDefinition(spriteDef.name, spriteName, locale))
			{
				return new Pair<string, bool>(spriteDef.name, true);
			}
		}

		return new Pair<string, bool>(spriteName, false);
	}

	public bool IsLocalizedSprite(string spriteName)
	{
	    // "button_play_en" counts as localized only if LocaleCodes.Locales contains "en". A name
	    // without '_' is rejected before Substring runs.
	    return spriteName.Contains('_') && LocaleCodes.Locales.Contains(spriteName.Substring(spriteName.LastIndexOf('_') +1));
	}

	public bool IsDesiredDefinition(string defName, string spriteName, string localeCode)
	{
		// Trace for sprite "button_play_en" and locale "fr": defName must contain "button_play",
		// and its last underscore segment must contain "_fr", so "button_play_fr" matches. Both
		// tests use Contains, so "big_button_play_fr" and "button_play_fra" also pass.
		return defName.Contains(spriteName.Substring(0, spriteName.LastIndexOf('_')) ) && defName.Contains('_') && defName.Substring(defName.LastIndexOf('_')).Contains("_"+localeCode);
	}

	private bool SpriteNameDoesNotExist(tk2dSprite spr, string spriteName)
	{
		return spr.Collection.GetSpriteIdByName(spriteName, -1) == -1;
	}
}
