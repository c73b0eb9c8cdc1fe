/*
 * Builds the options menu as a grid of MenuOptionWidget buttons from the metro rows in
 * MenuMetroServerSettings. The grid is laid out horizontally or vertically according to
 * GameSettings.IsHorizontal. OnStart reads two marker positions to work out the cell spacing.
 * InitButtons then sets up the admin button and calls the matching layout routine, and the sorting
 * order is refreshed last. Both layouts place only cells whose IsValid() holds, while GetNumSpaces
 * applies platform, scene and admin filters to size the horizontal grid. Closing saves the user
 * settings before the base close.
 */
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Settings;
using TaldaRio.UI;
using static TaldaRio.UI.UITypes;
using System;
using UnityEngine;

/// <summary>
/// This is PopupMenuOptions class.
/// </summary>
public class PopupMenuOptions : Popup
{

    public GameObject MenuOptionWidget;

    private const string METRO_PROPERTIES = "metro_properties_v2";
    /// <summary>
    /// Position of the first cell, taken from PosFirst or from PosFirstVertical depending on
    /// orientation.
    /// </summary>
    private Vector3 posFirst;
    /// <summary>
    /// Spacing between neighbouring cells, taken from the two position markers; offsetY is positive
    /// when the second marker sits lower than the first.
    /// </summary>
    private float offsetX;
    private float offsetY;


    protected override void OnAwake()
    {
        base.OnAwake();
        // The scroll direction follows the same orientation flag that the layout uses.
        GetChildWidget<ScrollPanel>("ItemsVirtualPosition").Mode = ProjectSettings.GetInstance().GameSettings.IsHorizontal ? ScrollDirection.Horizontal : ScrollDirection.Vertical;
    }

    protected override void OnStart()
    {
        base.OnStart();

        this.posFirst = (ProjectSettings.GetInstance().GameSettings.IsHorizontal) ? GetChildGameObject("PosFirst").transform.localPosition : GetChildGameObject("PosFirstVertical").transform.localPosition;
        
        Vector3 posSecond = (ProjectSettings.GetInstance().GameSettings.IsHorizontal) ? GetChildGameObject("PosSecond").transform.localPosition : GetChildGameObject("PosSecondVertical").transform.localPosition;
        // Example: PosFirst (-300, 200) and PosSecond (-150, 50) give offsetX = 150 and offsetY =
        // 150.
        this.offsetX = posSecond.x - this.posFirst.x;
        this.offsetY = this.posFirst.y - posSecond.y;

        this.InitButtons();
        
        this.UpdateSortingOrder();
    }

    /// <summary>
    /// Adds ColumnSize × RowSize for each cell shown on "all" or "mobile" platforms in a matching
    /// scene; admin-only cells count only when the player is an admin. For example, a 2×1 cell and
    /// a 1×1 cell visible in the lobby give 3.
    /// </summary>
    private int GetNumSpaces(MetroPropertiesRowHash[] metroContent)
    {
        var numSpaces = 0;
        foreach (MetroPropertiesRowHash row in metroContent)
        {
            MetroPropertiesCellHash[] elements = row.Elements;
            foreach (MetroPropertiesCellHash element in elements)
            {
                string platform = element.Platform;
                string scene = element.Scene;
                bool admin = element.Admin;

                if (platform == "all" || platform == "mobile")
                {
                    if (scene == "all" || (Node.CurrentScene.IsLobby && scene == "lobby") || (Node.CurrentScene.IsGame && scene == "game"))
                    {
                        if (!admin || gameClient.IsPlayerAdmin())
                        {
                            numSpaces += element.ColumnSize * element.RowSize;
                        }
                    }
                }
            }
        }

        return numSpaces;
    }

    private void InitButtons()
    {
        int version = MenuMetroServerSettings.Version;
        MetroPropertiesRowHash[] metroRows = MenuMetroServerSettings.Rows;

        // When the server rows are missing or empty, an error is logged and no option buttons or
        // admin button are set up.
        if (metroRows == null || metroRows.Length == 0)
        {
            Debug.LogError("No se han encontrado las propiedades en el admin para: metro_properties_v2");
            return;
        }
        
        Button button = GetChildButton("ButtonAdminMenu");
        if (button != null)
        {
            // The admin button is shown only when AdminMenu allows it; pressing it opens the admin
            // menu and closes this popup.
            var isAdmin = AdminMenu.CanShowMenuButton();
            button.SetActive(isAdmin);
            if (isAdmin)
            {
                button.OnTouched = delegate (Button x)
                {
                    AdminMenu.Open();
                    Close();
                };
            }
        }

        if (ProjectSettings.GetInstance().GameSettings.IsHorizontal)
        {
            InitHorizontal(metroRows, version);
        }
        else
        {
            InitVertical(metroRows, version);
        }
    }

