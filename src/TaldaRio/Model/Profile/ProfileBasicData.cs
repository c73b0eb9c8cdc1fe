/*
 * Wraps a player's basic profile. Id, nickname and level are read from the wrapped data on each
 * access. Benefits is a list of BenefitApiRestModel built from the benefits collection in
 * UpdateObject, and it is kept until the next call.
 */
using System.Collections.Generic;

namespace TaldaRio.Model.Profile
{
    /// <summary>
    /// The information of a player.
    /// </summary>
    public class ProfileBasicData : SFSObjectWrapper<ProfileBasicData>
    {
        public int  idUser => GetInt("idUser", 1);
        public string nickname => GetString("nickname");
        public int level => GetInt("level", 1);

        public List<BenefitApiRestModel> Benefits { get; private set; } 
        
        public ProfileBasicData(object obj) : base(obj) { }

        public override void UpdateObject()
        {
            base.UpdateObject();

            Benefits = SFSObjectWrapper<BenefitApiRestModel>.CreateFromArray(GetCollection("benefits", new System.Collections.Hashtable()));
        }
    }
}
