/*
 * Holds an immutable snapshot of a lives counter stored in hundredths, where 100 units make one
 * life, together with a one-step link to the previous snapshot for computing diffs. Passing a
 * previous container clears that container's own link, so the history never grows past one step.
 * Empty has a maximum of 0, and an empty container counts as having no history. The whole/partial
 * getters and the Has checks all read the same stored unit values. Infinite lives hold while the
 * stored time in milliseconds is later than now, and during that time HasLives and HasMaxLives are
 * true and the partial life reads 0.
 */
using System;
using UnityEngine;

namespace TaldaRio
{
    public class LivesContainer
    {
        public static readonly LivesContainer Empty = new LivesContainer(0, 0, null, null);

        private const int OneSeverLife  = 100;

        private readonly int _lives;
        private readonly int _maxLives;
        private readonly long? _infiniteLivesUntil;

        private LivesContainer _previous;

        public LivesContainer(int lives, int maxLives, long? infiniteLivesUntil, LivesContainer previous)
        {
            _lives      = lives;
            _maxLives    = maxLives;
            _infiniteLivesUntil = infiniteLivesUntil;

            //copy previous state, but not its previous state (no memory over flows on long plays)
            if (previous != null && !previous.IsEmptyContainer())
            {

                _previous = previous;
                // The caller's container loses its own link here, so afterwards its IsUpdated is
                // true and its diffs are taken against Empty's zeros.
                _previous.ClearPreviousReference();
            }
            else
            {
                // While the static Empty itself is being built the field is still null, so Empty
                // ends up pointing at itself.
                _previous = Empty ?? this;
            }
        }

        /* -- Current values -- */
        public int Lives            { get { return _lives / OneSeverLife; } }
        /// <summary>
        /// Example: 250 stored units give Lives 2, LivesCompleteOrNot 3, PercentageUntilNextLife 50
        /// and a float value of 0.5.
        /// </summary>
        public int LivesHundreds    { get { return _lives; } }
        public int LivesCompleteOrNot { get { return Lives + ( (PercentageUntilNextLife() <= 0) ? 0 : 1); } }
        public int MaxLives         { get { return _maxLives / OneSeverLife; } }

        public long? InfiniteLivesUntil { get { return _infiniteLivesUntil; } }

        public bool HasInfiniteLives() { return _infiniteLivesUntil != null && _infiniteLivesUntil > TimeUtils.CurrentTimeMillis(); }

        /* -- Differences -- */

        public int LivesHundredsDiff      { get { return IsUpdated() ? _lives - _previous._lives : 0; } }
        /// <summary>
        /// Both diffs are 0 when nothing changed, and they measure from 0 when there was no real
        /// previous state.
        /// </summary>
        public int MaxLivesDiff           { get { return IsUpdated() ? _maxLives - _previous._maxLives : 0; } }



        /* -- Logic -- */
        public bool HasMaxLives()     { return HasInfiniteLives() || !(_lives < _maxLives); }
        /// <summary>
        /// Needs at least one whole life, i.e. 100 units, unless infinite lives are active.
        /// </summary>
        public bool HasLives()        { return HasInfiniteLives() || !(_lives < OneSeverLife); }


        public int   PercentageUntilNextLife()
        {
            return HasInfiniteLives() ? 0 : _lives % OneSeverLife;
        }

        public float PercentageUntilNextLifeFloat()
        {
            return (float)PercentageUntilNextLife() / 100.0f;
        }

        /* -- states & info -- */
        public bool IsEmptyContainer() { return _maxLives == 0; }
        /// <summary>
        /// True when there is no real previous state or when any of the three stored values
        /// changed.
        /// </summary>
        public bool IsUpdated()        { return _previous.IsEmptyContainer() || !_previous.Equals(this); }

        private void ClearPreviousReference()
        {
            _previous = LivesContainer.Empty;
        }

        /// <summary>
        /// Compares the raw unit values, not the whole-life counts, so 250 and 260 are treated as
        /// different.
        /// </summary>
        private bool Equals(LivesContainer other)
        {
            return _lives == other._lives && _maxLives == other._maxLives && _infiniteLivesUntil == other._infiniteLivesUntil;
        }
        public override bool Equals(System.Object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof(LivesContainer)) return false;
            return Equals((LivesContainer)obj);
        }

        public override string ToString()
        {
            return $"LivesContainer: {Lives}/{MaxLives} Next: {PercentageUntilNextLife()}% infinite: {HasInfiniteLives()} ";
        }

        public override int GetHashCode()
        {
            var hashCode = _lives;
            hashCode = (hashCode*397) ^ _maxLives;
            hashCode = (hashCode*397) ^ _infiniteLivesUntil.GetHashCode();
            return hashCode;
        }
    }
}
