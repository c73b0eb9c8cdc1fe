using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TaldaRio.Model.Campaign
{
    /// <summary>
    /// Model class to store action data.
    /// </summary>
    public class ActionData : SFSObjectWrapper<ActionData>
    {
        public GraphicResourcesData GraphicResources;
        public Dictionary<string, ActionTranslationData> Translations;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaldaRio.Model.Campaign.ActionData"/> class.
        /// </summary>
        /// <param name="obj">Object.</param>
        public ActionData( object obj ) : base( obj ) { }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public int Id { get { return GetInt( "id", -1 ); } }
        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public ActionType Type { get; private set; }
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get { return GetString( "name", string.Empty ); } }
        /// <summary>
        /// Gets the repeat show.
        /// </summary>
        /// <value>The repeat show.</value>
        public long RepeatShow { get { return GetLong( "repeatShow", -1 ); } }
        /// <summary>
        /// Gets the time show.
        /// </summary>
        /// <value>The time show.</value>
        public string TimeShow { get { return GetString( "timeShow", string.Empty ); } }
        /// <summary>
        /// Gets a value indicating whether this <see cref="TaldaRio.Model.Campaign.ActionData"/> is visible.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool Visible { get { return GetBool( "visible", false ); } }
        /// <summary>
        /// Gets the visible time.
        /// </summary>
        /// <value>The visible time.</value>
        public long VisibleTime { get { return GetLong( "visibleTime", -1 ); } }
        /// <summary>
        /// Gets the action command.
        /// </summary>
        /// <value>The action command.</value>
        public ActionCommandData ActionCommand { get; private set; }
        /// <summary>
        /// Gets the content.
        /// </summary>
        /// <value>The content.</value>
        public Hashtable Content { get; private set; }
        /// <summary>
        /// Gets the multipliers.
        /// </summary>
        /// <value>The multipliers.</value>
        public Hashtable Multipliers { get; private set; }
        /// <summary>
        /// Gets the multiplier duration.
        /// </summary>
        /// <value>The multiplier duration.</value>
        public int MultiplierDuration { get { return GetInt( "multiplierDuration", -1 ); } }

        /// <summary>
        /// Parses the info
        /// </summary>
        public override void UpdateObject( )
        {
            // The base call comes first so the wrapped object is refreshed before the typed fields
            // below are read from it.
            base.UpdateObject( );

            // An absent or unrecognised "type" value leaves Type as ActionType.UNDEFINED rather
            // than failing the parse.
            Type = this.GetEnum<ActionType>( "type", ActionType.UNDEFINED );

            // A new empty Hashtable is the fallback, so a missing key reaches CreateOrNull as an
            // empty table rather than as null.
            ActionCommand = ActionCommandData.CreateOrNull( GetObject( "actionCommand", new Hashtable( ) ) );
            GraphicResources = GraphicResourcesData.CreateOrNull( GetObject( "graphicResources", new Hashtable( ) ) );

            // The "as" cast yields null when the server sends a value that is not a Hashtable, so
            // Content and Multipliers may be null even with the default.
            Content = GetObject( "content", new Hashtable( ) ) as Hashtable;
            Multipliers = GetObject( "multipliers", new Hashtable( ) ) as Hashtable;

            // Translations is rebuilt on every update, so entries from an earlier payload never
            // survive a later one.
            Translations = new Dictionary<string, ActionTranslationData>( );
            Hashtable translations = GetObject( "translations", new Hashtable( ) ) as Hashtable;
            if ( translations != null )
            {
                foreach ( DictionaryEntry dic in translations )
                {
                    // Dictionary.Add throws on a duplicate key, and the cast throws if a key is
                    // not a string; a value may be stored as null when CreateOrNull rejects it.
                    Translations.Add( ( string )dic.Key, ActionTranslationData.CreateOrNull( dic.Value ) );
                }
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.ActionData"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.ActionData"/>.</returns>
        public override string ToString( )
        {
            // Each translation is written as "[key: value]," with a trailing comma after the last
            // entry.
            StringBuilder traslationStringB = new StringBuilder( );
            foreach ( KeyValuePair< string, ActionTranslationData > translationKV in this.Translations )
            {
                traslationStringB.AppendFormat( "[{0}: {1}],", translationKV.Key, translationKV.Value );
            }
            // This reads Translations directly, so it throws if called before UpdateObject has
            // run.
            return string.Format( "[id: {0}, type: {1}, name: {2}, repeatShow: {3}, timeShow: {4}, visible: {5}, visibleTime: {6}, actionCommand: {7}, content: {8}, multipliers: {9}, multiplierDuration: {10}, graphicResources: {11}, translations: {12}]", Id, Type, Name, RepeatShow, TimeShow, Visible, VisibleTime, ActionCommand, Content, Multipliers, MultiplierDuration, GraphicResources, traslationStringB );
        }
    }

    /// <summary>
    /// Model class to store action command data.
    /// </summary>
    public class ActionCommandData : SFSObjectWrapper<ActionCommandData>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TaldaRio.Model.Campaign.ActionCommandData"/> class.
        /// </summary>
        /// <param name="obj">Object.</param>
        public ActionCommandData( object obj ) : base( obj ) { }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Id { get { return GetString( "id", string.Empty ); } }
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get { return GetString( "name", string.Empty ); } }
        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version { get { return GetString( "version", string.Empty ); } }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.ActionCommandData"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.ActionCommandData"/>.</returns>
        public override string ToString( )
        {
            return string.Format( "[id: {0}, name: {1}, version: {2}]", Id, Name, Version );
        }
    }

    /// <summary>
    /// Model class to store action decision data.
    /// </summary>
    public class ActionDecisionData : SFSObjectWrapper<ActionDecisionData>
    {
        /// <summary>
        /// Filled only by UpdateObject; it stays null until then, and HasDecisions and ToString
        /// depend on it.
        /// </summary>
        public Dictionary<ActionDecisionType, ActionDecisionData> ActionDecisions;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaldaRio.Model.Campaign.ActionDecisionData"/> class.
        /// </summary>
        /// <param name="obj">Object.</param>
        public ActionDecisionData( object obj ) : base( obj ) { }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public int Id { get { return GetInt( "id", -1 ); } }
        /// <summary>
        /// Gets the identifier campaign.
        /// </summary>
        /// <value>The identifier campaign.</value>
        public int IdCampaign { get { return GetInt( "idCampaign", -1 ); } }
        /// <summary>
        /// Gets the identifier action.
        /// </summary>
        /// <value>The identifier action.</value>
        public int IdAction { get { return GetInt( "idAction", -1 ); } }
        /// <summary>
        /// Gets the URL.
        /// </summary>
        /// <value>The URL</value>
        public string Url { get { return GetString( "url", string.Empty ); } }

        /// <summary>
        /// Parses the info.
        /// </summary>
        public override void UpdateObject( )
        {
            base.UpdateObject( );

            // Every ActionDecisionType member name is tried as a key, so only keys that match an
            // enum name exactly become child decisions and all other keys are ignored.
            ActionDecisions = new Dictionary<ActionDecisionType, ActionDecisionData>( );
            IEnumerable<ActionDecisionType> types = Enum.GetValues( typeof( ActionDecisionType ) ).Cast<ActionDecisionType>( );
            foreach ( ActionDecisionType actionDecision in types )
            {
                if ( ContainsKey( actionDecision.ToString( ) ) )
                {
                    // Each child is another ActionDecisionData, so this parse recurses through the
                    // whole decision tree; nesting depth depends only on the payload.
                    ActionDecisions.Add( actionDecision, ActionDecisionData.CreateOrNull( GetObject( actionDecision.ToString( ), new Hashtable( ) ) ) );
                }
            }
        }

        /// <summary>
        /// Determines if the Action has decisions.
        /// </summary>
        /// <returns><c>true</c>, if decisions was hased, <c>false</c> otherwise.</returns>
        public bool HasDecisions( )
        {
            // Counts only the keys that matched an enum name, so false means no known decision
            // branch.
            return ActionDecisions.Count > 0;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.ActionDecisionData"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.ActionDecisionData"/>.</returns>
        public override string ToString( )
        {
            StringBuilder actionDecisionStringB = new StringBuilder( );
            foreach ( KeyValuePair< ActionDecisionType, ActionDecisionData > actionDecision in this.ActionDecisions )
            {
                actionDecisionStringB.AppendFormat( "[{0}: {1}],", actionDecision.Key, actionDecision.Value );
            }
            // Child decisions print recursively, so deep trees give long strings.
            return string.Format( "[id: {0}, idCampaign: {1}, idAction: {2}, url: {3}, actionDecisions: {4}]", Id, IdCampaign, IdAction, Url, actionDecisionStringB );
        }
    }

    /// <summary>
    /// Model class to store action translation data.
    /// </summary>
    public class ActionTranslationData : SFSObjectWrapper<ActionTranslationData>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TaldaRio.Model.Campaign.ActionTranslationData"/> class.
        /// </summary>
        /// <param name="obj">Object.</param>
        public ActionTranslationData( object obj ) : base( obj ) { }

        /// <summary>
        /// Gets the short description.
        /// </summary>
        /// <value>The short description.</value>
        public string ShortDescription { get { return GetString( "shortDescription", string.Empty ); } }
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get { return GetString( "description", string.Empty ); } }
        /// <summary>
        /// Gets the button accept.
        /// </summary>
        /// <value>The button accept.</value>
        public string ButtonAccept { get { return GetString( "buttonAccept", string.Empty ); } }
        /// <summary>
        /// Gets the button reject.
        /// </summary>
        /// <value>The button reject.</value>
        public string ButtonReject { get { return GetString( "buttonReject", string.Empty ); } }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.ActionTranslationData"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.ActionTranslationData"/>.</returns>
        public override string ToString( )
        {
            return string.Format( "[shortDescription: {0}, description: {1}, buttonAccept: {2}, buttonReject: {3}]", ShortDescription, Description, ButtonAccept, ButtonReject );
        }
    }

    /// <summary>
    /// Model class to store campaign data.
    /// </summary>
    public class CampaignData : SFSObjectWrapper<CampaignData>
    {
        /// <summary>
        /// Tree is parsed from "tree" and may be null if CreateOrNull rejects it.
        /// </summary>
        public ActionDecisionData Tree;
        public List<ActionData> Actions;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaldaRio.Model.Campaign.CampaignData"/> class.
        /// </summary>
        /// <param name="obj">Object.</param>
        public CampaignData( object obj ) : base( obj ) { }

        /// <summary>
        /// Parses the info
        /// </summary>
        public override void UpdateObject( )
        {
            base.UpdateObject( );

            // The tree and the action list are parsed separately and linked only by id lookups.
            Tree = ActionDecisionData.CreateOrNull( GetObject( "tree", new Hashtable( ) ) );
            Actions = ActionData.CreateFromArray( GetCollection( "actions", new ArrayList( ) ) );
        }

        /// <summary>
        /// Gets the tree ActionData
        /// </summary>
        /// <returns>ActionData of the tree</returns>
        public ActionData GetTreeActionData( )
        {
            // Throws when Tree is null; returns null when no action has an Id equal to
            // Tree.IdAction, including when both sides hold the -1 default.
            return Actions.Find( ( d ) => d.Id == Tree.IdAction );
        }

        /// <summary>
        /// Gets the ActionData by dataId
        /// </summary>
        public ActionData GetActionDataById( int dataId )
        {
            // Returns the first match, or null when nothing matches; a dataId of -1 also matches
            // actions that carry no "id".
            return Actions.Find( ( d ) => d.Id == dataId );
        }
        
        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.CampaignData"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.CampaignData"/>.</returns>
        public override string ToString( )
        {
            StringBuilder stringB = new StringBuilder( );
            foreach ( ActionData data in this.Actions )
            {
                stringB.Append( string.Format( "[{0}],", data ) );
            }
            // Tree prints through its own recursive ToString.
            return string.Format( "[tree: {0}, actions: {1}]", this.Tree, stringB );
        }
    }
}
