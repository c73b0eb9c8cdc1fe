/*
 * Top-level button configuration: on each update it wraps the "preferences" object and turns the
 * "components" array into a list of ButtonComponent wrappers.
 */
using Sfs2X.Entities.Data;
using System.Collections.Generic;

namespace TaldaRio
{
    public class ButtonsConfiguration : SFSObjectWrapper<ButtonsConfiguration>
    {
        public ButtonsPreferences Preferences;
        public List<ButtonComponent> Components;

        public ButtonsConfiguration(object obj) : base(obj)
        {
        }

        public override void UpdateObject()
        {
            base.UpdateObject();
            // Passing null as the fallback leaves CreateOrEmpty to supply the empty case when
            // "preferences" is missing.
            Preferences = SFSObjectWrapper<ButtonsPreferences>.CreateOrEmpty(GetObject("preferences", null));
            Components = new List<ButtonComponent>();
            // A missing "components" key falls back to a new empty SFSArray, so CreateFromArray
            // always receives a collection.
            Components = SFSObjectWrapper<ButtonComponent>.CreateFromArray(GetCollection("components", new SFSArray()));
        }
    }
}
