/*
 * Keeps the row of visible drawn balls in step with the server's list of thrown numbers in the
 * 75-ball game. UpdateGameStatus compares the incoming list with the stored one, queues up to five
 * of the newest numbers and sets the animation speed from the time per ball. OnUpdate then
 * releases queued numbers one at a time through NewBall, which waits until no active ball is still
 * Playing. Each new ball pushes earlier ones one animator step along, and the character's Spine
 * animation changes at set ball counts. ResetWidget clears balls, queue and stored list together.
 */
using System.Collections.Generic;
using UnityEngine;
using TaldaRio;
using Spine;
using Spine.Unity;
using TaldaRio.Extensions;

namespace TaldaRio.Bingo
{

    internal class Bingo75BallsManager : WidgetContainer
    {
        private BingoGameClient bingoGameClient;
        /// <summary>
        /// Prefab template filled by an async load; until it arrives, NewBall returns without
        /// consuming the queue.
        /// </summary>
        private GameObject bingo75BallWidget;
        /// <summary>
        /// Ordered oldest to newest, so the last entry is the most recent ball.
        /// </summary>
        private List<Bingo75BallWidget> activeBalls = new List<Bingo75BallWidget>();
        private int[] thrownBalls = null;
        /// <summary>
        /// Numbers waiting to be shown, taken from the front by NewBall.
        /// </summary>
        private List<int> newBallsQueue = null;
        private Transform virtualBalls;
        private tk2dTextMesh labelNumBalls;
        private Spine.AnimationState characterAnimation;
        private string animationState;
        private bool stopUpdate;
        /// <summary>
        /// Nominal length of one ball animation in milliseconds, used to derive speedBall.
        /// </summary>
        private int msPerAnim = 1500;
        private float speedBall = 1f;

        protected override void OnAwake()
        {
            base.OnAwake();

            bingoGameClient = gameClient as BingoGameClient;
            PrefabSpawner.LoadAsync(BingoGameClient.GenerateResourcePath("Bingo75BallWidget"), BingoGameClient.ValidateRefType(StringAssetRefType.ResourcesGame), template =>
            {
                bingo75BallWidget = template;
            });

            virtualBalls = GetChildTransform("VirtualBalls");
            InitCharacter();
            thrownBalls = new int[0];
            newBallsQueue = new List<int>();
            labelNumBalls = GetChildLabel("LabelNumBalls");
        }

        private void InitCharacter()
        {
            GameObject virtualCharacter = GetChildGameObject("VirtualCharacter");
            PrefabSpawner.Spawn<GameObject>(
                BingoGameClient.GenerateResourcePath("Bingo75Character"),
                BingoGameClient.ValidateRefType(StringAssetRefType.ResourcesGame), virtualCharacter.transform,
                character =>
                {
                    character.name = "Bingo75Character";
                });
        }

        protected override void OnStart()
        {
            base.OnStart();
            LoadCharacterAnimation();
            ResetWidget();
        }

        private void LoadCharacterAnimation()
        {
            if (characterAnimation == null)
            {
                var widget = GetChildWidget<SkeletonAnimation>("SpineCharacter");
                if (widget)
                {
                    characterAnimation = widget.AnimationState;
                }
            }
        }

