/*
 * A collection prize: an id, a type string, and the benefit list that Collection.HasChestReward
 * inspects to tell a chest from a single plain reward.
 */
using System.Collections;
using System.Collections.Generic;

namespace TaldaRio.Model.Collection
{
    public class CollectionPrize : SFSObjectWrapper<CollectionPrize>
    {
        public CollectionPrize(object obj) : base(obj)
        {
        }

        public int Id => GetInt("id", -1);

        public string Type => GetString("type", string.Empty);


        public List<BenefitApiRestModel> Benefits { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();
            Benefits = CreateFromArray<BenefitApiRestModel>(GetCollection("benefits", new Hashtable()));
        }
    }
}
