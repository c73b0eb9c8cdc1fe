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
        public GameObject WidgetQuizzAnswerPrefab;

        GridLayout answers;

        protected override void OnAwake()
        {
            base.OnAwake();

            answers = GetChildWidget<GridLayout>("Answers");
            GetChildButton("ButtonClose").OnTouched = _ => Close();
        }

        public void Init()
        {
            QuizQuestion question = QuizManager.Instance.NextQuizInfo.Question;
            GetChildLabel("LabelCategory").text = question.Category;
            GetChildLabel("LabelQuestion").text = question.Text;
            GetChildLabel("LabelResult").gameObject.SetActive(false);

            for (int i = 0; i < question.Responses.Count; i++)
            {
                InstantiateObject(WidgetQuizzAnswerPrefab, answers.transform).GetComponent<WidgetQuizzAnswer>().Init(question.Responses[i], i);
            }
            answers.Layout();
        }

        public void RefreshQuizzAnswer(QuizAnswer answer)
        {
            answers.gameObject.SetActive(false);
            tk2dTextMesh labelResult = GetChildLabel("LabelResult");
            labelResult.gameObject.SetActive(true);
            labelResult.text = Locales.Instance.Get(answer.Valid ? "PopupQuizz.Right" : "PopupQuizz.Wrong");
        }
    }
}
