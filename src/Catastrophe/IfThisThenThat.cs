/*
 * Runs every registered rule once per frame, in list order, and fires a rule's action only when
 * its condition goes from false to true, not on every frame it stays true. Rules are keyed by id,
 * so adding a rule with an id already in use replaces the old rule. A RunOnce rule is dropped
 * after it fires for the first time.
 */
using System;
using System.Collections.Generic;
using Quavarel;

namespace Catastrophe
{
    /// <summary>
    /// Rules checked every frame: when a rule's condition becomes true its action runs, once or every time.
    /// </summary>
    public class IfThisThenThat : KoBaseMonoBehaviour
    {
        public enum RunMode
        {
            RunOnce,
            RunMany,
        }

        /// <summary>
        /// wasTrue holds the condition's result from the previous frame. It starts false, so a
        /// condition that is already true at its first check fires right away.
        /// </summary>
        protected class Rule
        {
            public string id;
            public Func<bool> condition;
            public Action action;
            public RunMode mode;
            public bool wasTrue;
        }

        protected List<Rule> mRules = new List<Rule>();

        /// <summary>Replaces every rule with this one.</summary>
        public void Set(string id, Func<bool> condition, Action action, RunMode mode)
        {
            mRules.Clear();
            Add(id, condition, action, mode);
        }

        /// <summary>Adds a rule (replacing the rule of the same id).</summary>
        public void Add(string id, Func<bool> condition, Action action, RunMode mode)
        {
            // The replacing rule starts with wasTrue false, so if its condition already holds it
            // fires on the next Update.
            mRules.RemoveAll(rule => rule.id == id);
            mRules.Add(new Rule { id = id, condition = condition, action = action, mode = mode });
        }

        protected void Update()
        {
            for (int i = 0; i < mRules.Count; i++)
            {
                Rule rule = mRules[i];
                bool isTrue = rule.condition();
                if (isTrue && !rule.wasTrue)
                {
                    rule.action();
                    if (rule.mode == RunMode.RunOnce)
                    {
                        // The action may have called Set or Add and changed the list, so the rule
                        // is looked up again instead of being removed at i. If it now sits at or
                        // before i, i steps back so the next rule is not skipped. If the rule is
                        // already gone, nothing is removed.
                        int index = mRules.IndexOf(rule);
                        if (index >= 0)
                        {
                            mRules.RemoveAt(index);
                            if (index <= i) i--;
                        }
                        // The removed rule needs no wasTrue update.
                        continue;
                    }
                }
                // For a RunMany rule this means it fires again only after its condition has been
                // false for at least one frame.
                rule.wasTrue = isTrue;
            }
        }
    }
}
