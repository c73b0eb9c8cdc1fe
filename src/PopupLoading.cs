/*
 * Non-closable loading popup with a main text, an optional message and an optional progress bar.
 * It sets the current scene's IsLoadingPopupOpen flag while alive and fades in and out over 0.8
 * seconds.
 */
using UnityEngine;

using TaldaRio;
using TaldaRio.Extensions;

public class PopupLoading : Popup
{
	public ProgressBar LoadingProgressBar { get; private set; }

	private tk2dTextMesh labelText;
    protected tk2dTextMesh labelOptionalMessage;

    protected override void OnAwake ()
	{
		base.OnAwake();
		
 		labelText 			= GetChildLabel("LabelText");
        labelOptionalMessage = GetChildLabel("LabelOptionalMessage");
        LoadingProgressBar	= GetChildWidget<ProgressBar>("LoadingProgressBar");
 		
		Closable = false;

		// OnDie recomputes the flag through IsLoadingShown instead of clearing it, so another
		// loading popup still shown can keep it set.
		if (Node.CurrentScene != null)
		{
			Node.CurrentScene.IsLoadingPopupOpen = true;
		}

		// The bar stays hidden until the first SetProgress call shows it.
		if (LoadingProgressBar != null)
		{
			LoadingProgressBar.SetActive(false);
		}
	}
	
	protected override void OnStart()
	{
		base.OnStart();

		if (LoadingProgressBar != null)
		{
			LoadingProgressBar.SetProgress(0f);
		}

	}

	protected override void OnDie()
	{
		base.OnDie();
		
		if (Node.CurrentScene != null)
		{
			Node.CurrentScene.IsLoadingPopupOpen = IsLoadingShown();
		}
	}

	public void SetText(string text, string optionalMessage = null)
	{
		labelText.text = text;
		SetOptionalMessage (optionalMessage);
	}

	public void SetTextLocale(string key, string optionalKey = null)
	{
		SetText(Locales.Instance.Get(key), !string.IsNullOrEmpty(optionalKey) ? Locales.Instance.Get(optionalKey) : null);
    }

    public void SetDim(bool applyDim)
    {
        this.applyDim = applyDim;
    }

    /// <summary>
    /// A null or empty text leaves the previous message in place.
    /// </summary>
    public void SetOptionalMessage(string text)
    {
        if (!string.IsNullOrEmpty (text)) {
			labelOptionalMessage.text = text;
		}
    }

    public virtual void SetProgress(float progress)
	{
		if (LoadingProgressBar != null)
		{
			LoadingProgressBar.SetActive(true);
				
			// Values are clamped to 0..1, so 1.4 draws as 1 and -0.2 as 0.
			LoadingProgressBar.SetProgress(Mathf.Clamp01(progress));
		}
	}

    public void LoadPrefabLoaders()
    {
        PrefabLoader[] loaders = GetComponentsInChildren<PrefabLoader>();

        if (loaders != null)
        {
            foreach (PrefabLoader loader in loaders)
            {
                loader.Load();
            }
        }
    }

    protected override NodeAction GetIntoTween()
	{
		return NodeActionFadeIn.Create(0.8f, Interpolator.LinearInst);
	}

	protected override NodeAction GetOutroTween()
	{
		return NodeActionFadeOut.Create(0.8f, Interpolator.LinearInst);
	}

	public override bool SendsUIEvents()
	{
		return false;
	}
}
