/*
 * Normalises the case of a string according to a case mode. It also declares attributes that
 * attach a case mode or name to classes and structs, and a key, display name, default value or
 * null-or-empty rejection to fields and properties.
 */
using System;

namespace TaldaRio
{
    public static class HashableCaseUtils
    {
        /// <summary>
        /// Invariant casing gives the same result under every culture; a null text throws except
        /// under None, which returns it unchanged.
        /// </summary>
        public static string ApplyCase(CaseBehaviourType caseBehaviour, string text)
        {
            switch (caseBehaviour)
            {
                case CaseBehaviourType.Lower:
                    {
                        return text.ToLowerInvariant();
                    }

                case CaseBehaviourType.Upper:
                    {
                        return text.ToUpperInvariant();
                    }

                case CaseBehaviourType.None:
                    {
                        return text;
                    }
            }

            // Any case value not matched above falls back to lowercase.
            return text.ToLowerInvariant();
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class CaseBehaviourAttribute : Attribute
    {
        public CaseBehaviourAttribute(CaseBehaviourType behaviour)
        {
            Behaviour = behaviour;
        }

        public CaseBehaviourType Behaviour { get; private set; }
    }
    
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class NameAttribute : Attribute
    {
        public NameAttribute(string name )
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class HashableFieldAttribute : Attribute
    {
        public HashableFieldAttribute(string key, string name = null)
        {
            Key = key;
            DefaultValue = null;
            // A null or empty name falls back to the key, so key "hp" with no name gives Name
            // "hp".
            Name = !string.IsNullOrEmpty(name) ? name : key;
        }
        
        /// <summary>
        /// Same as the constructor above but stores a default value, whereas the first constructor
        /// leaves DefaultValue null.
        /// </summary>
        public HashableFieldAttribute(string key, object defaultValue, string name = null)
        {
            Key = key;
            DefaultValue = defaultValue;
            Name = !string.IsNullOrEmpty(name) ? name : key;
        }

        public string Key { get; private set; }
        public object DefaultValue { get; private set; }
        public object DefaultValueFunc { get; private set; }
        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class HashableFieldCheckAttribute : Attribute
    {
        public HashableFieldCheckAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class RejectNullorEmptyAttribute : Attribute
    {
        public RejectNullorEmptyAttribute()
        {
        }
    }
}
