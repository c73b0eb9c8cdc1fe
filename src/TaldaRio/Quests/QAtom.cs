/*
 * Represents one progress event atom: identifiers, a string-to-string metadata map, a timestamp in
 * milliseconds and a signature. The factories build atoms from values or hashtables and replace a
 * missing or non-positive timestamp with the adjusted server time. Quest evaluation uses two
 * matching modes. Equals needs the same Uid and identical metadata. Contains needs the same Uid,
 * and every metadata pair of the other atom must be present here with the same value.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TaldaRio.Quests
{
    [CaseBehaviour(CaseBehaviourType.None)]
    public class QAtom : Hashable
    {
        public QAtom()
        {
        }

        [HashableField("uuid", null, "Uuid")] public string Uuid { get; private set; }

        [HashableField("uid", null, "Uid")] public string Uid { get; private set; }

        [HashableField("metas", null, "Metas")]
        public Dictionary<string, string> Metas { get; private set; }

        [HashableField("timestamp", 0L, "Timestamp")]
        public long Timestamp { get; private set; }

        [HashableField("signature", "", "Signature")]
        public string Signature { get; private set; }

        public static QAtom Create(string uuid, string uid, Dictionary<string, string> metas, long timestamp = 0, string signature = null)
        {
            QAtom atom = new QAtom();
            atom.Uuid = uuid;
            atom.Uid = uid;
            atom.Metas = metas;
            // A timestamp of 0 or below means "not given" and is replaced by the current adjusted
            // server time.
            atom.Timestamp = timestamp <= 0 ? TimeUtils.CurrentAdjustedServerTimeMillis() : timestamp;
            atom.Signature = signature;
            return atom;
        }

        public static QAtom Create(Hashtable hash)
        {
            QAtom atom = new QAtom();

            atom.FromHash(hash);
            // The same rule applies after deserializing, so an atom whose hashtable has no
            // timestamp still receives one.
            atom.Timestamp = atom.Timestamp <= 0 ? TimeUtils.CurrentAdjustedServerTimeMillis() : atom.Timestamp;
            return atom;
        }

        public static List<QAtom> CreateMultiple(ArrayList list)
        {
            List<QAtom> atomsList = new List<QAtom>();

            // A null or empty list gives an empty result. Each element is cast to Hashtable.
            if (list != null && list.Count > 0)
            {
                foreach (Hashtable hash in list)
                {
                    atomsList.Add(QAtom.Create(hash));
                }
            }
            return atomsList;
        }

        public override bool Equals(object obj)
        {
            return obj != null
                && obj.GetType() == typeof(QAtom)
                && ((QAtom)obj).Uid == this.Uid
                && EqualsMeta(((QAtom)obj).Metas);
        }

        public bool Contains(object obj)
        {
            return obj != null
                && obj.GetType() == typeof(QAtom)
                && ((QAtom)obj).Uid == this.Uid
                && ContainsMeta(((QAtom)obj).Metas);
        }

        private bool EqualsMeta(Dictionary<string, string> objMetas)
        {
            // Except compares key/value pairs. Equal counts plus no leftover pairs means the two
            // maps hold exactly the same pairs: {a:1} against {a:2} leaves (a,1) and fails. Both
            // null matches, but only one null does not.
            if ((Metas == null && objMetas == null) || (Metas != null && objMetas!=null && Metas.Count == objMetas.Count && !Metas.Except(objMetas).Any()))
            {
                return true;
            }

            return false;
        }

        private bool ContainsMeta(Dictionary<string, string> objMeta)
        {
            // The other atom's metadata acts as a pattern. With Metas {a:1,b:2}, a pattern {a:1}
            // passes, {c:3} fails, and a null or empty pattern passes.
            if (objMeta != null)
            {
                foreach (var meta in objMeta)
                {
                    string value = string.Empty;

                    if (Metas != null && Metas.TryGetValue(meta.Key, out value))
                    {
                        if (value != meta.Value) return false;
                    }
                    else return false;
                }
            }

            return true;
        }

        public bool IsContainedEqualIn(List<QAtom> listAtoms)
        {
            // Matches by Equals, meaning identical metadata. A null or empty list gives false.
            return listAtoms != null && listAtoms.Count > 0 && !(listAtoms.FindIndex(a => { return Equals(a); }) == -1);
        }

        public bool IsContainedIn(List<QAtom> listAtoms)
        {
            // True when some atom in the list has the same Uid and all of that atom's metadata
            // appears in this atom. The list entries therefore act as patterns against this atom.
            return listAtoms != null && listAtoms.Count > 0 && !(listAtoms.FindIndex(a => { return Contains(a); }) == -1);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
