/*
 * Shared string keys used across the game: object and menu names, event names, and the character
 * names with a matching enum.
 */
namespace RocketJockeys
{
    public static class RtConstants
    {
        public const string MAIN_MENU = "Main Menu";
        public const string FLOATING_DESERT = "Floating Desert";
        public const string CHARACTER = "Character";
        public const string PLAYER = "Player";
        public const string AI = "AI";
        public const string COIN_SPLITTER = "Coin_Splitter";
        /// <summary>
        /// Must match the length of _character_names and the member count of charEnum, which are
        /// two each.
        /// </summary>
        public const int NUM_CHARACTERS = 2;
        public const string NO_PARAMETER = "";

        public const string LEVEL_START = "LEVEL_START";
        public const string TRACK_MISSION = "TRACK_MISSION";
        public const string LEVEL_END = "LEVEL_END";
        public const string GENERAL_MISSION_UPDATE = "GENERAL_MISSION_UPDATE";
        public const string GENERAL_MISSION_COMPLETED = "GENERAL_MISSION_COMPLETED";
        public const string GENERAL_MISSION_SATISFIED = "GENERAL_MISSION_SATISFIED";
        public const string GENERAL_MISSION_SET_COMPLETE = "GENERAL_MISSION_SET_COMPLETE";
        public const string ACHIEVEMENT_CLAIMABLE = "ACHIEVEMENT_CLAIMABLE";
        public const string COLLECT_CREDIT = "COLLECT_CREDIT";
        public const string STAT_CHANGED = "STAT_CHANGED_";
        public const string LOAD_LEVEL_AUDIO = "LOAD_LEVEL_AUDIO";
        public const string ADD_BUTTON_AUDIO = "ADD_BUTTON_AUDIO";
        public const string PLAYER_CRASHED = "PLAYER_CRASHED";
        public const string SCORE_AWARDED = "SCORE_AWARDED";
        public const string ENEMY_DAMAGED = "ENEMY_DAMAGED";
        public const string VOCAL_EVENT = "VOCAL_EVENT";

        /// <summary>
        /// Returns the shared array itself, so writing into it changes the names for every caller.
        /// </summary>
        public static string[] CHARACTER_NAMES
        {
            get
            {
                return _character_names;
            }
        }

        private static string[] _character_names = new string[] { "Character1", "Character2" };

        /// <summary>
        /// Each member's value is its index into CHARACTER_NAMES, whose entries carry the same
        /// names as the members.
        /// </summary>
        public enum charEnum
        {
            Character1 = 0,
            Character2 = 1,
        }
    }
}
