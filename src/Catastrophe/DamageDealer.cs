/*
 * Splits an action's damage across the hit moments of its animation and forwards each hit to an
 * IDamager. SetDamageProfile records the damage for an action and starts its timeline. Update
 * advances the clock and calls Trigger for each trigger time passed, in list order, until the last
 * one ends the action. Trigger divides the damage between hits by the multi weight and reduces it
 * by the trample drop-off for the current enemy index. An action with no trigger times is dealt in
 * a single hit when its profile is set.
 */
using System;
using System.Collections.Generic;

namespace Catastrophe
{
    public class DamageDealer : ITriggerDamage
    {
        IDamager mTicker;

        Dictionary<ActionID, double> mActionDamage;
        Dictionary<ActionID, List<float>> mActionTriggerTimes;
        List<float> mTimeTriggers;
        int mNextTriggerIndex;
        ActionID mCurrActionID;
        /// <summary>
        /// Shared across all dealers, so the no-trigger warning appears once per cat name across
        /// every dealer.
        /// </summary>
        static HashSet<string> mCatsAlreadyReported = new HashSet<string>();

        /// <summary>
        /// Share of a multi-hit action's damage given to the first hit, clamped to 0..1; 0 means an
        /// even split.
        /// </summary>
        float mMultiWeight;
        double mTrampleDropOffScaler;
        /// <summary>
        /// mTrampleDropOffScaler raised to the power EnemyIndex, recomputed whenever EnemyIndex is
        /// set.
        /// </summary>
        double mCombinedTrampleDropOffScaler;
        int mEnemyIndex;
        float mTime = 0;
        /// <summary>
        /// Set after the first no-trigger report, so each dealer logs it at most once, whether from
        /// SetDamageProfile or Update.
        /// </summary>
        bool mHasReportedNoTimeTriggers = false;

        internal DamageDealer(IDamager ticker, float multiWeight = 0f)
        {
            mTicker = ticker;
            mActionDamage = new Dictionary<ActionID, double>();
            mMultiWeight = Math.Min(1f, Math.Max(0f, multiWeight));
            mTrampleDropOffScaler = 0;
            // Setting EnemyIndex after the scaler makes the combined scaler 1.
            EnemyIndex = 0;
            mActionTriggerTimes = new Dictionary<ActionID, List<float>>();
            mHasReportedNoTimeTriggers = false;
        }

        /// <summary>
        /// Recomputes the combined drop-off by repeated multiplication: scaler 0.5 with index 3
        /// gives 0.125, and index 0 gives 1. A scaler of 0 gives 0 for any index above 0, which
        /// Trigger turns into a zero-damage attack.
        /// </summary>
        public int EnemyIndex
        {
            get
            {
                return mEnemyIndex;
            }
            set
            {
                mEnemyIndex = value;
                mCombinedTrampleDropOffScaler = 1.0;
                for (int i = 0; i < mEnemyIndex; i++)
                {
                    mCombinedTrampleDropOffScaler *= mTrampleDropOffScaler;
                }
            }
        }

        /// <summary>
        /// Starts a new action: resets time, hit index and enemy index, and stores the action's
        /// damage, replacing any earlier entry. When the action has no trigger times, the full
        /// amount is dealt at once; the action stays current, so Update may also report the absent
        /// times.
        /// </summary>
        public void SetDamageProfile(ActionID action, double amount, double trampleDropOffScaler, String catName, bool animsAreReady)
        {
            mActionDamage[action] = amount;
            mTrampleDropOffScaler = trampleDropOffScaler;
            EnemyIndex = 0;
            mTime = 0;
            mCurrActionID = action;

            if (!mActionTriggerTimes.TryGetValue(mCurrActionID, out mTimeTriggers) || mTimeTriggers.Count == 0)
            {
                if (animsAreReady && !mHasReportedNoTimeTriggers)
                {
                    mHasReportedNoTimeTriggers = true;
                    if (!mCatsAlreadyReported.Contains(catName))
                    {
                        mCatsAlreadyReported.Add(catName);
                        Logger.Warning(string.Format("'{0}' has no timer triggers for action '{1}'", catName, mCurrActionID));
                    }
                }
                // hit once if this action has no trigger timings
                mTicker.DamageAction(action, amount, 0);
            }

            mNextTriggerIndex = 0;
        }