    /// <summary>
    /// Fills rows left to right and starts a new row after roughly numSpaces/numRows column units;
    /// rows are spread evenly over twice the height of posFirst. Example: 7 spaces over 3 rows
    /// gives ceil(7/3) = 3 units per row, and with posFirst.y = 120, emptyHeight is 240, so rows
    /// sit 120 apart.
    /// </summary>
    private void InitHorizontal(MetroPropertiesRowHash[] metroRows, int version)
    {
        int numRows = metroRows.Length;
        int numSpaces = GetNumSpaces(metroRows);
        var emptyHeight = Mathf.Abs(posFirst.y* 2);
        int numspacesPerRow = Mathf.CeilToInt((float)numSpaces / (float)numRows);
        float offsetYScale = emptyHeight / (float)(numRows - 1);
        Vector3 posCurrent = this.posFirst;
        var virtualContent = GetChildGameObject("ItemsVirtualPosition/Content");
        int counter = 0;

        foreach (MetroPropertiesRowHash row in metroRows)
        {
            MetroPropertiesCellHash[] elements = row.Elements;
            foreach (MetroPropertiesCellHash element in elements)
            {
                if (element.IsValid())
                {
                    GameObject button = InstantiateObject(MenuOptionWidget, virtualContent.transform);
                    button.GetComponent<MenuOptionWidget>().Init(this, element, version, offsetX);

                    int columnSize = element.ColumnSize;
                    // A wide cell is centred over its span. For columnSize 2 the cell is shifted
                    // half an offsetX right, and the cursor then moves 1.5 offsetX, so the next
                    // cell starts 2 offsetX after the wide cell's first column.
                    posCurrent.x += (this.offsetX * 0.5f) * (columnSize - 1);
                    button.transform.localPosition = new Vector3(posCurrent.x, posCurrent.y);
                    posCurrent.x += (this.offsetX + (this.offsetX * 0.5f) * (columnSize - 1));

                    // Rows wrap by column units, not by cell count, and each wrap sends x back to
                    // the first column.
                    counter += columnSize;

                    if (counter >= numspacesPerRow)
                    {
                        counter = 0;
                        posCurrent.x = this.posFirst.x;
                        posCurrent.y -= offsetYScale;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fills columns from top to bottom, placing each valid cell offsetY below the one before.
    /// After as many cells as the first row has elements, the cursor moves right by offsetY and
    /// returns to the top. With 3 elements in the first row, cells 0–2 form the first column and
    /// cell 3 starts the second.
    /// </summary>
    private void InitVertical(MetroPropertiesRowHash[] metroRows, int version)
    {
        int columns = metroRows[0].Elements.Length;
        int numElements = GetNumSpaces(metroRows);
        int numcolumnpeerRows = Mathf.CeilToInt((float)numElements / (float)columns);
        Vector3 posCurrent = this.posFirst;
        var virtualContent = GetChildGameObject("ItemsVirtualPosition/Content");
        int counter = 0;
        
        foreach (MetroPropertiesRowHash row in metroRows)
        {
            MetroPropertiesCellHash[] elements = row.Elements;
            foreach (MetroPropertiesCellHash element in elements)
            {
                if (element.IsValid())
                {
                    GameObject button = InstantiateObject(MenuOptionWidget, virtualContent.transform);
                    button.GetComponent<MenuOptionWidget>().Init(this, element, version, offsetX);

                    posCurrent.y = this.posFirst.y + (this.offsetY * -counter);
                    button.transform.localPosition = new Vector3(posCurrent.x, posCurrent.y);
                    counter++;

                    if (counter >= columns)
                    {
                        counter = 0;
                        posCurrent.x += this.offsetY;
                        posCurrent.y = this.posFirst.y;
                    }
                }
            }
        }
    }

    /// <summary>
    /// User settings are saved on every Close call, before the base popup closes.
    /// </summary>
    public override void Close()
    {
        GameClient.SaveUserSettings();
        base.Close();
    }
}
