/*
 * Animates one reel of the slot machine. An Animator spins the reel at MaxSpeed while UpdateSymbol
 * fills sprite positions with random symbols, counting one turn each time position 0 is updated.
 * When the turns run out, the Animator is told to stop and position PosFinalSymbol gets the symbol
 * the server chose. CarrouselStopped shows that symbol again and raises OnCarrouselStopped.
 */
using TaldaRio.Extensions;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio.Minigames
{
    public class MinigameSlotsColumnWidget : Node
    {
        public int NumObjects = 4;
        public int NumSymbols = 8;
        public int PosFinalSymbol = 2;
        private float MaxSpeed = 20;
        private float MinSpeed = 4;
        private const string SYMBOL_PREFIX = "symbol";
        private List<tk2dSprite> spriteSymbolsList;
        private Animator animator;
        private int remainingTurns;
        private int symbolValue = -1;
        public delegate void CarrouselStoppedHandler();
        public event CarrouselStoppedHandler OnCarrouselStopped = delegate {};

        protected override void OnAwake()
        {
            base.OnAwake();
            spriteSymbolsList = new List<tk2dSprite>();
            for (int i = 0; i < NumSymbols; i++)
            {
                // Missing sprites are skipped, so list indices match the sprite names only when
                // every sprite exists.
                tk2dSprite mySprite = GetChildSprite(string.Format("SpriteMSMachineSymbol{0}", i));
                if (mySprite != null)
                {
                    spriteSymbolsList.Add(mySprite);
                }
            }
            animator = GetComponent<Animator>();
        }

        public void UpdateSymbolValue(int id, int turnsAtMaxSpeed)
        {
            symbolValue = id;
            // Turns scale with MaxSpeed: 4 turns at the default of 20 become 80 counted turns.
            RunCarrousel((int)(turnsAtMaxSpeed * MaxSpeed));
        }

        public void RunCarrousel(int turnsAtMaxSpeed)
        {
            remainingTurns = turnsAtMaxSpeed;
            if(animator != null)
            {
                // The Animator runs 20 times faster by default, until StopCarrousel sets its speed
                // back to 1.
                animator.speed = MaxSpeed;
                animator.SetBool("stop", false);
            }
        }

        void StopCarrousel()
        {
            if (animator != null)
            {
                animator.SetBool("stop", true);
                animator.speed = 1;
            }
        }

        void UpdateSymbol(int pos)
        {
            if (spriteSymbolsList != null && spriteSymbolsList.Count > pos)
            {
                // The int overload of Random.Range excludes its upper bound, giving symbols 0 to
                // NumSymbols - 1. The server's symbol is placed at PosFinalSymbol only once no
                // turns remain.
                int sym = (remainingTurns > 0 || pos != PosFinalSymbol) ? Random.Range(0, NumSymbols) : symbolValue;
                spriteSymbolsList[pos].SetSprite(string.Format("{0}{1}", SYMBOL_PREFIX, sym));
            }
            if(pos == 0)
            {
                // Only position 0 counts a turn, so one pass over the reel uses one turn.
                remainingTurns--;
                if(remainingTurns <= 0)
                {
                    StopCarrousel();
                    ShowDefinitiveSymbol();
                }
            }
        }

        void ShowDefinitiveSymbol()
        {
            //update the real symbol
            spriteSymbolsList[PosFinalSymbol].SetSprite(string.Format("{0}{1}", SYMBOL_PREFIX, symbolValue));
        }

        public void CarrouselStopped()
        {
            ShowDefinitiveSymbol();
            OnCarrouselStopped();
        }
    }
}