        public void UpdateGameStatus(int[] newThrownBalls, int msPerBall)
        {
            // Example: 1000 ms per ball gives a limit of 700 and a speed of 1500 / 700 ≈ 2.14. At
            // 2000 ms the ratio 1500 / 1700 is below 1, so the speed stays 1, and below 300 ms the
            // limit goes negative so Max also returns 1.
            float limitMs = msPerBall - 300;
            speedBall = Mathf.Max(1f, (float)msPerAnim / limitMs);

            int newThrownBallsCount = (newThrownBalls == null ? 0 : newThrownBalls.Length);
            int thrownBallsCount = (thrownBalls == null ? 0 : thrownBalls.Length);
            // At most five new balls are queued. For example, going from 10 to 18 thrown balls
            // queues the last five numbers and skips the other three. A negative difference means
            // the list shrank, which is handled as a reset below.
            int newBallsNeeded = Mathf.Min(5, newThrownBallsCount - thrownBallsCount);

            // Nothing happens when the count is unchanged, and an empty incoming list leaves the
            // current balls as they are.
            if (newBallsNeeded != 0 && newThrownBalls.Length > 0)
            {
                // A shorter list than before clears everything and queues the newest five or fewer
                // of the new list; for example, 3 incoming balls after 40 queues all 3.
                if (newBallsNeeded <= 0)
                {
                    ResetWidget();
                    newBallsNeeded = (newThrownBalls == null || newThrownBalls.Length <= 0 ? 0 : Mathf.Min(5, newThrownBalls.Length));
                }

                if (newBallsNeeded > 0)
                {
                    for (int i = 0; i < newBallsNeeded; i++)
                    {
                        // Indexing counts back from the end so the queue stays in draw order,
                        // oldest first.
                        var ballNumber = newThrownBalls[newThrownBalls.Length - newBallsNeeded + i];
                        newBallsQueue.Add(ballNumber);
                    }
                }

                // Stored before NewBall runs, since NewBall computes the shown total from this
                // array.
                thrownBalls = newThrownBalls;

                // With no balls on screen and several queued, all are placed at once without
                // animation, and each is then jumped to its slot. With 3 balls, the first goes to
                // position 3 and the last to position 1.
                if (activeBalls.Count == 0 && newBallsQueue.Count > 1)
                {
                    for (int i = 0, count = newBallsQueue.Count; i < count; i++)
                    {
                        NewBall(false);
                    }

                    for (int i = 0; i < activeBalls.Count; i++)
                    {
                        activeBalls[i].MoveAnimToPosition(activeBalls.Count - i);
                    }
                }
            }
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            // Releases at most one ball per frame, and NewBall itself holds back while any active
            // ball is playing.
            if (newBallsQueue.Count > 0 && !stopUpdate)
            {
                NewBall();
            }
        }

        public void ResetWidget(bool resetCalls= true)
        {
            // The character returns to idle only when balls were on screen and it is not already
            // idle.
            if (activeBalls.Count > 0 && animationState != "idle_store")
            {
                UpdateCharacterAnimation(0, "idle_store", true);
            }

            for (int i = 0; i < activeBalls.Count; i++)
            {
                Bingo75BallWidget ball = activeBalls[i];
                if (ball != null)
                {
                    // Entries whose objects were already destroyed by OnFinished compare as null
                    // in Unity and are skipped.
                    Utils.Destroy(ball.gameObject);
                }
            }

            activeBalls.Clear();
            newBallsQueue.Clear();
            thrownBalls = new int[0];
            UpdateNumBalls(0);

            // Passing false keeps the game client's queued calls; the default clears them as well.
            if (resetCalls)
            {
                bingoGameClient.ResetQueueCalls();
            }

            //Elimina popup de ronda especial
            ClosePopups();
        }

        public void UpdateNumBalls(int numBalls)
        {
            if (labelNumBalls != null)
            {
                labelNumBalls.text = numBalls.ToSafeString();
            }
        }

        private void ClosePopups()
        {
            if (IsPopupOpen<PopupBingo75SpecialRound>())
            {
                ClosePopup<PopupBingo75SpecialRound>();
            }
        }

