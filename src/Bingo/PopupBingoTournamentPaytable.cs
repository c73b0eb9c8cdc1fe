/*
 * Tournament paytable popup with tabs. Init titles the popup and adds one cell per tournament
 * points entry and one per weekly points entry to two separate grids. It then wires the close and
 * ranking buttons and lays both grids out a few frames later. OnTabsChanged restyles every tab as
 * selected or unselected through colors and vertical offsets.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using Bingo.SFX;

namespace Bingo {
    public class PopupBingoTournamentPaytable : PopupTabs {
        [SerializeField] private TaldaRio.GridLayout tournamentsGrid;
        [SerializeField] private TaldaRio.GridLayout weeklyGrid;
        [SerializeField] private Button buttonClose;
        [SerializeField] private Button rankingButton;
        [SerializeField] private tk2dTextMesh titleLabel;

        /// <summary>
        /// Colors applied by OnTabsChanged to tab backgrounds, labels, icons and borders.
        /// </summary>
        public Color SelectedBgColor;
        public Color UnselectedBgColor;
        public Color SelectedTextColor;
        public Color UnselectedTextColor;
        public Color BgColor;

        public GameObject CellTemplate;

        public void Init(BingoTournament tournament) {
            titleLabel.text = $"{tournament.TournamentName} {Locales.Instance.Get("PopupBingoTournamentPaytable.Title")}";

            for (int i = 0; i < tournament.PointsType.Count; i++) {
                // Cells are only added, never removed, so each further Init call adds another full
                // set to both grids.
                GameObject instance = this.InstantiateObject(this.CellTemplate, this.tournamentsGrid.transform);
                BingoTournamentPaytableWidget tournamentWidget = instance.GetComponent<BingoTournamentPaytableWidget>();

                // A template without the widget still leaves an uninitialized cell in the grid.
                if (tournamentWidget != null) {
                    // Each cell gets the entry's key and value plus its row index i.
                    tournamentWidget.Init(tournament.PointsType[i].Key, tournament.PointsType[i].Value, i);
                }
            }

            for (int i = 0; i < tournament.WeeklyPoints.Count; i++) {
                GameObject instance = this.InstantiateObject(this.CellTemplate, this.weeklyGrid.transform);
                BingoTournamentPaytableWidget weeklyWidget = instance.GetComponent<BingoTournamentPaytableWidget>();

                if (weeklyWidget != null) {
                    // Same as the tournament loop except for the trailing true argument to the
                    // widget's Init.
                    weeklyWidget.Init(tournament.WeeklyPoints[i].Key, tournament.WeeklyPoints[i].Value, i, true);
                }
            }

            this.buttonClose.OnTouched = (_) => { Close(); };

            this.rankingButton.OnTouched = (_) => {
                // Opens the tournaments popup on its this-week tab; this paytable is not closed by
                // the touch.
                this.OpenPopupUnique<PopupBingoTournaments>("Bingo/Prefabs/Popups", (p) => { p.InitThisWeekTab(); });
            };

            // Layout runs four frames after the cells are created rather than at once, so both
            // grids are positioned only after the new cells have existed for those frames.
            CoroutineExt.WaitForFramesAndExec(this, 4, (_) => {
                this.tournamentsGrid.Layout();
                this.weeklyGrid.Layout();
            });
        }

        protected override void OnTabsChanged(GameObject newTab, System.Collections.Generic.List<GameObject> tabs) {
            for (int i = 0; i < tabs.Count; i++) {
                // Tabs are matched by name, so any tab sharing the new tab's name is styled as
                // selected too.
                if (tabs[i].name.Equals(newTab.name)) {
                    tk2dBaseSprite newTabSprite = newTab.GetComponent<tk2dBaseSprite>();

                    // Parts are found by path under this popup. Label, TopBorder, BottomBorder and
                    // IconSprite are used without checks and must exist, while LabelSubtitle is
                    // optional.
                    tk2dTextMesh tabLabel = GetChildLabel(newTab.name + "/Label");
                    tk2dTextMesh tabSubtitleLabel = GetChildLabel(newTab.name + "/LabelSubtitle");
                    tk2dBaseSprite topBorder = GetChildBaseSprite(newTab.name + "/TopBorder");
                    tk2dBaseSprite bottomBorder = GetChildBaseSprite(newTab.name + "/BottomBorder");
                    tk2dBaseSprite iconSprite = GetChildBaseSprite(newTab.name + "/IconSprite");

                    //BG
                    newTabSprite.color = SelectedBgColor;

                    //Label
                    tabLabel.color = SelectedTextColor;
                    // The selected tab puts its label at y -9 and its icon at y -5, while
                    // unselected tabs return the label to 0 and the icon to 6. X is kept and z is
                    // set to 0.
                    tabLabel.transform.localPosition = new Vector3(tabLabel.transform.localPosition.x, -9, 0);

                    //Sprite
                    iconSprite.transform.localPosition = new Vector3(iconSprite.transform.localPosition.x, -5, 0);
                    iconSprite.color = SelectedTextColor;

                    //BOT
                    topBorder.color = BgColor;
                    // Borders swap roles: the selected tab gets a BgColor top and a
                    // SelectedBgColor bottom, and unselected tabs get an UnselectedBgColor top and
                    // a BgColor bottom.
                    bottomBorder.color = SelectedBgColor;

                    //Subtitle
                    if ((bool)tabSubtitleLabel) {
                        // The (bool) test is Unity's object existence check, so tabs without a
                        // subtitle skip this.
                        tabSubtitleLabel.color = SelectedTextColor;
                    }
                } else {
                    tk2dBaseSprite tabsSprite = tabs[i].GetComponent<tk2dBaseSprite>();

                    tk2dTextMesh tabLabel = GetChildLabel(tabs[i].name + "/Label");
                    tk2dTextMesh tabSubtitleLabel = GetChildLabel(tabs[i].name + "/LabelSubtitle");
                    tk2dBaseSprite topBorder = GetChildBaseSprite(tabs[i].name + "/TopBorder");
                    tk2dBaseSprite bottomBorder = GetChildBaseSprite(tabs[i].name + "/BottomBorder");
                    tk2dBaseSprite iconSprite = GetChildBaseSprite(tabs[i].name + "/IconSprite");

                    //BG
                    tabsSprite.color = UnselectedBgColor;
                    //Label
                    tabLabel.color = UnselectedTextColor;
                    tabLabel.transform.localPosition = new Vector3(tabLabel.transform.localPosition.x, 0, 0);

                    //Sprite
                    iconSprite.transform.localPosition = new Vector3(iconSprite.transform.localPosition.x, 6, 0);
                    iconSprite.color = UnselectedTextColor;

                    //BOT
                    topBorder.color = UnselectedBgColor;
                    bottomBorder.color = BgColor;

                    //Subtitle
                    if ((bool)tabSubtitleLabel) {
                        tabSubtitleLabel.color = UnselectedTextColor;
                    }
                }
            }
        }
    }
}
