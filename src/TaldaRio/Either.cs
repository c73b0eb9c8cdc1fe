/*
 * A tagged union: the private constructor is reached only through Left and Right, so isRight alone
 * decides which field is meaningful, and the other holds its default.
 */
using System;

namespace TaldaRio
{
    /// <summary>
    /// Holds either a Left value (by convention the error) or a Right value (the result).
    /// </summary>
    public class Either<TLeft, TRight>
    {
        private readonly bool isRight;
        private readonly TLeft left;
        private readonly TRight right;

        private Either(bool isRight, TLeft left, TRight right)
        {
            this.isRight = isRight;
            this.left = left;
            this.right = right;
        }

        public static Either<TLeft, TRight> Left(TLeft value)
        {
            return new Either<TLeft, TRight>(false, value, default(TRight));
        }

        public static Either<TLeft, TRight> Right(TRight value)
        {
            return new Either<TLeft, TRight>(true, default(TLeft), value);
        }

        public void Match(Action<TLeft> onLeft, Action<TRight> onRight)
        {
            // Exactly one callback runs; a Left holding null still goes to onLeft.
            if (isRight)
                onRight(right);
            else
                onLeft(left);
        }

        public TResult Match<TResult>(Func<TLeft, TResult> onLeft, Func<TRight, TResult> onRight)
        {
            // Folds either case into one TResult; only the chosen function is called.
            return isRight ? onRight(right) : onLeft(left);
        }
    }
}
