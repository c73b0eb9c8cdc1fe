/*
 * Hashable rule that judges one atom against a pattern list of atoms. The type string decides how
 * a match counts: OK accepts matches and rejects the rest, KO rejects matches and accepts the
 * rest, and IGNORE_OTHERS accepts matches and ignores the rest. Amount is how many atoms the rule
 * must accept. Expand splits it into that many single-step copies, which QTransition uses as its
 * ordered evaluator list.
 */
using System;
using System.Collections.Generic;

namespace TaldaRio.Quests
{
    [CaseBehaviour(CaseBehaviourType.None)]
    public class QAtomEvaluator : Hashable
    {
        [HashableField("atoms", null, "Atoms")]
        public readonly List<QAtom> Atoms;
        
        [HashableField("type", null, "Type")]
        private readonly string type;
        
        [HashableField("amount", 0, "Amount")]
        public readonly int Amount;
        
        public QAtomEvaluator()
        {
        }

        /// <summary>
        /// Stores the enum as its string form, so the Type getter reads it back the same way as
        /// deserialized data.
        /// </summary>
        public QAtomEvaluator(List<QAtom> atoms, QEvaluationType type, int amount)
        {
            Atoms = atoms;
            this.type = GetStringType(type);
            Amount = amount;
        }

        public enum QEvaluationResult
        {
            Accepted,
            Rejected,
            Ignored
        }

        public enum QEvaluationType
        {
            OK,
            KO,
            IGNORE_OTHERS
        }

        public QEvaluationType Type
        {
            get
            {
                // An unrecognized or null type string reads as IGNORE_OTHERS.
                switch (type)
                {
                    case "OK":
                        return QEvaluationType.OK;
                    case "KO":
                        return QEvaluationType.KO;
                    case "IGNORE_OTHERS":
                        return QEvaluationType.IGNORE_OTHERS;
                    default:
                        return QEvaluationType.IGNORE_OTHERS;
                }
            }
            private set { }
        }

        private QEvaluationType GetTypes()
        {
            return QEvaluationType.OK;
        }
        
        public string GetStringType(QEvaluationType type)
        {
            switch (type)
            {
                case QEvaluationType.OK:
                    return "OK";
                case QEvaluationType.KO:
                    return "KO";
                case QEvaluationType.IGNORE_OTHERS:
                    return "IGNORE_OTHERS";
                default:
                    return "IGNORE_OTHERS";
            }
        }

        public static List<QAtomEvaluator> Expand(QAtomEvaluator evaluator)
        {
            var expandedEvaluatorsList = new List<QAtomEvaluator>();

            // Amount 3 gives three evaluators with Amount 1 that share the same Atoms list and
            // type. An Amount of 0 or less gives an empty list.
            for (int i = 0; i < evaluator.Amount; i++)
            {
                expandedEvaluatorsList.Add(new QAtomEvaluator(evaluator.Atoms, evaluator.Type, 1));
            }


            return expandedEvaluatorsList;
        }

        public QEvaluationResult Eval(QAtom atom)
        {
            // A null atom is rejected whatever the type.
            if (atom == null)
                return QEvaluationResult.Rejected;
            
            // Matches use QAtom.Contains semantics: a pattern {level:5} matches an atom with
            // {level:5, mode:x}. A null or empty Atoms list never matches.
            bool isAtomFromMissionsList = atom.IsContainedIn(Atoms);

            switch (Type)
            {
                case QEvaluationType.OK:
                    return isAtomFromMissionsList ? QEvaluationResult.Accepted : QEvaluationResult.Rejected;
                case QEvaluationType.KO:
                    return isAtomFromMissionsList ? QEvaluationResult.Rejected : QEvaluationResult.Accepted;
                case QEvaluationType.IGNORE_OTHERS:
                    return isAtomFromMissionsList ? QEvaluationResult.Accepted : QEvaluationResult.Ignored;
                default:
                    return QEvaluationResult.Ignored;
            }
        }
    }
}
