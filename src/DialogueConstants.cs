/// <summary>
/// Dialogue keys held as string constants, each value spelled exactly like its field name.
/// Numbering within a group is not contiguous: trapped cat keys run 001 to 004, then 100 to 109,
/// 200 to 201 and 300 to 301, and some groups add _1 or _2 variants or a final entry. The class
/// holds no state, so the order of declaration carries no meaning at runtime. Because the members
/// are const, their text is baked into each referencing assembly at compile time, so changing a
/// value needs those assemblies rebuilt, while renaming a field alone leaves the string unchanged.
/// </summary>
public static class DialogueConstants
{
    // Intro
    public const string dialogue_intro_001 = "dialogue_intro_001";
    /// <summary>
    /// Intro has only two keys, 001 and this final one, with nothing numbered between them.
    /// </summary>
    public const string dialogue_intro_final = "dialogue_intro_final";
    /// <summary>
    /// Crit, upgrade and trapped cat keys all fall under the Intro heading, since the next heading
    /// is Economy; crit runs 001 to 003.
    /// </summary>
    public const string dialogue_crit_001 = "dialogue_crit_001";
    public const string dialogue_crit_002 = "dialogue_crit_002";
    public const string dialogue_crit_003 = "dialogue_crit_003";
    public const string dialogue_upgrade_001 = "dialogue_upgrade_001";
    public const string dialogue_upgrade_002 = "dialogue_upgrade_002";
    /// <summary>
    /// First trapped cat series, 001 to 004; later series restart at 100, 200 and 300 rather than
    /// continuing from 005.
    /// </summary>
    public const string dialogue_trapped_cat_001 = "dialogue_trapped_cat_001";
    public const string dialogue_trapped_cat_002 = "dialogue_trapped_cat_002";
    public const string dialogue_trapped_cat_003 = "dialogue_trapped_cat_003";
    public const string dialogue_trapped_cat_004 = "dialogue_trapped_cat_004";
    /// <summary>
    /// Boss crit keys are declared between the first and second trapped cat series, not beside the
    /// crit keys above.
    /// </summary>
    public const string dialogue_boss_crit_001 = "dialogue_boss_crit_001";
    public const string dialogue_boss_crit_002 = "dialogue_boss_crit_002";
    /// <summary>
    /// Second trapped cat series, 100 through 109 with no gaps, followed by its final key.
    /// </summary>
    public const string dialogue_trapped_cat_100 = "dialogue_trapped_cat_100";
    public const string dialogue_trapped_cat_101 = "dialogue_trapped_cat_101";
    public const string dialogue_trapped_cat_102 = "dialogue_trapped_cat_102";
    public const string dialogue_trapped_cat_103 = "dialogue_trapped_cat_103";
    public const string dialogue_trapped_cat_104 = "dialogue_trapped_cat_104";
    public const string dialogue_trapped_cat_105 = "dialogue_trapped_cat_105";
    public const string dialogue_trapped_cat_106 = "dialogue_trapped_cat_106";
    public const string dialogue_trapped_cat_107 = "dialogue_trapped_cat_107";
    public const string dialogue_trapped_cat_108 = "dialogue_trapped_cat_108";
    public const string dialogue_trapped_cat_109 = "dialogue_trapped_cat_109";
    /// <summary>
    /// This final key closes the 100 series only by position in source; its value holds no number.
    /// </summary>
    public const string dialogue_trapped_cat_final = "dialogue_trapped_cat_final";
    /// <summary>
    /// The only key under Intro with neither a number nor a final suffix; it sits between the 100
    /// and 200 series.
    /// </summary>
    public const string dialogue_core_marker = "dialogue_core_marker";
    /// <summary>
    /// Third and fourth trapped cat series hold two keys each, 200 to 201 and 300 to 301.
    /// </summary>
    public const string dialogue_trapped_cat_200 = "dialogue_trapped_cat_200";
    public const string dialogue_trapped_cat_201 = "dialogue_trapped_cat_201";
    public const string dialogue_trapped_cat_300 = "dialogue_trapped_cat_300";
    public const string dialogue_trapped_cat_301 = "dialogue_trapped_cat_301";
    // Economy
    public const string dialogue_economy_cat_001 = "dialogue_economy_cat_001";
    // Assault
    public const string dialogue_assault_cat_001 = "dialogue_assault_cat_001";
    // Support
    public const string dialogue_support_cat_000 = "dialogue_support_cat_000";
    /// <summary>
    /// Preceded by key 000, the only zero-numbered key in the class; support runs 000 to 002.
    /// </summary>
    public const string dialogue_support_cat_001 = "dialogue_support_cat_001";
    public const string dialogue_support_cat_002 = "dialogue_support_cat_002";
    // Blimp Summon
    public const string dialogue_blimp_summon_001 = "dialogue_blimp_summon_001";
    /// <summary>
    /// Blimp summon keys run 001 to 014 with no gaps apart from the 007 variants.
    /// </summary>
    public const string dialogue_blimp_summon_002 = "dialogue_blimp_summon_002";
    public const string dialogue_blimp_summon_003 = "dialogue_blimp_summon_003";
    public const string dialogue_blimp_summon_004 = "dialogue_blimp_summon_004";
    public const string dialogue_blimp_summon_005 = "dialogue_blimp_summon_005";
    public const string dialogue_blimp_summon_006 = "dialogue_blimp_summon_006";
    public const string dialogue_blimp_summon_007 = "dialogue_blimp_summon_007";
    /// <summary>
    /// The _1 and _2 variants of 007 are separate keys declared between 007 and 008.
    /// </summary>
    public const string dialogue_blimp_summon_007_1 = "dialogue_blimp_summon_007_1";
    public const string dialogue_blimp_summon_007_2 = "dialogue_blimp_summon_007_2";
    public const string dialogue_blimp_summon_008 = "dialogue_blimp_summon_008";
    public const string dialogue_blimp_summon_009 = "dialogue_blimp_summon_009";
    public const string dialogue_blimp_summon_010 = "dialogue_blimp_summon_010";
    public const string dialogue_blimp_summon_011 = "dialogue_blimp_summon_011";
    public const string dialogue_blimp_summon_012 = "dialogue_blimp_summon_012";
    public const string dialogue_blimp_summon_013 = "dialogue_blimp_summon_013";
    public const string dialogue_blimp_summon_014 = "dialogue_blimp_summon_014";
    // Catabase
    public const string dialogue_catabase_blocker = "dialogue_catabase_blocker";
    /// <summary>
    /// The blocker key above has no number; numbered catabase keys run 001 to 014, with a single _1
    /// variant after 001.
    /// </summary>
    public const string dialogue_catabase_001 = "dialogue_catabase_001";
    public const string dialogue_catabase_001_1 = "dialogue_catabase_001_1";
    public const string dialogue_catabase_002 = "dialogue_catabase_002";
    public const string dialogue_catabase_003 = "dialogue_catabase_003";
    public const string dialogue_catabase_004 = "dialogue_catabase_004";
    public const string dialogue_catabase_005 = "dialogue_catabase_005";
    public const string dialogue_catabase_006 = "dialogue_catabase_006";
    public const string dialogue_catabase_007 = "dialogue_catabase_007";
    public const string dialogue_catabase_008 = "dialogue_catabase_008";
    public const string dialogue_catabase_009 = "dialogue_catabase_009";
    public const string dialogue_catabase_010 = "dialogue_catabase_010";
    public const string dialogue_catabase_011 = "dialogue_catabase_011";
    public const string dialogue_catabase_012 = "dialogue_catabase_012";
    public const string dialogue_catabase_013 = "dialogue_catabase_013";
    public const string dialogue_catabase_014 = "dialogue_catabase_014";
    // Merge
    public const string dialogue_merge_001 = "dialogue_merge_001";
    public const string dialogue_merge_002 = "dialogue_merge_002";
    public const string dialogue_merge_003 = "dialogue_merge_003";
    public const string dialogue_merge_004 = "dialogue_merge_004";
    public const string dialogue_merge_005 = "dialogue_merge_005";
    public const string dialogue_merge_006 = "dialogue_merge_006";
    // Prestige
    public const string dialogue_prestige_001 = "dialogue_prestige_001";
    public const string dialogue_prestige_002 = "dialogue_prestige_002";
    public const string dialogue_prestige_003 = "dialogue_prestige_003";
    public const string dialogue_prestige_004 = "dialogue_prestige_004";
    public const string dialogue_prestige_005 = "dialogue_prestige_005";
    public const string dialogue_prestige_006 = "dialogue_prestige_006";
    /// <summary>
    /// Prestige runs 001 to 006 and, like intro and the trapped cat 100 series, ends with a final
    /// key.
    /// </summary>
    public const string dialogue_prestige_final = "dialogue_prestige_final";
    // Media
    public const string dialogue_media_summon_001 = "dialogue_media_summon_001";
    /// <summary>
    /// Media summon keys run 001 to 008 with no gaps.
    /// </summary>
    public const string dialogue_media_summon_002 = "dialogue_media_summon_002";
    public const string dialogue_media_summon_003 = "dialogue_media_summon_003";
    public const string dialogue_media_summon_004 = "dialogue_media_summon_004";
    public const string dialogue_media_summon_005 = "dialogue_media_summon_005";
    public const string dialogue_media_summon_006 = "dialogue_media_summon_006";
    public const string dialogue_media_summon_007 = "dialogue_media_summon_007";
    public const string dialogue_media_summon_008 = "dialogue_media_summon_008";
    // Ads
    public const string dialogue_ad_001 = "dialogue_ad_001";
    /// <summary>
    /// Ad keys run 001 to 007 with no gaps.
    /// </summary>
    public const string dialogue_ad_002 = "dialogue_ad_002";
    public const string dialogue_ad_003 = "dialogue_ad_003";
    public const string dialogue_ad_004 = "dialogue_ad_004";
    public const string dialogue_ad_005 = "dialogue_ad_005";
    public const string dialogue_ad_006 = "dialogue_ad_006";
    public const string dialogue_ad_007 = "dialogue_ad_007";
    // Quests
    public const string dialogue_quest_001 = "dialogue_quest_001";
    public const string dialogue_quest_002 = "dialogue_quest_002";
    public const string dialogue_quest_003 = "dialogue_quest_003";
    public const string dialogue_quest_004 = "dialogue_quest_004";
    /// <summary>
    /// Quest keys run 001 to 005 and close the class; any key added after them keeps the pattern
    /// only if its value matches its field name.
    /// </summary>
    public const string dialogue_quest_005 = "dialogue_quest_005";
}
