/*
 * Wraps a filter result exposing a uid and a validity flag.
 */
using TaldaRio.Model;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace TaldaRio
{
    public class UserFilterModel : SFSObjectWrapper<UserFilterModel>
    {
        public UserFilterModel(object obj) : base(obj)
        {
        }

        public string UId
        {
            get { return GetString("uid", string.Empty); }
        }

        public bool IsValid
        {
            // Reads false when the "valid" key is absent.
            get { return GetBool("valid", false); }
        }
    }
}
