/*
 * Wraps an object so Unity's serializer can store it. Before serialization the object's Serialize
 * result is turned into a JSON string, and its runtime assembly-qualified type name is recorded.
 * After deserialization a new instance of that recorded type is built with its parameterless
 * constructor and filled from the JSON. Any failure in that path is logged with the type name
 * instead of being thrown.
 */
using System;

using UnityEngine;

using TaldaRio.Extensions;

namespace TaldaRio
{
    public class SerializeableObject<TClass> : ISerializationCallbackReceiver where TClass : class, ISerializeableObject
    {
        [SerializeField]
        private string HashString;
        [SerializeField]
        private string ClassName;
        public SerializeableObject(TClass inst)
        {
            this.Inst = inst;
        }

        public TClass Inst
        {
            get; private set;
        }

        public void OnBeforeSerialize()
        {
            // When Inst is null, both fields keep whatever values they held before.
            if (this.Inst != null)
            {
                this.HashString = this.Inst.Serialize().ToJSONString();
                // The runtime type is stored, not TClass, so a derived type comes back as itself.
                this.ClassName = this.Inst.GetType().AssemblyQualifiedName;
            }
        }

        public void OnAfterDeserialize()
        {
            try
            {
                // When ClassName fails this check, Inst is left unchanged.
                if (StringUtils.IsValid(this.ClassName))
                {
                    // If the recorded type is not a TClass, `as` yields null, and the next call
                    // throws into the catch below.
                    this.Inst = Activator.CreateInstance(Type.GetType(this.ClassName)) as TClass;
                    this.Inst.Deserialize(HashString.FromJSONString());
                }
            }
            catch(Exception err)
            {
                PSLog.F(CommonLogCategories.Core, true, err).Invoke(PSLog.Format("Failed to deseialize class of type '{0}'", this.ClassName));
            }
        }
    }
}
