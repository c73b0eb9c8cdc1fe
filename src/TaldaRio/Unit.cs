using TaldaRio;

namespace TaldaRio
{
    public class Unit
    {
        /// <summary>
        /// This is the only instance of Unit that exists.
        /// </summary>
        public static readonly Unit U = new Unit();

        /// <summary>
        /// Unit is supposed to be singleton; it's supposed to be used whenever there is a need of
        /// an always true bool value. There is also U metod exposed that returns the only existing
        /// value of this singleton. Therefore it's private.
        /// </summary>
        private Unit() { }
    }
}
