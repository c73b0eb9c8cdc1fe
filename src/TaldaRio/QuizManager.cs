using System.Collections;
using UnityEngine;
using TaldaRio.Extensions;
using TaldaRio.Model.Quiz;

namespace TaldaRio
{
    /// <summary>
    /// This class is responsible of representation of Quiz Data.
    /// </summary>
    public class QuizManager : SingletonDefault<QuizManager>
    {
        public NextQuizInfo NextQuizInfo { get; private set; }

        /// <summary>
        /// Inits the Quiz controller.
        /// </summary>
        public void InitQuiz()
        {
            // Init only triggers the first question fetch; the result arrives asynchronously.
            RequestMiniGameQuiz();
        }

        /// <summary>
        /// This method request to populate NextQuizInfo with last quiz info from the server.
        /// </summary>
        public void RequestMiniGameQuiz()
        {
            // Quiz name "gh" and locale "es" are fixed here; failures are only logged, so
            // NextQuizInfo keeps its previous value.
            QuizApiRequests.GetQuizQuestion(OnReceivedQuizQuestion, e => {
                Debug.LogWarning(string.Format(":QuizManager: Get Quiz Question didn't success: {0}", e));
            }, "gh", "es");
        }

        /// <summary>
        /// Send an answer for the last @nextQuizInfo
        /// </summary>
        /// <param name="answer"></param>
        public void SendMiniGameAnswer(int answer)
        {
            // Uses the same fixed name and locale as the question request, so the answer matches
            // that quiz.
            QuizApiRequests.PostQuizAnswer(OnReceivedQuizAnswer, e => {
                Debug.LogWarning(string.Format(":QuizManager: Post Quiz Answer didn't success: {0}", e));
            }, "gh", "es", answer);
        }

        /// <summary>
        /// Handles the request.
        /// </summary>
        void OnReceivedQuizQuestion(string text)
        {
            Debug.Log(":QuizManager: Parsing received quiz question." + text.ToString());
            // The parsed hash replaces NextQuizInfo entirely.
            Hashtable data = text.FromJSONString();
            UpdateQuizInfo(data);
        }

        /// <summary>
        /// Handles the request.
        /// </summary>
        void OnReceivedQuizAnswer(string text)
        {
            Debug.Log(":QuizManager: Parsing received quiz answer. " + text.ToString());
            Hashtable data = text.FromJSONString();
            // The answer response also refreshes NextQuizInfo before the popup sees it.
            UpdateQuizInfo(data);

            //Refresh answer response of quizz if popup is opened
            GameController.GetCurrentScene().Map(currentScene =>
            {
                // The answer is forwarded only when the quiz popup is open in the current scene.
                var popup = currentScene.FindPopup<PopupQuizz>();
                if (popup != null)
                {
                    QuizAnswer answer = new QuizAnswer(data);
                    popup.RefreshQuizzAnswer(answer);
                }
            });
        }

        /// <summary>
        /// Mother of all the Update methods
        /// </summary>
        /// <param name="hash"> the object with all the information </param>
        private void UpdateQuizInfo(object hash)
        {
            // NextQuizInfo is swapped before the scene is notified, so the scene reads the new
            // data.
            NextQuizInfo = new NextQuizInfo(hash);
            // Guards against an update arriving with no controller or no scene loaded.
            if (GameController.Instance != null && GameController.Instance.CurrentScene != null)
            {
                GameController.Instance.CurrentScene.OnQuizzUpdated();
            }
        }
    }
}
