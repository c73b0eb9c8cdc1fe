/*
 * Sets up a lobby button from a ButtonComponent. When the graphic resources carry a valid path, it
 * hides the native layer, makes the button's own sprite transparent and loads a remote sprite.
 * Otherwise it shows the native layer. It then sets the label text and visibility, and keeps the
 * config for subclasses.
 */
using UnityEngine;

using TaldaRio.Extensions;
using TaldaRio;

namespace Bingo
{
	public class BingoLobbyButton
		: Button
	{
		public GameObject NativeLayer;
		public RemoteSprite RemoteLayer;
		public tk2dTextMesh LabelToTranslate;

		protected bool IsNative;
		protected ButtonComponent buttonConfig;

		public virtual void Init(ButtonComponent buttonComponent)
		{
			this.buttonConfig = buttonComponent;

			if ((buttonComponent.GraphicResources != null) && (StringUtils.IsValid(buttonComponent.GraphicResources.Path)))
			{
				IsNative = false;
				// Alpha 0 hides the built-in sprite but leaves the component in place, so the
				// remote image shows instead.
				if (GetComponent<tk2dBaseSprite>() != null)
					GetComponent<tk2dBaseSprite>().color = new Color(1, 1, 1, 0);

				NativeLayer.Map(l => l.SetActive(false));
				RemoteLayer.Map
					( (RemoteSprite l) =>
					  {
						  l.gameObject.SetActive(true);

						  // The locale-specific sprite is tried first; if that load reports
						  // failure, the same path is loaded without a locale.
						  l.SetSpriteLocale(buttonComponent.GraphicResources.Path, null, (bool success) => 
						  {
							  if (!success)
								  l.SetSprite(buttonComponent.GraphicResources.Path);
						  });
					  });
			}
			else
			{
				IsNative = true;
				NativeLayer.Map(l => l.SetActive(true));
				RemoteLayer.Map(l => l.gameObject.SetActive(false));
			}

			LabelToTranslate.Map(l => l.text = buttonConfig.Translated.ShortDescription);

			// Visibility is set last, so a hidden button is still fully configured.
			gameObject.SetActive(buttonComponent.Visible);
		}
	}
}
