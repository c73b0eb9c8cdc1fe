/*
 * A tappable banner that slides in from above the screen, animates a mission's progress bar, then
 * slides out and destroys itself. Touching it opens the missions view of the current scene.
 */
using System;
using UnityEngine;
using TaldaRio.Extensions;
using TaldaRio;

namespace TaldaRio.UI{

    [UIWidget("Templates", "Missions", false, false)]
    public class MissionNotificationWidget : Button {
        tk2dTextMesh title;
        ProgressBarMask progressBar;
        
        Vector2 posTop;
        Vector2 posBottom;

        public MissionNotificationWidget(){
            
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            title = GetChildLabel("LabelMissionTitle");
            progressBar = GetChildWidget<ProgressBarMask>("ProgressBar");
            
            // The resting position is the camera's top screen extent, and the hidden position sits
            // one full bounds height above it, twice the extents, which is where the banner
            // starts.
            posBottom = new Vector2(0, CurrentScene.MainCamera.ScreenExtents.yMax);
            posTop = new Vector2(0, posBottom.y + gameObject.GetMaxBounds().extents.y*2);
            transform.position = posTop;

            OnTouched = delegate {
                ShowMissions();
            };
        }

        /// <summary>
        /// Depends on OnAwake having found the title and progress bar. The sequence slides in for
        /// 0.2 s, waits 0.5 s, animates progress to the new event count, holds for 3 s, slides out
        /// for 0.2 s, then destroys the object.
        /// </summary>
        public void Init(MissionNotificationData data){
            title.text = data.Title;
            
			progressBar.Init(data.MaxEvents, data.NumEventsBefore);

            RunAction(
                NodeActionSequence.Create(
					NodeActionMoveTo.Create(0.2f, posBottom),
                    NodeActionDelay.Create(0.5f),
                    NodeActionInvoke.Create(() => {
						progressBar.UpdateProgress(data.NumEventsAfter, true);
                    }),
                    NodeActionDelay.Create(3F),
                    NodeActionMoveTo.Create(0.2f, posTop),
                    NodeActionDelay.Create(0.2f),
                    NodeActionInvoke.Create(() => {
                        UnityEngine.Object.Destroy(gameObject);
                    })
                )
            );
        }

        private void ShowMissions(){
            CurrentScene.Map(s => s.ShowMissions());
        }
    }

}
