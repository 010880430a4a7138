/*
 * Declares a serializable gold record for one quest location, and a lazily created logger whose
 * age, add, save, load and output methods have empty bodies, so calls to them have no effect.
 */
using Catastrophe;
using CatGame.Modules;
using QuavarelEditor;
using System;
using UnityEngine;

namespace Catastrophe
{
    [System.Serializable]
    public class GoldRecord
    {
        public int location;
        public double gold;
        public int numEnemies;
        public float seconds;
        public double catDPS;
        public string questID;
        public string dateTime;
        public float roundMinutesPlayed;

        /// <summary>
        /// Starts with zero enemies and zero seconds; gold, DPS and the other fields keep their
        /// defaults.
        /// </summary>
        public GoldRecord(string questID, int location)
        {
            this.questID = questID;
            this.location = location;

            numEnemies = 0;
            seconds = 0;
        }

        /// <summary>
        /// Hashes the quest ID joined with the location as text: quest q1 with location 12 hashes
        /// the string q112.
        /// </summary>
        public static int CreateID(string questID, int location)
        {
            return (questID + location).GetHashCode();
        }
    }

    public class DebugGoldLogger
    {
        static DebugGoldLogger _instance;

        public DebugGoldLogger()
        {
        }

        /// <summary>
        /// Creates the instance on first access and returns the same one afterwards.
        /// </summary>
        public static DebugGoldLogger Get
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DebugGoldLogger();
                }

                return _instance;
            }
        }

        public void AgeLocation(string questID, int location, float seconds)
        {
        }

        public void Add(string questID, int location, double gold, double catDPS, float roundMinutesPlayed)
        {
        }

        public void Save(string questID, int location)
        {

        }

        public void Load(string questID, int location)
        {

        }

        public void OutputRecord(string questID, int location)
        {
        }
    }
}
