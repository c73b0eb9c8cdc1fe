/*
 * Parses an XML connection config into host, port and zone, turning any failure into Maintenance,
 * and keeps a copy in PlayerPrefs. Every successful Parse also writes the host to Prefs. SaveCache
 * stores the raw XML along with the environment and the current time. LoadCache rebuilds a
 * configuration from those keys only when the environment still matches.
 */
namespace TaldaRio
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using TaldaRio.Extensions;
    using UnityEngine;

    public class TalsavikConfiguration
    {
        public enum Maintenance
        {
            Maintenance
        }

        public string Xml { get; private set; }

        /// <summary>
        /// Fresh parses take TimeUtils.CurrentTimeMillis; a cached configuration gets the time
        /// SaveCache ran, not the time it was first parsed.
        /// </summary>
        public long Timestamp { get; private set; }

        public string Host { get; private set; }

        public int Port { get; private set; }

        public string Zone { get; private set; }

        public static Either<Maintenance, TalsavikConfiguration> Parse(HTTPClient.ResponseData response)
        {
            return Parse(TimeUtils.CurrentTimeMillis(), response.GetResultString());
        }

        public static Either<Maintenance, TalsavikConfiguration> Parse(string xml)
        {
            return Parse(TimeUtils.CurrentTimeMillis(), xml);
        }

        static Either<Maintenance, TalsavikConfiguration> Parse(long timestamp, string xml)
        {
            try
            {
                var result = new TalsavikConfiguration();
                result.Xml = xml;
                result.Timestamp = timestamp;

                var doc = XDocument.Parse(xml);

                var rootElem = doc.Element("SmartFoxConfig");

                var dict = new Dictionary<string, string>();
                // Each child element becomes an entry keyed by its name. A repeated name makes Add
                // throw, and a missing SmartFoxConfig root leaves rootElem null; both end in
                // Maintenance.
                foreach (var element in rootElem.Elements())
                {
                    var key = element.Name.ToString();
                    var value = element.Value;
                    dict.Add(key, value);
                }

                // A missing ip, port or zone throws KeyNotFoundException, and a non-numeric port
                // throws FormatException. For example, children ip=h, port=9933, zone=z give Host
                // h, Port 9933 and Zone z.
                result.Host = dict["ip"];
                result.Port = int.Parse(dict["port"]);
                result.Zone = dict["zone"];

                // Cache host
                Prefs.Set("ps.connection.lasthost", new HostItem(result.Zone, result.Host, result.Port).Serialize());

                return Either<Maintenance, TalsavikConfiguration>.Right(result);
            }
            catch (Exception)
            {
                // Every exception, including null or malformed XML, becomes the single Maintenance
                // value, so callers cannot tell a bad document from a missing field.
                return Either<Maintenance, TalsavikConfiguration>.Left(Maintenance.Maintenance);
            }
        }

        public static TalsavikConfiguration LoadCache()
        {
            var environment = GameController.Instance.Env.ToString();
            // A cache written under another environment is ignored; a non-positive timestamp,
            // empty XML or XML that fails to parse also yields null.
            if (PlayerPrefs.GetString("LAST_CONNECTION_CACHE_ENV", string.Empty) != environment)
            {
                return null;
            }

            var timestamp = Convert.ToInt64(PlayerPrefs.GetString("LAST_CONNECTION_CACHE_TIMESTAMP", "0"));
            if (timestamp <= 0)
            {
                return null;
            }

            var xml = PlayerPrefs.GetString("LAST_CONNECTION_CACHE_XML", string.Empty);
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }

            var parsed = Parse(timestamp, xml);
            return parsed.Match(
                _ => null,
                conf => conf
            );
        }

        public void SaveCache()
        {
            var environment = GameController.Instance.Env.ToString();
            PlayerPrefs.SetString("LAST_CONNECTION_CACHE_ENV", environment);
            PlayerPrefs.SetString("LAST_CONNECTION_CACHE_XML", Xml);
            PlayerPrefs.SetString("LAST_CONNECTION_CACHE_TIMESTAMP", TimeUtils.CurrentTimeMillis().ToString());
        }
    }

    public static class MaintenanceExt
    {
        public static string DebugText(this TalsavikConfiguration.Maintenance? error)
        {
            // A null value reads as Network error, and any value reads as Maintenance.
            return error.HasValue ? error.Value.DebugText() : "Network error";
        }

        public static string DebugText(this TalsavikConfiguration.Maintenance error)
        {
            return "Maintenance";
        }
    }
}
