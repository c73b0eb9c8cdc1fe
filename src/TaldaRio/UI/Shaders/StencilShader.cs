/*
 * Keeps a "_Stencil" integer parameter on this object's CustomShader equal to StencilValue, and
 * refreshes it on Awake, OnEnable and OnDisable in edit mode as well as play mode.
 * UpdateCustomParams creates the parameter once and afterwards only rewrites its value. Subclasses
 * override it to add their own parameters after calling the base.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.UI.Shaders
{
    [RequireComponent(typeof(CustomShader))]
    [ExecuteInEditMode]
    public abstract class StencilShader : MonoBehaviour
    {
        //Shader value MUST be equal to the Shader expected
        public enum ShaderValueType
        {
            PopupProfile = 1,
            WidgetBingoBall,
            WidgetUserCircleAvatar,
            PopupMoreGames,
            PopupLuckyBall,
            WidgetBingoCardBoard,
            PopupBingoGiftCardsReceived,
            PopupBingoGiftCards,
            Toast0,
            Toast1,
            Toast2,
            /// <summary>
            /// The explicit 12 and 14 equal what implicit numbering already gives, so a member
            /// inserted earlier in the list would shift the implicit values and collide with them.
            /// </summary>
            PopupBingoWinOtherRoom = 12,
            PopupBingoRoomFull,
            PopupTournamentWinners = 14,
            PopupWaitingUsers,
            PopupEndGame,
            PopupEndRound,
            PopupEndGameRound,
            PopupRanking,
            Minilobby,
            MinilobbyInfoBar,
            MinigameSlots,
            Bingo75LobbyRooms,
            Bingo75LobbyTabs,
            Bingo75LevelBar,
            BingoBoostCards,
            Bingo75OnBoardingTutorial,
            MinislotsEffects,
            Bingo90DailyBonus,
            PopupInbox,
            BingoTournaments,
            BingoTournamentsPaytable,
            LudoModeSelector,
            Bingo75ComparationBar,
            PopupCollections,
            BingoLastTournaments
        }

        protected CustomShader shader;
        public ShaderValueType StencilValue = ShaderValueType.PopupProfile;

        protected CustomShader.CustomParam stencilValueParam;
        public Shader Shader
        {
            get { return shader.Shader; }
        }

        protected virtual void Awake()
        {
            UpdateCustomParams();
        }

        protected virtual void OnEnable()
        {
            UpdateCustomParams();
        }

        protected virtual void OnDisable()
        {
            UpdateCustomParams();
        }

        public virtual void UpdateCustomParams()
        {
            if (shader == null)
            {
                // Found or added on the first call and reused afterwards.
                shader = this.GetOrAddComponent<CustomShader>();
            }

            // Values below 1, including the default 0 of an unset enum, are raised to PopupProfile
            // (1).
            StencilValue = (ShaderValueType)Mathf.Max(1, (int)StencilValue);

            // The parameter is registered once and the returned object is kept, so later calls
            // only change IntVal instead of adding another entry.
            if (stencilValueParam == null)
            {
                stencilValueParam = shader.SetParam(new CustomShader.CustomParam("_Stencil", CustomShader.ParamType.Int, StencilValue));
            }

            stencilValueParam.IntVal = (int)StencilValue;

            shader.UpdateShader();
        }

        public virtual void RefreshCustomParams()
        {
            if (shader != null)
            {
                // Only flags an existing shader; does nothing before UpdateCustomParams has run.
                shader.Dirty = true;
            }
        }
    }
}
