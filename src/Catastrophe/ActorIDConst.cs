/*
 * Central lookup for actor IDs. It treats cats as the integer IDs 1 through NUM_CATS, keeps a
 * lazily built table of excluded ID ranges, and offers helpers that pick, walk and list only the
 * cats outside those ranges. IsCatExcluded is the single gate: GetNextCat, ChooseRandomCat and
 * CreateCatList each keep trying candidate IDs until it returns false, and NumExcludedCats and
 * NumUsableCats report counts taken from the same table. The table is shared static state built on
 * first use, so every path that reads it calls InitExcludedCats first. GetNiceName maps cat and
 * enemy IDs to display strings, and ConstructEnemyList returns a fresh list of enemy IDs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Catastrophe
{

    public static class ActorIDConst
    {
        public const int MAX_CATS_ON_SCREEN	    =	24;
        public const ActorID FIRST_CAT		    =	ActorID.Cat0001;
        public const ActorID LAST_CAT			=	ActorID.Cat0805;
        /// <summary>
        /// GetNextCat uses this as the modulus for wrapping, and ChooseRandomCat uses it as the
        /// size of its draw, so it acts as the highest cat ID.
        /// </summary>
        public const int NUM_CATS				=	805;
        /// <summary>
        /// Each entry is an inclusive {first, last} pair of cat IDs. The list stays null until
        /// InitExcludedCats builds it.
        /// </summary>
        private static List<int[]> excludedCats = null; // list of cats (ranges of IDs) to exclude from the cat director	

        /// <summary>
        /// Holds the total number of IDs covered by excludedCats. It is only filled in by
        /// InitExcludedCats, and reads 0 before that runs, which is why the property goes through
        /// the initializer instead of reading the field directly.
        /// </summary>
        static int numExcludedCats;
        public static int NumExcludedCats
        {
            get { InitExcludedCats(); return numExcludedCats; }
        }
        public static int NumUsableCats
        {
            // With the current table this is 805 - 693 = 112.
            get { return NUM_CATS - NumExcludedCats; }
        }

        /// <summary>
        /// Builds the range table and its total once. Every later call sees a non-null list and
        /// returns at once, so callers can invoke it freely before any lookup.
        /// </summary>
        private static void InitExcludedCats()
        {
            if (excludedCats == null)
            {
                // Ranges must keep first <= last and must not overlap each other. The total below
                // adds each range's width, so an overlap would be counted twice and NumUsableCats
                // would come out too low.
                excludedCats = new List<int[]>();

                // build the excluded cat list

                excludedCats.Add(new int[] { 1, 1 });		// Bandit
                excludedCats.Add(new int[] { 9, 9 });		// bomb
                excludedCats.Add(new int[] { 52, 52 });		// cop cat
                excludedCats.Add(new int[] { 55, 56 });		// rollerskate is broken due to anims, cartoon has 3 missing anims
                excludedCats.Add(new int[] { 66, 69 });		// broken due to missing model assets
                excludedCats.Add(new int[] { 72, 72 });		// Chief
                excludedCats.Add(new int[] { 74, 78 });		// Revolutionary, Cactus, Punky, Soldier, Admiral
                excludedCats.Add(new int[] { 80, 80 });		// pirate ship cat
                excludedCats.Add(new int[] { 82, 83 });		// Sushi Chef & Naruto
                excludedCats.Add(new int[] { 84, 199 });	// not done yet
                excludedCats.Add(new int[] { 209, 299 });   // not done yet
                excludedCats.Add(new int[] { 300, 300 });	// Hel		
                excludedCats.Add(new int[] { 301, 301 });	// Loki		
                excludedCats.Add(new int[] { 302, 302 });	// Mani		
                excludedCats.Add(new int[] { 306, 306 });	// Mimir		
                excludedCats.Add(new int[] { 309, 309 });	// Bragi		
                excludedCats.Add(new int[] { 310, 310 });	// Sif		
                excludedCats.Add(new int[] { 312, 312 });	// Niord		
                excludedCats.Add(new int[] { 314, 314 });	// Freyr		
                excludedCats.Add(new int[] { 317, 400 });	// Rest of Norse		
                excludedCats.Add(new int[] { 405, 499 });   // not done yet
                excludedCats.Add(new int[] { 509, 599 });	// More Duffs		
                excludedCats.Add(new int[] { 604, 699 });	// not done yet
                excludedCats.Add(new int[] { 706, 799 });   // not done yet

                numExcludedCats = 0;
                for (int idx = 0; idx < excludedCats.Count; idx++)
                {
                    // Each pair adds its inclusive width. For example, {55, 56} adds 1 + 1 = 2 and
                    // {84, 199} adds 1 + 115 = 116. The whole table sums to 693.
                    numExcludedCats += 1 + (excludedCats[idx][1] - excludedCats[idx][0]);
                }
            }
        }

        /// <summary>
        /// Returns a new list on every call, so callers may reorder or trim it without affecting
        /// others. It holds 56 enemy IDs. GetNiceName also names EnemyDog15, EnemyBird3,
        /// EnemyReptile7 and EnemyBear1, which this list does not include.
        /// </summary>
        public static List<ActorID> ConstructEnemyList()
        {
            // put together the list of all enemies in the game
            List<ActorID> list = new List<ActorID>()
            { 	ActorID.EnemyDog1,
			    ActorID.EnemyDog2,
			    ActorID.EnemyDog3,
			    ActorID.EnemyDog4,
			    ActorID.EnemyDog5,
			    ActorID.EnemyDog6,
			    ActorID.EnemyDog7,
			    ActorID.EnemyDog8,
			    ActorID.EnemyDog9,
			    ActorID.EnemyDog10,
			    ActorID.EnemyDog11,
			    ActorID.EnemyDog12,
			    ActorID.EnemyDog13,
			    ActorID.EnemyDog14,
			    ActorID.EnemyDog16,
			    ActorID.EnemyDog17,
			    ActorID.EnemyRat1,
			    ActorID.EnemyRat2,
			    ActorID.EnemyRat3,
			    ActorID.EnemyRat4,
			    ActorID.EnemyRat5,
			    ActorID.EnemyRat6,
			    ActorID.EnemyRat7,
			    ActorID.EnemyRat8,
			    ActorID.EnemyRat9,
			    ActorID.EnemyBird1,
			    ActorID.EnemyBird2,
			    ActorID.EnemyBird4,
			    ActorID.EnemyBird5,
			    ActorID.EnemyBird6,
			    ActorID.EnemyBird7,
			    ActorID.EnemyBird8,
			    ActorID.EnemyBird9,
			    ActorID.EnemyReptile1,
			    ActorID.EnemyReptile2,
			    ActorID.EnemyReptile3,
			    ActorID.EnemyReptile4,
			    ActorID.EnemyReptile5,
			    ActorID.EnemyReptile6,
			    ActorID.EnemyReptile8,
			    ActorID.EnemyMouse1,
			    ActorID.EnemyMouse2,
			    ActorID.EnemyMouse3,
			    ActorID.EnemyMouse4,
			    ActorID.EnemyCoon1,
			    ActorID.EnemyCoon2,
			    ActorID.EnemyCoon3,
			    ActorID.EnemyCoon4,
			    ActorID.EnemyCoon5,
			    ActorID.EnemyCoon6,
			    ActorID.EnemyCoon7,
			    ActorID.EnemyCoon8,
			    ActorID.EnemyCoon9,
			    ActorID.EnemyCoon10,
			    ActorID.EnemyCoon11,
			    ActorID.EnemyDino1 
            };
            return list;
        }

        /// <summary>
        /// Linear scan over the range table. Any int is accepted: values outside every range, such
        /// as 0 or 900, simply return false.
        /// </summary>
        public static bool IsCatExcluded(int actorID)
        {
            bool result = false;

            // The table may still be null on the first call from any caller, so it has to be built
            // before the loop touches it.
            InitExcludedCats();
            for (int idx = 0; idx < excludedCats.Count; idx++)
            {
                // Both bounds are inclusive. For example, 150 falls in {84, 199} and returns true,
                // while 200 matches no range and returns false.
                if (actorID >= excludedCats[idx][0] && actorID <= excludedCats[idx][1])
                {
                    result = true;
                    break;
                }
            }

            return result;
        }
        /// <summary>
        /// Returns the next usable cat after catID in ascending order, wrapping from NUM_CATS back
        /// to 1 and skipping every excluded ID.
        /// </summary>
        public static ActorID GetNextCat(ActorID catID)
        {
            // An out-of-range input such as ActorID.Null or an enemy ID restarts at Cat0001
            // instead of advancing. The skip loop below still applies, so Cat0001 (which is
            // excluded) becomes Cat0002.
            if ((int)catID > NUM_CATS || (int)catID < 1)
            {
                catID = ActorID.Cat0001;
            }
            else
            {
                // This reduces to 1 + (id % NUM_CATS). For example, 83 becomes 84, and 805 becomes
                // 1 + 805 % 805 = 1.
                catID = (ActorID)(1 + (((int)catID - 1) + 1) % NUM_CATS);
            }

            // This uses the same wrap step. Starting from 83, it walks 84 through 199 and returns
            // 200. The loop only ends because at least one ID in 1..NUM_CATS is outside the table;
            // excluding every ID would make it spin forever.
            while (IsCatExcluded((int)catID))
            {
                catID = (ActorID)(1 + (((int)catID - 1) + 1) % NUM_CATS);
            }

            return catID;
        }

        /// <summary>
        /// Returns a display string for a cat or enemy ID. Every cat that GetNextCat,
        /// ChooseRandomCat or CreateCatList can return has a case here. Names are not unique (for
        /// example, EnemyDog1 and EnemyDog2 share one), so they cannot serve as keys.
        /// </summary>
        public static string GetNiceName(ActorID id)
        {
            switch (id)
            {
                case ActorID.Null: return "Null";
                case ActorID.Cat0001: return "bandit";
                case ActorID.Cat0002: return "gatlin";
                case ActorID.Cat0003: return "warrior";
                case ActorID.Cat0004: return "hammer";
                case ActorID.Cat0005: return "roman";
                case ActorID.Cat0006: return "astro";
                case ActorID.Cat0007: return "spy";
                case ActorID.Cat0008: return "bee";
                case ActorID.Cat0009: return "bomb";
                case ActorID.Cat0010: return "boxer";
                case ActorID.Cat0011: return "caveman";
                case ActorID.Cat0012: return "dark wizard";
                case ActorID.Cat0013: return "demon";
                case ActorID.Cat0014: return "devil";
                case ActorID.Cat0015: return "dragon";
                case ActorID.Cat0016: return "helicplane";
                case ActorID.Cat0017: return "super";
                case ActorID.Cat0018: return "molton";
                case ActorID.Cat0019: return "pirate";
                case ActorID.Cat0020: return "robinhood";
                case ActorID.Cat0021: return "samurai";
                case ActorID.Cat0022: return "shock";
                case ActorID.Cat0023: return "vampire";
                case ActorID.Cat0024: return "blue warrior";
                case ActorID.Cat0025: return "witch";
                case ActorID.Cat0026: return "helmut";
                case ActorID.Cat0027: return "angel";
                case ActorID.Cat0028: return "sky doll";
                case ActorID.Cat0029: return "hummingbird";
                case ActorID.Cat0030: return "water";
                case ActorID.Cat0031: return "3rd eye";
                case ActorID.Cat0032: return "ninja";
                case ActorID.Cat0033: return "cathulhu";
                case ActorID.Cat0034: return "space";
                case ActorID.Cat0035: return "viking";
                case ActorID.Cat0036: return "swamp";
                case ActorID.Cat0037: return "kamikaze";
                case ActorID.Cat0038: return "djin";
                case ActorID.Cat0039: return "rhino";
                case ActorID.Cat0040: return "bird rider";
                case ActorID.Cat0041: return "winged";
                case ActorID.Cat0042: return "zeus";
                case ActorID.Cat0043: return "chainsaw";
                case ActorID.Cat0044: return "jet";
                case ActorID.Cat0045: return "boxer2";
                case ActorID.Cat0046: return "black";
                case ActorID.Cat0047: return "fallout";
                case ActorID.Cat0048: return "kill bill";
                case ActorID.Cat0049: return "magic wand";
                case ActorID.Cat0050: return "soldier";
                case ActorID.Cat0051: return "swamp bog";
                case ActorID.Cat0052: return "cop cat";
                case ActorID.Cat0053: return "Sonic";
                case ActorID.Cat0054: return "Scientist";
                case ActorID.Cat0055: return "rollerskate";
                case ActorID.Cat0057: return "Octopussie";
                case ActorID.Cat0058: return "Mindflayer";
                case ActorID.Cat0059: return "Magician";
                case ActorID.Cat0060: return "Monster";
                case ActorID.Cat0061: return "energy";
                case ActorID.Cat0062: return "Modok";
                case ActorID.Cat0063: return "FloatingBody";
                case ActorID.Cat0064: return "mind bender";
                case ActorID.Cat0065: return "Tribal";
                case ActorID.Cat0066: return "mysterious";
                case ActorID.Cat0068: return "dragonball";
                case ActorID.Cat0070: return "Kungfoo";
                case ActorID.Cat0071: return "Lucifer";
                case ActorID.Cat0073: return "Cyclops";
                case ActorID.Cat0079: return "RocketLauncher";
                case ActorID.Cat0081: return "CrazyKid";
                case ActorID.Cat0083: return "Naruto";
                case ActorID.Cat0200: return "Jason";
                case ActorID.Cat0201: return "Franken";
                case ActorID.Cat0202: return "Ghost";
                case ActorID.Cat0203: return "Elvira";
                case ActorID.Cat0204: return "TeenWolf";
                case ActorID.Cat0205: return "HeadlessHorseman";
                case ActorID.Cat0206: return "PumpkinHead";
                case ActorID.Cat0207: return "Pinhead";
                case ActorID.Cat0208: return "Freddy";
                case ActorID.Cat0300: return "NorseHel";
                case ActorID.Cat0301: return "NorseLoki";
                case ActorID.Cat0302: return "NorseMani";
                case ActorID.Cat0303: return "NorseSol";
                case ActorID.Cat0304: return "NorseSkadi";
                case ActorID.Cat0305: return "NorseTyr";
                case ActorID.Cat0306: return "NorseMimir";
                case ActorID.Cat0307: return "NorseFreya";
                case ActorID.Cat0308: return "NorseThor";
                case ActorID.Cat0309: return "NorseBragi";
                case ActorID.Cat0310: return "NorseSif";
                case ActorID.Cat0311: return "NorseBaldur";
                case ActorID.Cat0312: return "NorseNjord";
                case ActorID.Cat0313: return "NorseFrigg";
                case ActorID.Cat0314: return "NorseFreyr";
                case ActorID.Cat0315: return "NorseHeimdall";
                case ActorID.Cat0316: return "NorseOdin";
                case ActorID.Cat0401: return "Media1";
                case ActorID.Cat0402: return "Media2";
                case ActorID.Cat0403: return "Media3";
                case ActorID.Cat0404: return "Media4";
                case ActorID.Cat0500: return "AttackHulk";
                case ActorID.Cat0501: return "AttackAmazon";
                case ActorID.Cat0502: return "AttackRobot";
                case ActorID.Cat0503: return "SupportCheerleader";
                case ActorID.Cat0504: return "SupportChemist";
                case ActorID.Cat0505: return "SupportDoctor";
                case ActorID.Cat0506: return "RichLadyCat1";
                case ActorID.Cat0507: return "EconomyCashWagon";
                case ActorID.Cat0508: return "EconomyDollarBills";
                case ActorID.Cat0600: return "Turkitten";
                case ActorID.Cat0601: return "Thanksgiving Gun";
                case ActorID.Cat0602: return "Settler";
                case ActorID.Cat0603: return "Turkey Rider";
                case ActorID.Cat0700: return "PresentCat";
                case ActorID.Cat0701: return "Elf";
                case ActorID.Cat0702: return "Frosty";
                case ActorID.Cat0703: return "Mrs Claus";
                case ActorID.Cat0704: return "Reindeer";
                case ActorID.Cat0705: return "Santa";
                case ActorID.Cat0800: return "Bombsuit";
                case ActorID.Cat0801: return "Bow cat";
                case ActorID.Cat0802: return "Bullet cat";
                case ActorID.Cat0803: return "grenade cat";
                case ActorID.Cat0804: return "knife cat";
                case ActorID.Cat0805: return "missile";
                case ActorID.EnemyDog1: return "soul dog";
                case ActorID.EnemyDog2: return "soul dog";
                case ActorID.EnemyDog3: return "bull dog";
                case ActorID.EnemyDog4: return "C4palameranian";
                case ActorID.EnemyDog5: return "knight dog";
                case ActorID.EnemyDog6: return "thug dog";
                case ActorID.EnemyDog7: return "mummy dog";
                case ActorID.EnemyDog8: return "thief dog";
                case ActorID.EnemyDog9: return "rogue knight";
                case ActorID.EnemyDog10: return "brute dog";
                case ActorID.EnemyDog11: return "king dog";
                case ActorID.EnemyDog12: return "power poodle";
                case ActorID.EnemyDog13: return "viking";
                case ActorID.EnemyDog14: return "warrior dog";
                case ActorID.EnemyDog15: return "3 head dog";
                case ActorID.EnemyDog16: return "dog commander";
                case ActorID.EnemyDog17: return "dark dog";
                case ActorID.EnemyRat1: return "hat rat";
                case ActorID.EnemyRat2: return "hammer rat";
                case ActorID.EnemyRat3: return "bomb rat";
                case ActorID.EnemyRat4: return "skipping rat";
                case ActorID.EnemyRat5: return "godzilla rat";
                case ActorID.EnemyRat6: return "rich rat";
                case ActorID.EnemyRat7: return "willy rat";
                case ActorID.EnemyRat8: return "arabian rat";
                case ActorID.EnemyRat9: return "cray wizard rat";
                case ActorID.EnemyBird1: return "creepy bird";
                case ActorID.EnemyBird2: return "western eagle";
                case ActorID.EnemyBird3: return "toxic goose";
                case ActorID.EnemyBird4: return "tweeter bird";
                case ActorID.EnemyBird5: return "hungry parrot";
                case ActorID.EnemyBird6: return "colonel";
                case ActorID.EnemyBird7: return "bird warrior";
                case ActorID.EnemyBird8: return "ninja";
                case ActorID.EnemyBird9: return "griffon king";
                case ActorID.EnemyReptile1: return "reptile hammer";
                case ActorID.EnemyReptile2: return "gold croc";
                case ActorID.EnemyReptile3: return "mad lizard";
                case ActorID.EnemyReptile4: return "space kemodo";
                case ActorID.EnemyReptile5: return "destro croc";
                case ActorID.EnemyReptile6: return "cobra queen";
                case ActorID.EnemyReptile7: return "triceratops king";
                case ActorID.EnemyReptile8: return "assassin lizard";
                case ActorID.EnemyBear1: return "yogi";
                case ActorID.EnemyMouse1: return "mouse";
                case ActorID.EnemyMouse2: return "sable";
                case ActorID.EnemyMouse3: return "baro";
                case ActorID.EnemyMouse4: return "mad mouse";
                case ActorID.EnemyCoon1: return "franken coon";
                case ActorID.EnemyCoon2: return "tuby raccoon";
                case ActorID.EnemyCoon3: return "IT Coon";
                case ActorID.EnemyCoon4: return "Mastermind";
                case ActorID.EnemyCoon5: return "wizard";
                case ActorID.EnemyCoon6: return "lazy pirate";
                case ActorID.EnemyCoon7: return "winter racoon";
                case ActorID.EnemyCoon8: return "t-rex coon";
                case ActorID.EnemyCoon9: return "drunk coon";
                case ActorID.EnemyCoon10: return "astro coon";
                case ActorID.EnemyCoon11: return "knight coon";
                case ActorID.EnemyDino1: return "pillbury dino";
                default:
                    {
                        // Any ID without a case lands here, including excluded cat numbers such as
                        // 56 or 84 and any enemy or other ID not listed above.
                        throw new System.NotImplementedException("unknown case " + id);
                    }
            }
        }

        /// <summary>
        /// Rejection sampling: it draws uniformly over all cat IDs and retries until the draw is
        /// not excluded. Each of the 112 usable cats is therefore equally likely, at about 805 /
        /// 112 ≈ 7.2 draws per call on average.
        /// </summary>
        public static ActorID ChooseRandomCat()
        {
            // UnityEngine.Random.Range with int arguments excludes its maximum, so this yields
            // 0..804, and adding 1 maps it onto 1..805.
            ActorID cat = (ActorID)(1 + UnityEngine.Random.Range(0, ActorIDConst.NUM_CATS));
            while (IsCatExcluded((int)cat))
            {
                cat = (ActorID)(1 + UnityEngine.Random.Range(0, ActorIDConst.NUM_CATS));
            }
            return cat;
        }

        /// <summary>
        /// Lists every usable cat exactly once in ascending ID order, by walking GetNextCat from
        /// the lowest usable cat until it wraps back around.
        /// </summary>
        public static List<ActorID> CreateCatList()
        {
            List<ActorID> cats = new List<ActorID>();
            ActorID lastCat = ActorID.Cat0001;
            // Cat0001 is excluded, so this advances once to Cat0002, which becomes the starting
            // point.
            while (IsCatExcluded((int)lastCat))
            {
                lastCat = GetNextCat(lastCat);
            }

            // The starting cat is remembered so that the walk can detect when GetNextCat has
            // wrapped all the way around.
            ActorID firstCat = lastCat;
            cats.Add(lastCat);

            lastCat = GetNextCat(lastCat);
            // GetNextCat wraps at NUM_CATS and skips exclusions, so it always returns to firstCat,
            // and the list ends with 112 entries.
            while (lastCat != firstCat)
            {
                cats.Add(lastCat);
                lastCat = GetNextCat(lastCat);
            }
            return cats;
        }
    }
}
