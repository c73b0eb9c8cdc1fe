/*
 * Shows one quiz option and sends its answer to the quiz manager when tapped.
 */
using TaldaRio;
using TaldaRio.Model.Quiz;

public class WidgetQuizzAnswer : Button
{

    public void Init(QuizResponse response, int pos)
    {
        this.GetChildLabel("LabelTitle").text = GetOptionText(pos);
        this.GetChildLabel("LabelAnswer").text = response.Text;

        this.OnTouched = b =>
        {
            // Sends the response's own Position, not the display index pos.
            Singleton<QuizManager>.Instance.SendMiniGameAnswer(response.Position);
        };
    }

    private string GetOptionText(int pos)
    {
        // Indexes 0 to 6 map to A) through G); any other value falls back to A).
        switch (pos)
        {
            case 0: return "A)";
            case 1: return "B)";
            case 2: return "C)";
            case 3: return "D)";
            case 4: return "E)";
            case 5: return "F)";
            case 6: return "G)";
            default:
                return "A)";
        }
    }
}