        public void NewBall(bool anim = true)
        {
            // The queue is left untouched while any ball is still playing, so OnUpdate simply
            // retries on the next frame.
            if (newBallsQueue == null || newBallsQueue.Count <= 0 || !CanTriggerNewBall())
            {
                return;
            }

            if (bingo75BallWidget == null)
            {
                return;
            }

            ClosePopups();
            int newBallNumber = newBallsQueue[0];
            // A number of zero or less is not removed from the queue, and no ball is created for
            // it.
            if (newBallNumber <= 0)
            {
                return;
            }

            newBallsQueue.RemoveAt(0);

            // Example: 20 thrown balls with 2 still queued after this removal puts 18 on the
            // counter.
            int totalBalls = thrownBalls.Length - newBallsQueue.Count;
            UpdateNumBalls(totalBalls);

            if (anim)
            {
                // Runs backwards so removing destroyed entries does not skip the next one; each
                // surviving ball advances one animator state.
                for (int i = activeBalls.Count - 1; i >= 0; i--)
                {
                    if (activeBalls[i] != null)
                    {
                        activeBalls[i].UpdateSpeed(speedBall);
                        activeBalls[i].PlayAnimBall();
                    }
                    else
                    {
                        activeBalls.RemoveAt(i);
                    }
                }
            }

            GameObject ballObj = InstantiateObject(bingo75BallWidget, virtualBalls);
            if (ballObj != null)
            {
                Bingo75BallWidget ball = ballObj.GetComponent<Bingo75BallWidget>();
                if (ball != null)
                {
                    // The current count becomes the new ball's index, matching its place at the
                    // end of the list.
                    ball.Init(null, newBallNumber, activeBalls.Count);
                    if (anim)
                    {
                        ball.UpdateSpeed(speedBall);
                        ball.PlayAnimBall();
                    }
                    else
                    {
                        ball.StopAnimBall();
                    }
                    ball.OnFinished = new BingoBallBase.OnFinishedDelegate(OnFinished);
                    activeBalls.Add(ball);
                }
            }

            // The character dances on the first ball, plays a one-shot waiting clip on the fourth,
            // and plays the throw clip from the sixth ball on. Balls two, three and five keep the
            // current animation.
            if (anim)
            {
                if (totalBalls == 1)
                {
                    UpdateCharacterAnimation(0, "Dancing", true);
                }
                else if (totalBalls == 4)
                {
                    UpdateCharacterAnimation(0, "idle_waiting_balls", false);
                }
                else if (totalBalls > 5)
                {
                    UpdateCharacterAnimation(0, "ThrowBalls", false);
                }
            }

            CheckLastBallHalo();
        }

        public int GetLastBallNumber()
        {
            // Returns -1 when no balls are shown.
            return (activeBalls != null && activeBalls.Count > 0) ? activeBalls[activeBalls.Count - 1].Number : -1;
        }

        public void ShowLastBallHalo(bool show)
        {
            if (activeBalls != null && activeBalls.Count > 0)
            {
                activeBalls[activeBalls.Count - 1].ShowHaloBall(show);
            }
        }

        public void CheckLastBallHalo()
        {
            this.WithScene<Bingo75GameScene>(scene =>
            {
                scene.CheckLastBallHalo();
            });
        }

        /// <summary>
        /// Returns true when no active ball is Playing; destroyed entries count as not playing.
        /// </summary>
        public bool CanTriggerNewBall()
        {
            for (int i = activeBalls.Count - 1; i >= 0; i--)
            {
                if (activeBalls[i] != null && activeBalls[i].Playing)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Fades the ball out over 0.4 seconds and then destroys it, but its entry stays in
        /// activeBalls until a later cleanup or reset.
        /// </summary>
        private void OnFinished(BingoBallBase Ball)
        {
            Ball.RunAction(NodeActionFadeOut.Create(0.4f).OnFinish(action =>
            {
                Utils.Destroy(Ball.gameObject);
            }));
        }

        public int[] GetThrownBalls()
        {
            // Returns the stored array itself, not a copy.
            return thrownBalls;
        }

        #region Character Animations

        private void UpdateCharacterAnimation(int trackIndex, string AnimationName, bool Loop)
        {

            // Without a loaded Spine state, it tries to load one and logs that this clip was not
            // played, yet animationState is still set to the requested name.
            if (characterAnimation != null)
            {
                characterAnimation.SetAnimation(trackIndex, AnimationName, Loop);
            }
            else
            {
                LoadCharacterAnimation();
                Debug.LogError("NO SE HA PODIDO LANZAR LA ANIMACIÓN: " + AnimationName);
            }

            animationState = AnimationName;

        }

        public void StartCountDown()
        {
            if (animationState != "idle_countdown")
            {
                UpdateCharacterAnimation(0, "idle_countdown", true);
            }
        }

        #endregion
    }
}
