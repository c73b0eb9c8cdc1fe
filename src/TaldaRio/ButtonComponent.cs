/*
 * Wraps a server-sent SFS object that describes one game UI button. Scalar fields such as id, uid
 * and visibility are properties that read the wrapped data each time they are accessed. Nested
 * objects and the parsed command content are built once, in UpdateObject, and kept in public
 * fields. UpdateObject lets the base class refresh first, then converts the action type string to
 * ActionType, wraps each nested object with CreateOrEmpty, and finally parses the content string
 * into JsonHash.
 */
using System.Collections;
using Sfs2X.Entities.Data;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class ButtonComponent : SFSObjectWrapper<ButtonComponent>
    {
        public enum ActionType
        {
            DECISION_POINT,
            COMMAND,
            NATIVE,
            NONE,
            UNKNOWN
        }


        public GameUIComponentType GameUIComponentType;
        public ActionType GameUIComponentActionType;
        public CampaignDecisionPointModel CampaignDecisionPoint;
        public CampaignInfoModel Campaign;
        public Hashtable JsonHash;
        public Translation Translated;
        public GraphicResourcesData GraphicResources;

        /// <summary>
        /// These getters query the wrapped data on every read instead of caching, and return -1,
        /// empty strings or false when a key is absent.
        /// </summary>
        public int Id { get { return GetInt("id", -1); } }
        public string UId { get { return GetString("uid", string.Empty); } }
        public string CommandUID { get { return GetString("command", string.Empty); } }
        public string JsonCommandString { get { return GetString("content", string.Empty); } }
        public bool Visible { get { return GetBool("visible", false); } }
        public bool Notify { get { return GetBool("notify", false); } }

        public ButtonComponent(object obj) : base(obj)
        {
        }

        public override void UpdateObject()
        {
            base.UpdateObject();
            // The action type arrives as a string and is converted to the enum, falling back to
            // UNKNOWN.
            GameUIComponentActionType = this.GetEnumFromStr("gameUIComponentActionType", ActionType.UNKNOWN);
            // CreateOrEmpty is used for every nested object, so each of these fields is set from a
            // present or an empty source rather than left unassigned.
            GameUIComponentType = SFSObjectWrapper<GameUIComponentType>.CreateOrEmpty(GetObject("gameUIComponentType"));
            CampaignDecisionPoint = SFSObjectWrapper<CampaignDecisionPointModel>.CreateOrEmpty(GetObject("campaignDecisionPoint"));
            Campaign = SFSObjectWrapper<CampaignInfoModel>.CreateOrEmpty(GetObject("campaign"));
            Translated = SFSObjectWrapper<Translation>.CreateOrEmpty(GetObject("translated"));
            GraphicResources = SFSObjectWrapper<GraphicResourcesData>.CreateOrEmpty(GetObject("graphicResources"));

            // The content field is a JSON string; parsing it once here lets callers read JsonHash
            // without reparsing it on every access.
            JsonHash = JsonCommandString.FromJSONString();
        }
    }
}
