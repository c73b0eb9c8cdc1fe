/*
 * Evaluates a quest as a state machine over an ordered list of atoms. A QState holds outgoing
 * QTransitions. Each transition runs its expanded evaluators in order over the atoms from a start
 * index, and once all of them accept, the destination state continues from where the transition
 * stopped. Results link into a chain of QStateResult objects that sum event counts along the path
 * and point to the deepest state reached, which gives progress and the index of the next unread
 * atom. States and transitions also precompute AcceptedAtoms, the atoms that they and their
 * descendants refer to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio.Quests
{
    public class QStateResult
    {
        public readonly QStateCompletion Completion;
        public readonly QState State;
        public readonly QTransitionResult FromTransitionResult;
        public readonly QTransitionResult ToTransitionResult;
        public readonly QStateResult NextStateResult;
        public readonly QStateResult LastResult;
        
        public readonly int MaxEvents;
        public readonly int NumEvents;
        
        /// <summary>
        /// Totals start from the next result's counts, then add this state's outgoing transition.
        /// Example: a next result at 2 of 3 events plus a to-transition with 2 evaluators that has
        /// seen 1 gives NumEvents 3 and MaxEvents 5.
        /// </summary>
        public QStateResult(QStateCompletion completion,
            QState state,
            QTransitionResult fromTransitionResult,
            QTransitionResult toTransitionResult,
            QStateResult nextStateResult)
        {
            Completion = completion;
            State = state;
            FromTransitionResult = fromTransitionResult;
            ToTransitionResult = toTransitionResult;
            NextStateResult = nextStateResult;
            // Follows the chain to its end, so every result in a chain shares the deepest one. A
            // result with no next result is its own last result.
            LastResult = nextStateResult == null ? this : nextStateResult.LastResult;

            MaxEvents = 0;
            NumEvents = 0;

            if (nextStateResult != null)
            {
                MaxEvents = nextStateResult.MaxEvents;
                NumEvents = nextStateResult.NumEvents;
            }

            if (toTransitionResult != null)
            {
                MaxEvents += toTransitionResult.Transition.GetMaxEvents();
                NumEvents += toTransitionResult.NumEvents;
            }
        }

        /// <summary>
        /// Index just past the last atom consumed at the deepest state. It uses that state's
        /// outgoing transition when it has one, otherwise the transition that entered it, and 0 for
        /// a root with neither.
        /// </summary>
        public int GetTopIndex()
        {
            return LastResult.ToTransitionResult == null
                ? LastResult.FromTransitionResult == null ? 0 : LastResult.FromTransitionResult.Index
                : LastResult.ToTransitionResult.Index;
        }
    }

    [CaseBehaviour(CaseBehaviourType.None)]
    public class QState : Hashable
    {
        [HashableField("uid", null, "Uid")] public readonly string Uid;

        [HashableField("transitions", null, "Transitions")]
        public readonly List<QTransition> Transitions;
        
        /// <summary>
        /// Set only by the constructor taking transitions and by FromHash, so an instance made with
        /// the parameterless constructor and never deserialized has null here.
        /// </summary>
        public List<QAtom> AcceptedAtoms { get; private set; }

        public QState()
        {
        }

        public QState(string uid,
            List<QTransition> transitions)
        {
            Uid = uid;
            Transitions = transitions != null ? transitions : new List<QTransition>();
            AcceptedAtoms = GetAcceptedAtoms();
        }
        
        public override void FromHash(Hashtable hash, bool dataOnly = false)
        {
            base.FromHash(hash, dataOnly);
            // Must run after base.FromHash, because it reads the Transitions that base.FromHash
            // fills.
            AcceptedAtoms = GetAcceptedAtoms();
        }
        
        private List<QAtom> GetAcceptedAtoms()
        {
            List<QAtom> atomsList = new List<QAtom>();

            if (Transitions != null && Transitions.Count > 0)
            {
                foreach (var transition in Transitions)
                {
                    // Skips atoms already gathered from earlier transitions, compared by Uid and
                    // identical metadata. Duplicates inside a single transition's list are kept,
                    // because atomsList only grows after FindAll finishes.
                    atomsList.AddRange(transition.AcceptedAtoms.FindAll(a => { return !a.IsContainedEqualIn(atomsList); }));
                }
            }

            return atomsList;
        }

        public QStateResult Eval(List<QAtom> listAtoms)
        {
            return Eval(listAtoms, null);
        }

        public QStateResult Eval(List<QAtom> listAtoms, QTransitionResult fromTransitionResult)
        {
            // Every outgoing transition starts reading where the incoming transition stopped. The
            // root starts at 0.
            int indexOffsetFromEvalLocation = fromTransitionResult != null ? fromTransitionResult.Index : 0;

            // A state with no transitions is final: it is Accepted at once and has no outgoing
            // transition to count.
            if (IsFinalState())
                return BuildResult(QStateCompletion.Accepted, fromTransitionResult, null);

            QStateResult lastValidResult = null;
            QTransitionResult lastToResult = null;

            // Transitions are tried in list order, each from the same start index. When one
            // accepts, the destination state runs from that transition's stop index. A conclusive
            // result deeper down ends the loop, while MoreAtomsRequired is kept and the next
            // transition is tried.
            foreach (var transition in Transitions)
            {
                lastToResult = transition.Eval(listAtoms, indexOffsetFromEvalLocation);

                switch (lastToResult.Completion)
                {
                    case QStateCompletion.Accepted:
                        lastValidResult = lastToResult.DestinationState.Eval(listAtoms, lastToResult);

                        if (lastValidResult.Completion != QStateCompletion.MoreAtomsRequired)
                            return BuildResult(lastValidResult, fromTransitionResult);

                        break;
                    case QStateCompletion.Rejected:
                        // One rejecting transition rejects the whole state at once, even if a
                        // later transition would have accepted.
                        return BuildResult(QStateCompletion.Rejected, fromTransitionResult, lastToResult);
                }
            }

            // Some transition got through but its subtree still needs atoms. The deeper partial
            // result from the last such transition is reported.
            if (lastValidResult != null)
            {
                return BuildResult(lastValidResult, fromTransitionResult);
            }

            // No transition got through, so progress reflects the last transition tried, not the
            // one that got furthest.
            return BuildResult(QStateCompletion.MoreAtomsRequired, fromTransitionResult, lastToResult);
        }

        private QStateResult BuildResult(QStateCompletion completion,
            QTransitionResult fromTransitionResult,
            QTransitionResult toTransitionResult)
        {
            return new QStateResult(completion, this, fromTransitionResult, toTransitionResult, null);
        }

        private QStateResult BuildResult(QStateResult nextStateResult, QTransitionResult fromTransitionResult)
        {
            // The transition that entered the next state becomes this result's outgoing
            // transition, which adds its counts to the next state's totals.
            return new QStateResult(nextStateResult.Completion,
                this,
                fromTransitionResult,
                nextStateResult.FromTransitionResult,
                nextStateResult);
        }

        private bool IsFinalState()
        {
            return Transitions.Count == 0;
        }
    }

    public class QTransitionResult
    {
        public readonly QStateCompletion Completion;
        public readonly QTransition Transition;
        public readonly QState DestinationState;
        public readonly int Index;
        public readonly int NumEvents;

        public QTransitionResult(QStateCompletion completion, QTransition transition, QState destinationState, int index, int numEvents)
        {
            Completion = completion;
            Transition = transition;
            DestinationState = destinationState;
            Index = index;
            NumEvents = numEvents;
        }
    }

    [CaseBehaviour(CaseBehaviourType.None)]
    public class QTransition : Hashable
    {
        [HashableField("blacklist", null, "Blacklist")]
        public readonly List<QAtom> Blacklist;

        [HashableField("evaluators", null, "Evaluators")]
        public readonly List<QAtomEvaluator> EvaluatorsCompressed;

        /// <summary>
        /// One evaluator per required event, in order. The constructor taking evaluators stores its
        /// list here unexpanded.
        /// </summary>
        public List<QAtomEvaluator> Evaluators { get; private set; }
        
        public List<QAtom> AcceptedAtoms { get; private set; }

        [HashableField("destination", null, "Destination")]
        public readonly QState Destination;

        public QTransition()
        {
        }

        public QTransition(List<QAtom> blackList, List<QAtomEvaluator> evaluators, QState destination)
        {
            Blacklist = blackList;
            Evaluators = evaluators != null ? evaluators : new List<QAtomEvaluator>();
            Destination = destination;
            AcceptedAtoms = GetAcceptedAtoms();
        }
        
        public override void FromHash(Hashtable hash, bool dataOnly = false)
        {
            base.FromHash(hash, dataOnly);
            // Expansion must come first, because GetAcceptedAtoms reads Evaluators.
            Evaluators = GetEvaluatorsExpanded();
            AcceptedAtoms = GetAcceptedAtoms();
        }

        private List<QAtomEvaluator> GetEvaluatorsExpanded()
        {
            List<QAtomEvaluator> evaluatorsExpanded = new List<QAtomEvaluator>();

            if (EvaluatorsCompressed != null && EvaluatorsCompressed.Count > 0)
            {
                foreach (var evaluator in EvaluatorsCompressed)
                {
                    evaluatorsExpanded.AddRange(QAtomEvaluator.Expand(evaluator));
                }
            }

            return evaluatorsExpanded;
        }

        private List<QAtom> GetAcceptedAtoms()
        {
            List<QAtom> atomsList = new List<QAtom>();

            if (Evaluators != null && Evaluators.Count > 0)
            {
                foreach (var evaluator in Evaluators)
                {
                    if (evaluator.Atoms != null && evaluator.Atoms.Count > 0)
                    {
                        // Atoms already gathered are skipped, compared by Uid and identical
                        // metadata. The Blacklist and destination atoms below are appended without
                        // that check.
                        atomsList.AddRange(evaluator.Atoms.FindAll(a => { return !a.IsContainedEqualIn(atomsList); }));
                    }
                }
            }

            if (Blacklist != null && Blacklist.Count > 0)
            {
                atomsList.AddRange(Blacklist);
            }

            if (Destination != null && Destination.AcceptedAtoms != null && Destination.AcceptedAtoms.Count > 0)
            {
                // The destination's list already includes its own transitions' atoms, so this
                // becomes the union over the whole reachable subtree.
                atomsList.AddRange(Destination.AcceptedAtoms);
            }

            return atomsList;
        }

        public int GetMaxEvents()
        {
            // The number of expanded evaluators: one deserialized evaluator with Amount 3 counts
            // as 3.
            return Evaluators.Count;
        }

        /// <summary>
        /// Gets the result of atoms evaluation on the transition.
        /// </summary>
        /// <param name="index">The index of the first atom to evaluate in the listAtoms</param>
        public QTransitionResult Eval(List<QAtom> listAtoms, int index)
        {
            int evalIndex = 0;
            int atomIndex = index;

            // Every loop pass consumes one atom. Accepted moves on to the next evaluator, and
            // Ignored skips the atom. Example: two expanded IGNORE_OTHERS evaluators for pattern
            // a, with atoms [a, c, a] from index 0, accept, ignore, then accept, which ends
            // Accepted with index 3 and 2 events.
            while (listAtoms.InRange(atomIndex) && Evaluators.InRange(evalIndex))
            {
                var atom = listAtoms[atomIndex++];

                // The blacklist is checked before the evaluator and uses the same pattern
                // matching. A null or empty blacklist never matches.
                if (atom.IsContainedIn(Blacklist))
                    return BuildResult(QStateCompletion.Rejected, null, atomIndex, 0);

                switch (Evaluators[evalIndex].Eval(atom))
                {
                    case QAtomEvaluator.QEvaluationResult.Accepted:
                        evalIndex++;
                        break;
                    case QAtomEvaluator.QEvaluationResult.Rejected:
                        // The index still points past the atom that failed, and the result records
                        // no events.
                        return BuildResult(QStateCompletion.Rejected, null, atomIndex, 0);
                }
            }

            // A transition with no evaluators accepts at once without consuming atoms. If the
            // atoms run out first, the result is MoreAtomsRequired with the count accepted so far.
            if (evalIndex >= GetMaxEvents())
                return BuildResult(QStateCompletion.Accepted, Destination, atomIndex, evalIndex);

            return BuildResult(QStateCompletion.MoreAtomsRequired, null, atomIndex, evalIndex);
        }

        private QTransitionResult BuildResult(QStateCompletion completion, QState destinationState, int index, int numEvents)
        {
            return new QTransitionResult(completion, this, destinationState, index, numEvents);
        }
    }

    /// <summary>
    /// Pairs a quest and its status with the state-machine result and the list of atoms kept as its
    /// progression. MissionNotificationData reads MaxEvents and NumEvents from StateResult.
    /// </summary>
    public class QuestResult
    {
        public readonly QuestStatus Status;
        public readonly Quest Quest;
        public readonly QStateResult StateResult;
        public readonly List<QAtom> Progression;

        public QuestResult(QuestStatus status, Quest quest, QStateResult stateResult, List<QAtom> progression)
        {
            Status = status;
            Quest = quest;
            StateResult = stateResult;
            Progression = progression;
        }
    }
}
