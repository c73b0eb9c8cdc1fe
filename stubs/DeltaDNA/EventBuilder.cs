// Stand-in for the deltaDNA SDK's DeltaDNA.EventBuilder: event parameters, nested builders becoming nested dictionaries.
using System.Collections.Generic;
using System.Linq;

namespace DeltaDNA
{
    public class EventBuilder
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public EventBuilder AddParam(string key, object value)
        {
            parameters[key] = value;
            return this;
        }

        public Dictionary<string, object> ToDictionary()
        {
            return parameters.ToDictionary(p => p.Key, p => p.Value is EventBuilder b ? b.ToDictionary() : p.Value);
        }
    }
}
