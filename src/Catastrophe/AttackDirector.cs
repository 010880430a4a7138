/*
 * Paces attacks for a set of registered tickers through a lazily created static instance. AddCat
 * and RemoveCat register and unregister tickers. Update, called with the frame's delta, counts
 * down a timer; when the timer expires, the first eligible ticker attacks and then moves to the
 * back of the list, so attacks rotate among the tickers.
 */
using System;
using System.Collections.Generic;

namespace Catastrophe
{
    class AttackDirector : IDisposable
    {
        static AttackDirector _instance;
        List<Ticker> tickers;

        /// <summary>
        /// Seconds left until the next attack. It starts at 0, so the first update with attacks
        /// enabled and a positive delta triggers one immediately.
        /// </summary>
        float time;

        AttackDirector()
        {
            tickers = new List<Ticker>();
        }

        /// <summary>
        /// Only AddCat and RemoveCat go through this, so those calls create the instance on demand.
        /// </summary>
        static AttackDirector Get
        {
            get
            {
                if ( _instance == null )
                {
                    _instance = new AttackDirector();
                }

                return _instance;
            }
        }

        public static void Dump()
        {
            if ( _instance != null )
            {
                _instance.Dispose();
            }

            _instance = null;
        }

        public static void AddCat( Ticker cat )
        {
            Get.InternalAddCat( cat );
        }

        public static void RemoveCat( Ticker cat )
        {
            Get.InternalRemoveCat( cat );
        }

        /// <summary>
        /// Deliberately skips Get, so updating before any ticker has been added does nothing and
        /// creates no instance.
        /// </summary>
        public static void Update( float deltaTime, bool performAttacks )
        {
            if ( _instance != null )
            {
                _instance.InternalUpdate( deltaTime, performAttacks );
            }
        }

        public void Dispose()
        {
            if ( tickers != null )
            {
                tickers.Clear();
                tickers = null;
            }
        }

        #region Private
        public void InternalUpdate( float deltaTime, bool performAttacks )
        {
            if ( performAttacks )
            {
                time -= deltaTime;

                if ( time < 0 )
                {
                    // every 3 seconds cause an attack to happen. But also ramp the attack
                    // frequency as the number of cats increase. So if only one cat, 
                    // perform an attack every three seconds. However, if there are 10 cats,
                    // perform an attack every 0.3 seconds. 

                    time = 3.0f / tickers.Count;

                    TriggerNextAnim();
                }
            }
        }

        /// <summary>
        /// Gives the attack to the first ticker in list order that is eligible. If none is
        /// eligible, nothing happens until the timer next expires.
        /// </summary>
        void TriggerNextAnim()
        {
            for ( int i = 0; i < tickers.Count; ++i )
            {
                if ( tickers[i].EligibleForNormalAttack() )
                {
                    tickers[i].PerformAttack();

                    // rotate the attack.
                    tickers.Add( tickers[i] );
                    // Add appends a second reference to the same ticker, so index i still holds
                    // the original and RemoveAt(i) removes it. For example, [A, B, C] with B
                    // attacking becomes [A, C, B]. The break stops the loop right after the list
                    // changes.
                    tickers.RemoveAt( i );
                    break;
                }
            }
        }

        void InternalAddCat( Ticker cat )
        {
            tickers.Add( cat );
        }

        void InternalRemoveCat( Ticker cat )
        {
            tickers.Remove( cat );

            // Removing the last ticker drops the instance without calling Dispose. The next AddCat
            // then builds a fresh one whose timer starts at 0.
            if ( tickers.Count == 0 )
            {
                _instance = null;
            }
        }
        #endregion // Private
    }
}
