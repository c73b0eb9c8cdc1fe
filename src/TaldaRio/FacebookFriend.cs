/*
 * Reads one parsed Graph API friend entry into fields. A key that is missing, or that holds a
 * value of another type, leaves its field null. The picture URL is null unless the nested picture
 * and data values are both dictionaries. The invite lists flip selected through Select and
 * ToggleSelected.
 */
using System.Collections.Generic;

namespace TaldaRio
{
    /// <summary>
    /// A Facebook friend in the invite lists, from a Graph API entry:
    /// {"id", "name", "picture": {"data": {"url"}}}. Starts selected.
    /// </summary>
    public class FacebookFriend
    {
        public string id;
        public string name;
        public string urlImage;
        public bool selected = true;

        public FacebookFriend(Dictionary<string, object> data)
        {
            object value;
            id = data.TryGetValue("id", out value) ? value as string : null;
            name = data.TryGetValue("name", out value) ? value as string : null;
            var picture = data.TryGetValue("picture", out value) ? value as Dictionary<string, object> : null;
            var pictureData = picture != null && picture.TryGetValue("data", out value) ? value as Dictionary<string, object> : null;
            urlImage = pictureData != null && pictureData.TryGetValue("url", out value) ? value as string : null;
        }

        public void Select(bool select)
        {
            selected = select;
        }

        public void ToggleSelected()
        {
            selected = !selected;
        }
    }
}
