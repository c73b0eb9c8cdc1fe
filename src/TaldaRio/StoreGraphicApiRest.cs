/*
 * Read-only wrapper over an SFS object that exposes id, name and path, returning 0 or an empty
 * string when a field is missing.
 */
using Sfs2X.Entities;
using Sfs2X;
using Sfs2X.Core;
using UnityEngine;

namespace TaldaRio
{
    public class StoreGraphicApiRest : SFSObjectWrapper<StoreGraphicApiRest>
    {
        #region Constructors

        public StoreGraphicApiRest(object obj)
            : base(obj)
        {
        }

        #endregion

        #region Properties

        public int Id
        {
            get { return GetInt("id", 0); }
        }

        public string Name
        {
            get { return GetString("name", string.Empty); }
        }

        public string Path
        {
            get { return GetString("path", string.Empty); }
        }

        #endregion
    }
}
