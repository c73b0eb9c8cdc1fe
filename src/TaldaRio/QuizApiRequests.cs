using System;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.REST;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// This class is responsible of the requests for the Quiz minigame.
    /// </summary>
    public static class QuizApiRequests
    {
        /// <summary>
        /// Get the current quiz question.
        /// </summary>
        /// <param name="onSuccess">Callback for success</param>
        /// <param name="onError">Callback for error</param>
        public static void GetQuizQuestion(Action<string> onSuccess, Action<string> onError, string name = "", string locale = "es")
        {
            // Empty name or locale is left out of the query entirely instead of being sent blank.
            var restParameters = new Dictionary<string, object>();

            if (!string.IsNullOrEmpty(name))
                restParameters.Add("name", name);
            
            if (!string.IsNullOrEmpty(locale))
                restParameters.Add("locale", locale);

            string endpoint = $"/game/{GameClient.Instance.IdVideoGame}/minigame/quiz/question";
            RESTClient.Get(endpoint, restParameters, null, response => RESTClient.LegacyResponse(response, onSuccess, onError));
        }

        /// <summary>
        /// post an answer
        /// </summary>
        /// <param name="name">The quizz name (mandatory)</param>
        /// <param name="locale">The locale of the user (mandatory)</param>
        /// <param name="answerIdx">The user response (mandatory)</param>
        /// <param name="onSuccess">Callback for success</param>
        /// <param name="onError">Callback for error</param>
        public static void PostQuizAnswer(Action<string> onSuccess, Action<string> onError, string name="", string locale="es", int answerIdx=-1)
        {
            var restParameters = new Dictionary<string, object>();

            if (!string.IsNullOrEmpty(name))
                restParameters.Add("name", name);
            
            if (!string.IsNullOrEmpty(locale))
                restParameters.Add("locale", locale);
            
            // answerIdx is always sent; the default -1 goes out when no answer is given.
            restParameters.Add("answerIdx", answerIdx.ToString());

            string endpoint = $"/game/{GameClient.Instance.IdVideoGame}/minigame/quiz/answer";
            // Parameters go in the POST body slot, and the query stays empty.
            RESTClient.Post(endpoint, restParameters, null, null, response => RESTClient.LegacyResponse(response, onSuccess, onError));
        }
    }
}
