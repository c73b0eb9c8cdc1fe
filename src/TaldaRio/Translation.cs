using System;


namespace TaldaRio
{
    /// <summary>
    /// This class represents a Translation object with a short and a full description
    /// </summary>
    public class Translation : SFSObjectWrapper<Translation>
    {
        public Translation(object obj) : base(obj) { }

        /// <summary>
        /// Both descriptions are empty strings when missing, never null.
        /// </summary>
        public String ShortDescription { get { return GetString("shortDescription", string.Empty);  } }

        public String Description { get { return GetString("description", string.Empty); } }
    }
}
