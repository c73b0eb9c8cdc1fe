/*
 * Models the quiz minigame payloads. NextQuizInfo carries the current Quiz with its QuizConfig,
 * the current QuizQuestion and the solved and failed counts. QuizAnswer carries whether an answer
 * was valid, plus a Benefit. Scalar properties read the wrapped data on every access through the
 * Get helpers. Nested wrappers and the response list are stored properties, set only in
 * UpdateObject overrides after base.UpdateObject, so they reflect the data as of the last
 * UpdateObject call.
 */
namespace TaldaRio.Model.Quiz
{
    public class Quiz : SFSObjectWrapper<Quiz>
    {
        public string Name => GetString("name");
        public string Locale => GetString("locale");
        public QuizConfig Config { get; private set; }
        public int Size => GetInt("size");

        public Quiz(object obj) : base(obj) { }

        public override void UpdateObject()
        {
            base.UpdateObject();
            
            Config = SFSObjectWrapper<QuizConfig>.CreateOrNull(GetObject("config", new System.Collections.Hashtable()));
        }
    }

    public class QuizConfig : SFSObjectWrapper<QuizConfig>
    {
        public bool NextQuestionOnFail => GetBool("nextQuestionOnFail");
        public long TimeToAnswer => GetLong("timeToAnswer");
        public long FreeEveryMs => GetLong("freeEveryMs");
        public long Cost => GetLong("cost");
        public string CostCurrency => GetString("costCurrency", "coin");

        public QuizConfig(object obj) : base(obj) { }
    }

    /// <summary>
    /// A plain holder, not a wrapper. Position is the response's index in the server's responses
    /// array and Text is its string, so Position still identifies the response after the list is
    /// shuffled.
    /// </summary>
    public class QuizResponse
    {
        public int Position;
        public string Text;

        public QuizResponse(int pos, string response)
        {
            Position = pos;
            Text = response;
        }
    }

    public class QuizQuestion : SFSObjectWrapper<QuizQuestion>
    {
        public string Category => GetString("category");
        public string Text => GetString("text");
        public System.Collections.Generic.List<QuizResponse> Responses { get; private set; }
        
        public QuizQuestion(object obj) : base(obj) {}
        
        /// <summary>
        /// Builds one QuizResponse per string entry and keeps the source index i as its Position.
        /// Entries that are not strings are skipped but still use up an index, so ["a", 5, "b"]
        /// yields positions 0 and 2. The list is shuffled before it is returned, so display order
        /// differs from Position order.
        /// </summary>
        private System.Collections.Generic.List<QuizResponse> CreateResponsesArray(System.Collections.ArrayList array)
        {
            var result = new System.Collections.Generic.List<QuizResponse>(array.Count);
            
            for (int i = 0; i < array.Count; ++i)
            {
                var response = array[i] as string;
                if (response != null)
                {
                    result.Add(new QuizResponse(i, response));
                }
            }
            
            Shuffle(result);

            return result;
        }
        
        /// <summary>
        /// Fisher–Yates algorithm to shuffle the responses
        /// https://stackoverflow.com/questions/273313/randomize-a-listt-in-c-sharp
        /// </summary>
        /// <param name="list"></param>
        /// <typeparam name="T"></typeparam>
        private void Shuffle<T>(System.Collections.Generic.IList<T> list)
        {
            // Each element at i is swapped with one picked from i to the end.
            // UnityEngine.Random.Range with ints excludes the upper bound, so with three items i=0
            // picks from 0..2, i=1 from 1..2 and i=2 swaps with itself.
            for (int i = 0; i < list.Count; i++)
            {
                T temp = list[i];
                int randomIndex = UnityEngine.Random.Range(i, list.Count);
                list[i] = list[randomIndex];
                list[randomIndex] = temp;
            };
        }

        public override void UpdateObject()
        {
            base.UpdateObject();
            
            // Responses is rebuilt and reshuffled every time UpdateObject runs, so the display
            // order of the same question can change between updates.
            Responses = CreateResponsesArray(GetCollection("responses", new System.Collections.ArrayList()) as System.Collections.ArrayList);
        }
    }

    /// Benefits, shared between Steps & Quizz
    public class Benefit : SFSObjectWrapper<Benefit>
    {
        public int Id => GetInt("id", -1);
        public string Description => GetString("description");
        public int Type => GetInt("type", -1);
        public int Value => GetInt("value", -1);
        
        public Benefit(object obj) : base(obj) { }
    }

    /// Request Model
    public class NextQuizInfo : SFSObjectWrapper<NextQuizInfo>
    {
        public Quiz Quiz { get; private set; }
        public long NextFreeQuiz => GetLong("nextFreeQuiz");
        public bool Free => GetBool("free");
        public bool Finished => GetBool("finished");
        public QuizQuestion Question { get; private set; }
        public int Solved => GetInt("solved");
        public int Failed => GetInt("failed");

        public NextQuizInfo(object obj) : base(obj) { }
        
        public override void UpdateObject()
        {
            base.UpdateObject();
            
            Quiz = SFSObjectWrapper<Quiz>.CreateOrNull(GetObject("quiz", new System.Collections.Hashtable()));
            Question = SFSObjectWrapper<QuizQuestion>.CreateOrNull(GetObject("question", new System.Collections.Hashtable()));
        }
    }
    
    /// Response Model
    public class QuizAnswer : SFSObjectWrapper<QuizAnswer>
    {
        public bool Valid => GetBool("valid");
        public int ValidResponse => GetInt("validResponse", -1);
        public Benefit Benefit { get; private set; }
        
        public QuizAnswer(object obj) : base(obj) { }

        public override void UpdateObject()
        {
            base.UpdateObject();
            Benefit = SFSObjectWrapper<Benefit>.CreateOrNull(GetObject("benefit", new System.Collections.Hashtable()));
        }
    }
}
