/*
 * Lobby tutorial popup that, on awake, caches its arrow, message label, halo and character
 * children by name and makes itself not closable.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.UI;

namespace Bingo {
    public class PopupBingoLobbyTutorial : Popup {
        public TutorialDataList TutorialItemList;

        string[] initialSortingLayer;
        GameObject[] highlightedObject;
        tk2dSprite arrow;
        tk2dTextMesh messageLabel;
        tk2dSprite spriteHalo;
        GameObject character;
        int step = 0;
        UITypes.InputData input;

        TutorialData item;

        protected override void OnAwake() {
            base.OnAwake();

            // Children are found by these exact names, so renaming them in the prefab breaks these
            // lookups.
            this.arrow = this.GetChildSprite("ArrowSprite");
            this.messageLabel = this.GetChildLabel("MessageLabel");
            this.spriteHalo = this.GetChildSprite("SpriteHalo");
            this.character = this.GetChildGameObject("SpriteCharacter");

            // Set after base.OnAwake, so it overrides any value the base awake assigns.
            this.Closable = false;
        }

        public void Init(GameObject[] _highlightedObj, int _step, System.Action _preCloseAction = null, bool _selfClose = false, System.Action _onSkip = null) {
        }
    }
}
