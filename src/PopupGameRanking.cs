using System.Collections.Generic;
using System.Linq;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

/// <summary>
/// Ranking of the current game from the player boxes: each row shows a player (in pairs games a
/// team: seats 0 and 2 against 1 and 3) and the points in his box, best first (fewest first when
/// the game ranks inverted).
/// </summary>
public class PopupGameRanking : Popup
{
    [SerializeField] Button buttonClose;

    public void Init(List<GameObject> playerBoxes, bool invertedSort, bool closable, bool pairs)
    {
        Closable = closable;
        buttonClose.OnTouched = _ => Close();

        var rows = new List<KeyValuePair<string, int>>();
        foreach (GameObject box in playerBoxes)
        {
            WidgetPlayerBox playerBox = box.GetComponent<WidgetPlayerBox>();
            string points = playerBox.GetChildLabel("LabelNumPoints").text;
            int value;
            int.TryParse(new string(points.TakeWhile(char.IsDigit).ToArray()), out value);
            rows.Add(new KeyValuePair<string, int>(playerBox.UserVars.NickName, value));
        }

        if (pairs && rows.Count == 4)
        {
            rows = new List<KeyValuePair<string, int>>
            {
                new KeyValuePair<string, int>(rows[0].Key + " & " + rows[2].Key, rows[0].Value + rows[2].Value),
                new KeyValuePair<string, int>(rows[1].Key + " & " + rows[3].Key, rows[1].Value + rows[3].Value)
            };
        }

        rows = invertedSort ? rows.OrderBy(r => r.Value).ToList() : rows.OrderByDescending(r => r.Value).ToList();
        for (int i = 0; i < 4; i++)
        {
            GetChildGameObject("Row" + i).SetActive(i < rows.Count);
            if (i < rows.Count)
            {
                GetChildLabel("Row" + i + "/LabelName").text = rows[i].Key;
                GetChildLabel("Row" + i + "/LabelPoints").text = rows[i].Value.ToString();
            }
        }
    }
}
