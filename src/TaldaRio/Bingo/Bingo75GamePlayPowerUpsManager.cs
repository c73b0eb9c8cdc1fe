/*
 * Extends the base power-up manager with one loader power-up widget and an optional charger.
 * UpdatePowerUpLoader spawns, updates or replaces the loader and switches between the
 * NormalPowerUps and LoaderPowerUps groups. UpdatePowerUp forwards player power-ups that the
 * loader created. The tooltip and disable overrides run the base behaviour and then apply it to
 * the loader too. UpdatePlayerStatus reaches the charger only when one exists.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.Bingo
{
    public class Bingo75GamePlayPowerUpsManager : Bingo75GamePowerUpsManager
    {
        /// <summary>
        /// Holds at most one widget. It is assigned inside the spawn callback, so it stays null
        /// until the spawn finishes.
        /// </summary>
        private Bingo75GamePowerUpLoaderWidget powerUpLoader;

        private Bingo75GamePowerUpsCharger powerUpsCharger;

        private GameObject normalPowerUps;
        private GameObject loaderPowerUps;

        protected override void OnAwake()
        {
            base.OnAwake();

            GameObject powerUpsChargerGameObject = GetChildGameObject("PowerUpsCharger");

            if(powerUpsChargerGameObject != null)
            {
                powerUpsCharger = powerUpsChargerGameObject.GetComponent<Bingo75GamePowerUpsCharger>();
            }

            normalPowerUps = GetChildGameObject("NormalPowerUps");
            loaderPowerUps = GetChildGameObject("LoaderPowerUps");
        }

        /// <summary>
        /// The prefab path is "Bingo75PowerUpLoader_" plus the power-up Uid. Nothing is spawned
        /// without a VirtualPowerUpLoaderPosition child.
        /// </summary>
        private void InitPowerUpLoader(Bingo75PowerUp powerUp, Bingo75PlayerPowerUpGame playerPowerUpGame, string state, bool waitingForPowerUp)
        {
            //PowerUp loader virtual position
            GameObject virtualPowerUpLoaderPosition = GetChildGameObject("VirtualPowerUpLoaderPosition");

            if(virtualPowerUpLoaderPosition != null)
            {
                PrefabSpawner.Spawn<Bingo75GamePowerUpLoaderWidget>(BingoGameClient.GenerateResourcePath(("Bingo75PowerUpLoader_{0}").Fmt(powerUp.Uid)), BingoGameClient.ValidateRefType(StringAssetRefType.ResourcesGame), virtualPowerUpLoaderPosition.transform,
                    (prefab) =>
                    {
                        this.powerUpLoader = prefab;
                        this.powerUpLoader.UpdatePowerUpLoader(powerUp, playerPowerUpGame, state, waitingForPowerUp, this);
                    });

            }
        }

        /// <summary>
        /// The parameter shares its name with the field, so "this." marks the widget. A new Uid
        /// replaces the widget, the same Uid updates it in place, and null destroys it.
        /// </summary>
        public void UpdatePowerUpLoader(Bingo75PowerUp powerUpLoader, string state, bool waitingForPowerUp, Bingo75PlayerPowerUpGame playerPowerUpGame)
        {
            
            if (powerUpLoader != null)
            {
                if(this.powerUpLoader == null)
                {
                    InitPowerUpLoader(powerUpLoader, playerPowerUpGame, state, waitingForPowerUp);
                }
                else
                {
                    if (this.powerUpLoader.GetPowerUp().Uid != powerUpLoader.Uid)
                    {
                        // Replace power up loader for new power up
                        Object.Destroy(this.powerUpLoader.gameObject);

                        InitPowerUpLoader(powerUpLoader, playerPowerUpGame, state, waitingForPowerUp);
                    }
                    else
                    {
                        this.powerUpLoader.UpdatePowerUpLoader(powerUpLoader, playerPowerUpGame, state, waitingForPowerUp, this);
                    }
                }
            }
            else
            {
                if(this.powerUpLoader != null)
                    Object.Destroy(this.powerUpLoader.gameObject);
            }

            // Visibility follows whether a loader power-up was passed, not whether its widget has
            // finished spawning.
            ShowPowerUpLoader(powerUpLoader != null);
        }

        private void ShowPowerUpLoader(bool hasPowerUpLoader)
        {
            // SetActive is called only when the current state differs from the wanted one.
            if (normalPowerUps != null && normalPowerUps.IsActive() == hasPowerUpLoader)
            {
                normalPowerUps.SetActive(!hasPowerUpLoader);
            }

            if (loaderPowerUps != null && loaderPowerUps.IsActive() != hasPowerUpLoader)
            {
                loaderPowerUps.SetActive(hasPowerUpLoader);

            }
        }

        public void UpdatePowerUp(Bingo75PlayerPowerUp powerUp, string state, bool waitingForPowerUp)
        {
            // Only forwards the update when a loader exists and it created this power-up.
            if (!string.IsNullOrEmpty(powerUp.CreatedByPowerUp) && powerUpLoader != null && powerUp.CreatedByPowerUp == powerUpLoader.GetPowerUp().Uid)
            {
                powerUpLoader.UpdatePowerUp(powerUp, state, waitingForPowerUp);
            }
        }

        /// <summary>
        /// Runs the base disabling and then disables the loader widget as well.
        /// </summary>
        public override void DisablePowerUps()
        {
            base.DisablePowerUps();

            if(powerUpLoader != null)
            {
                powerUpLoader.Enable(false);
            }
        }

        public void UpdatePlayerStatus(Bingo75PlayerStatus playerStatus)
        {
            // Status updates are dropped when no PowerUpsCharger child was found in OnAwake.
            if(powerUpsCharger == null)
            {
                return;
            }

            powerUpsCharger.UpdatePlayerStatus(playerStatus);
        }

        /// <summary>
        /// When the loader holds the same Uid, its tooltip opens as well. Otherwise an open loader
        /// tooltip is closed, so only the chosen power-up's tooltip stays visible.
        /// </summary>
        public override void ShowTooltip(Bingo75PowerUp powerUp)
        {
            base.ShowTooltip(powerUp);

            //Hide power up loader tooltip if is another power up
            if(powerUpLoader != null)
            {
                if(powerUpLoader.GetPlayerPowerUp().Uid.Equals(powerUp.Uid))
                {
                    powerUpLoader.ShowTooltipBox();
                }
                else
                {
                    if(powerUpLoader.TooltipBox.IsOpen)
                    {
                        powerUpLoader.HideTooltipBox();
                    }
                }
            }
        }

        public override void HideAllTooltips()
        {
            base.HideAllTooltips();

            //Hide shown power up loader tooltip
            if (powerUpLoader != null)
            {
                powerUpLoader.HideTooltipBox();
            }
        }
    }
}
