using TaldaRio;
using TaldaRio.Extensions;

/// <summary>
/// Small ranking of the top menu: row "Player{seat}" shows the nickname of the player at that
/// seat and his points.
/// </summary>
public class MiniGameRanking : Node
{
    public void UpdatePlayerBoxesData(WidgetSmallPlayerBox playerBox, int pos)
    {
        bool seated = playerBox.UserVars != null;
        GetChildGameObject("Player" + pos).SetActive(seated);
        if (seated)
        {
            GetChildLabel("Player" + pos + "/LabelName").text = playerBox.UserVars.NickName;
        }
    }

    public void UpdateData(int[] finalPoints)
    {
        for (int i = 0; i < finalPoints.Length; i++)
        {
            GetChildLabel("Player" + i + "/LabelPoints").text = finalPoints[i].ToString();
        }
    }

    public void ClearGameState()
    {
        foreach (tk2dTextMesh label in GetAllChildrenWidgetRecursive<tk2dTextMesh>(gameObject, "LabelPoints"))
        {
            label.text = "0";
        }
    }
}
