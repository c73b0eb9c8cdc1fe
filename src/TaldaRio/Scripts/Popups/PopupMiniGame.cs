/*
 * Hosts a minigame widget inside the VirtualMiniGame child, choosing the prefab by uid and raising
 * the widget's sorting order by popupZ so it layers with the popup.
 */
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Minigames;
using UnityEngine;

namespace TaldaRio.Scripts.Popups
{
    public class PopupMiniGame : Popup
    {
        public GameObject WidgetMiniGameSlotsPrefab;
        public GameObject WidgetMiniGameSlotsV2Prefab;
        Button buttonClose;

        public enum MinigameType
        {
            MiniGameLobby,
            MiniLocoSlot
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            buttonClose = GetChildButton("ButtonClose");

            buttonClose.OnTouched = (x) => Close();
        }

        public virtual void Init(string uid, string roomName = "")
        {
            var content = GetChildGameObject("VirtualMiniGame");
            // "minislots" uses the first prefab with its MinigameSlots component, and both v2 uids
            // use the V2 prefab with its Minigame component. When that component is found, it
            // receives the uid and the room name.
            switch (uid)
            {
                case "minislots":
                    {
                        var widgetMiniGameSlots = Instantiate(WidgetMiniGameSlotsPrefab, content.transform);
                        widgetMiniGameSlots.IncSortingOrderRecursively(popupZ);
                        var ws = widgetMiniGameSlots.GetComponent<MinigameSlots>();

                        if(ws != null)
                        {
                            ws.Init(uid);
                            ws.SetRoomName(roomName);
                        }
                        break;
                    }

                case "minislots_v2_parchis":
                case "minislots_v2":
                    {
                        var widgetMiniGameSlots = Instantiate(WidgetMiniGameSlotsV2Prefab, content.transform);
                        widgetMiniGameSlots.IncSortingOrderRecursively(popupZ);
                        var ws = widgetMiniGameSlots.GetComponent<Minigame>();

                        if(ws != null)
                        {
                            ws.Init(uid);
                            ws.SetRoomName(roomName);
                        }
                        break;
                    }

                default:
                    // Any other uid still gets the first prefab, but its component is not
                    // initialized.
                    Instantiate(WidgetMiniGameSlotsPrefab, content.transform).IncSortingOrderRecursively(popupZ);
                    break;
            }
        }
    }
}
