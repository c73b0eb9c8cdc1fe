/*
 * Read-only view over a wrapped SFS object that holds one decision point's settings: identifiers,
 * a description, a cap on active normal missions, and per-period activation and discard limits
 * with the period length in minutes. Each property looks up its key on every read and passes 0 or
 * an empty string as the fallback.
 */
namespace TaldaRio.Quests
{
    public class DecisionPoint : SFSObjectWrapper<DecisionPoint>
    {
        public DecisionPoint(object obj) : base(obj)
        {
        }

        public int Id
        {
            get { return GetInt("id", 0); }
        }

        public string Uid
        {
            get { return GetString("uid", string.Empty); }
        }

        public string Description
        {
            get { return GetString("description", string.Empty); }
        }

        public int MaxActiveNormalMissions
        {
            get { return GetInt("maxActiveNormalMissions", 0); }
        }

        public int PeriodBetweenActivationsMins
        {
            get { return GetInt("periodBetweenActivationsMins", 0); }
        }

        public int AmountOfActivationsPerPeriod
        {
            get { return GetInt("amountOfActivationsPerPeriod", 0); }
        }

        public int AmountOfDiscardsPerPeriod
        {
            get { return GetInt("amountOfDiscardsPerPeriod", 0); }
        }
    }
}
