/*
 * Fills the popup with the question of QuizManager.Instance.NextQuizInfo, adding one
 * WidgetQuizzAnswer per response. RefreshQuizzAnswer later replaces the answer grid with a
 * localized right or wrong message chosen by answer.Valid.
 */
using TaldaRio.Model.Quiz;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// The quiz question of QuizManager.NextQuizInfo with one WidgetQuizzAnswer per response; the
    /// server's answer shows whether the choice was right.
    /// </summary>
    public class PopupQuizz : Popup
    {
        public WidgetQuizzAnswer WidgetQuizzAnswerPrefab;

        [SerializeField] GridLayout answers;
        [SerializeField] tk2dTextMesh labelCategory;
        [SerializeField] tk2dTextMesh labelQuestion;
        [SerializeField] tk2dTextMesh labelResult;
        [SerializeField] Button buttonClose;

        protected override void OnAwake()
        {
            base.OnAwake();

            buttonClose.OnTouched = _ => Close();
        }

        public void Init()
        {
            QuizQuestion question = QuizManager.Instance.NextQuizInfo.Question;
            labelCategory.text = question.Category;
            labelQuestion.text = question.Text;
            // The result label stays hidden until RefreshQuizzAnswer shows it.
            labelResult.gameObject.SetActive(false);

            for (int i = 0; i < question.Responses.Count; i++)
            {
                // Each widget gets its response and that response's position in
                // question.Responses.
                InstantiateObject(WidgetQuizzAnswerPrefab.gameObject, answers.transform).GetComponent<WidgetQuizzAnswer>().Init(question.Responses[i], i);
            }
            answers.Layout();
        }

        public void RefreshQuizzAnswer(QuizAnswer answer)
        {
            // Hiding the whole grid removes every answer widget, so no second choice can be
            // touched.
            answers.gameObject.SetActive(false);
            labelResult.gameObject.SetActive(true);
            labelResult.text = Locales.Instance.Get(answer.Valid ? "PopupQuizz.Right" : "PopupQuizz.Wrong");
        }
    }
}
