/*
 * An admin-menu page showing the server settings URL and properties JSON that GameController last
 * used, with buttons that copy each raw string to the clipboard. The JSON is parsed into a
 * Hashtable, and each top-level entry is printed as a bold upper-cased heading followed by the
 * pretty-printed JSON of its value.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Sfs2X.Entities.Data;
using TaldaRio.Extensions;

namespace TaldaRio
{
	public class AdminGlobalPropertiesMenu : AdminMenuCategory<AdminGlobalPropertiesMenu>
	{
		public const string MENU_TITLE = "Global Properties Viewer";
		public const string MENU_PREFAB = "AdminMenu/Menus/AdminGlobalPropertiesMenu";

        public UnityEngine.UI.Button CopyUrlButton;
        public UnityEngine.UI.Button CopyJsonButton;
        public Text PropertiesUrlText;
        public Text PropertiesInfoText;

		public static AdminMenu.Category CreateCategory()
		{
			return new AdminMenu.Category() { AdminOnly = false, Title = MENU_TITLE, PrefabResource = MENU_PREFAB };
		}

		public override void OnOpen()
		{
			base.OnOpen();
            CopyUrlButton.onClick.AddListener(() => Utils.ClipBoard = GameController.Instance.ServerSettingsLastUsedUrl);
            CopyJsonButton.onClick.AddListener(() => Utils.ClipBoard = GameController.Instance.ServerSettingsLastReceivedProperties);
            // The URL is also passed through FormatJson before display, while the copy button
            // copies the unformatted string.
            PropertiesUrlText.text = JsonUtils.FormatJson(GameController.Instance.ServerSettingsLastUsedUrl);
            PropertiesInfoText.text = GeneratePrettierPropertiesString();
		}

        private string GeneratePrettierPropertiesString()
        {
            string jsonString = GameController.Instance.ServerSettingsLastReceivedProperties;

            Hashtable properties = jsonString.FromJSONString();

            StringBuilder infIoText = new StringBuilder();

            foreach (System.Collections.DictionaryEntry propEntry in properties)
			{
                string propertyLayerName  = propEntry.Key.ToString().ToUpper();
                // Each top-level value must be a JSON object parsed as a Hashtable. A value of any
                // other type makes this cast throw.
                Hashtable propertyLayerInfo = (Hashtable) propEntry.Value;
                infIoText.AppendLineFormat("<b>{0}</b>", propertyLayerName);
                infIoText.AppendLineFormat("{0}", JsonUtils.FormatJson(propertyLayerInfo.ToJSONString()));
                // The two empty lines separate one property layer from the next.
                infIoText.AppendLine();
                infIoText.AppendLine();
            }

            return infIoText.ToString();
        }
    }
}
