/*
 * Wraps a plugin message as a Hashtable, built either from a ready table or from JSON, and offers
 * typed getters that do not throw. Each getter reads the value as a string and converts it; on any
 * failure it logs and returns the caller's default. Subclasses override SerializePayload to pull
 * their own fields out of rawData, and both constructors call it once the table is set.
 */
namespace PriroVio
{
	using System;
    using System.Collections;
    using XUPorterJSON;
    using TaldaRio;
    
    #region PSPayLoad
    public abstract class PSPayLoad
    {
        /// <summary>
        /// This is the parsed message. It stays null when the JSON constructor fails to parse, and
        /// then GetString's lookup throws inside its try, so every getter returns its default.
        /// </summary>
        protected Hashtable rawData;

        public PSPayLoad( Hashtable has )
        {
            this.rawData = has;
            // This runs from the base constructor, so an override executes before any derived
            // constructor body.
            SerializePayload();
        }

        public PSPayLoad( string json )
        {
            try
            {
                this.rawData = json.hashtableFromJson();
            }
            catch (Exception e)
            {
                // The failure is only logged: construction continues and SerializePayload still
                // runs.
                PSLog.F( PSPluginLogCategories.PushController, true, e ).Invoke(PSLog.Format("Failed to process push message: {0}", json));
            }

            SerializePayload();
        }

        protected virtual void SerializePayload()
        {
        }

        public string GetString( string key, string defaultValue )
        {
            try
            {
                return this.rawData.ContainsKey( key ) ? this.rawData[key].ToString() : defaultValue;
            }
            catch( Exception e )
            {
                PSLog.E( PSPluginLogCategories.PSPlugin, true ).Invoke(PSLog.Format("Failed to get payload data for {0} with error {1}", key, e ));
                return defaultValue;
            }
        }

        public int GetInt( string key, int defaultValue )
        {
            // The default is passed as a string so that a missing key converts back to it.
            // GetInt("count", 5) with no entry yields "5" and then 5, while a stored "abc" throws
            // FormatException and also returns 5.
            string intString = GetString( key, defaultValue.ToString() );

            try
            {
                return Convert.ToInt32( intString );
            }
            catch ( Exception e)
            {
                PSLog.E( PSPluginLogCategories.PSPlugin, true ).Invoke( PSLog.Format( "Failed to get payload data for {0} (value {1}) with error {2}", key, intString, e));
                return defaultValue;
            }
        }

        public long GetLong( string key, long defaultValue )
        {
            string longString = GetString( key, defaultValue.ToString() );

            try
            {
                return Convert.ToInt64( longString );
            }
            catch ( Exception e)
            {
                PSLog.E( PSPluginLogCategories.PSPlugin, true ).Invoke( PSLog.Format( "Failed to get payload data for {0} (value {1}) with error {2}", key, longString, e));
                return defaultValue;
            }
        }

        public bool GetBool( string key, bool defaultValue )
        {
            string boolString = GetString( key, defaultValue.ToString() );

            try
            {
                // Convert.ToBoolean accepts only "True" or "False" in any letter case, so a stored
                // 1 or "yes" falls back to the default.
                return Convert.ToBoolean( boolString );
            }
            catch( Exception e )
            {
                PSLog.E( PSPluginLogCategories.PSPlugin, true ).Invoke( PSLog.Format( "Failed to get payload data for {0} (value {1}) with error {2}", key, boolString, e));
                return defaultValue;
            }
        }

		public Hashtable GetHash(string key, Hashtable defaultValue)
		{
			// The default is turned into JSON and parsed back with the same call as a stored
			// value. A null default is read as an empty JSON object.
			// A nested object that the parser already stored as a Hashtable is returned as is.
			Hashtable nested = this.rawData != null && key != null ? this.rawData[key] as Hashtable : null;
			if (nested != null)
			{
				return nested;
			}
			return GetString(key, defaultValue == null ? "{}" : defaultValue.toJson()).hashtableFromJson();
		}
    }
    #endregion
}