        public void CancelDamageFromAction(ActionID actionID)
        {
            mActionDamage.Remove(actionID);
        }

        /// <summary>
        /// Only actions with stored damage are dealt, and hit 0 resets the enemy index. With weight
        /// 0, several hits split the damage evenly. With weight 0.4, 100 damage and 4 hits, hit 0
        /// deals 40 and hits 1 to 3 deal 20 each. Drop-off applies only to multi-hit actions.
        /// </summary>
        public void Trigger(ActionID actionID, int triggerIndex, int numTriggers)
        {
            double damage;
            if (mActionDamage.TryGetValue(actionID, out damage))
            {
                if (triggerIndex == 0)
                {
                    EnemyIndex = 0;
                }
                if (numTriggers > 1)
                {
                    if (mMultiWeight == 0.0f)
                    {
                        // divvy damage
                        damage = damage / numTriggers;
                    }
                    else
                    {
                        if (triggerIndex == 0)
                        {
                            damage = damage * mMultiWeight;
                        }
                        else
                        {
                            // (1-m)*dmg / numTriggers-1
                            damage = damage * (1.0f - mMultiWeight) / (numTriggers - 1);
                        }
                    }

                    damage *= mCombinedTrampleDropOffScaler;
                }

                if (triggerIndex == 0)
                {
                    // Only the first hit of a crit or super crit reports a first strike.
                    if (actionID == ActionID.Crit || actionID == ActionID.SuperCrit)
                    {
                        mTicker.FirstStrikeOccurred();
                    }
                }

                // A fully dropped-off hit is reported as a zero-damage attack instead of the
                // action passed in.
                if (mCombinedTrampleDropOffScaler == 0.0)
                {
                    actionID = ActionID.ZeroDamageAttack;
                }

                mTicker.SetLastActionTriggered(actionID);
                mTicker.DamageAction(actionID, damage, triggerIndex);
            }
        }

        //this is used for "not on timer" attack actions
        public void DealAllDamage(ActionID actionID)
        {
            double damage;
            if (mActionDamage.TryGetValue(actionID, out damage))
            {
                mTicker.SetLastActionTriggered(actionID);
                mTicker.DamageAction(actionID, damage, 0);
            }
        }

        /// <summary>
        /// A null list leaves the stored timings untouched. For the current action, however, it
        /// clears the live list, so Update treats the action as having no triggers.
        /// </summary>
        public void SetTriggerTimings(ActionID actionID, List<float> triggerTimings)
        {
            if (triggerTimings != null)
            {
                mActionTriggerTimes[actionID] = triggerTimings;
            }

            if (mCurrActionID == actionID)
            {
                mTimeTriggers = triggerTimings;
            }
        }

        public bool HasTriggerTimings(ActionID actionID)
        {
            List<float> triggerTimings = null;
            bool hasTriggerTimings = false;

            if (mActionTriggerTimes.TryGetValue(actionID, out triggerTimings))
            {
                hasTriggerTimings = triggerTimings.Count > 0;
            }

            return hasTriggerTimings;
        }

        public void Clear()
        {
            mCurrActionID = ActionID.None;
        }

        /// <summary>
        /// Trigger times count from the start of the action, and several can fire in one frame:
        /// with times 0.2 and 0.5, a 0.6 step fires both and ends the action. Each time is compared
        /// only after the one before it has fired.
        /// </summary>
        public void Update(float deltaTime)
        {
            if (mCurrActionID != ActionID.None)
            {
                mTime += deltaTime;
                if (mTimeTriggers == null || mTimeTriggers.Count == 0)
                {
                    if (!mHasReportedNoTimeTriggers)
                    {
                        mHasReportedNoTimeTriggers = true;
                        Logger.Error(string.Format("'{0}' has no time triggers", mCurrActionID));
                    }
                }
                else
                {
                    while (mTime >= mTimeTriggers[mNextTriggerIndex])
                    {
                        Trigger(mCurrActionID, mNextTriggerIndex, mTimeTriggers.Count);
                        if (++mNextTriggerIndex >= mTimeTriggers.Count)
                        {
                            mCurrActionID = ActionID.None;
                            break;
                        }
                    }
                }
            }
        }
    }
}
