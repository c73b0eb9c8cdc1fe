/*
 * Wraps a server error object, exposing its message and mapping its exception name onto ErrorType.
 */
using TaldaRio.Extensions;

namespace TaldaRio.Bingo
{
    public class Bingo75Error : SFSObjectWrapper<Bingo75Error>
    {
        public ErrorType Exception;
        private string exception { get { return GetString("exception", string.Empty); } }
        public string Message { get { return GetString("message", string.Empty); } }

        public enum ErrorType
        {
            InsufficientCoinsException,
            InsufficientCreditsException,
            AlreadyPlayingException,
            MarkCardException,
            AlreadyCalledCardException,
            NegativeCurrencyException,
            Unknown
        }

        public Bingo75Error(object obj) : base(obj)
        {

        }

        public override void UpdateObject()
        {
            base.UpdateObject();
            // Recomputed on each update. Unknown is the default handed to ToEnumDefault for names
            // it cannot convert.
            Exception = exception.ToEnumDefault(ErrorType.Unknown);
        }
    }
}
