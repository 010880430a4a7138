/// <summary>
/// Gathers the string keys for music, sound effects, stingers and UI audio as constants, so callers
/// name a sound through AudioConstants rather than typing the literal. The class holds no state and
/// no methods; the identifier is only a compile-time handle, and the string value is what a caller
/// receives. Because each member is const, its value is copied into the calling code at compile
/// time, so a changed value reaches another assembly only after that assembly is rebuilt.
/// </summary>
public static class AudioConstants
{

	/// <summary>
	/// These three values are lowercase and hyphenated, unlike most values in the class; a string
	/// compared with == is matched ordinally and case-sensitively, so a new key must copy its exact
	/// casing.
	/// </summary>
	public const string COLDREMIX_CATS="coldremix-cats";
	public const string DOWNPOUR_CATS="downpour-cats";
	public const string VECTOR_CATS="vector-cats";
	/// <summary>
	/// Of the five StarCat keys, only STAR_CAT_1AND2 has a 2 in its value; no key ends in _2 alone.
	/// </summary>
	public const string STAR_CAT_1="StarCat_1";
	public const string STAR_CAT_1AND2="StarCat_1and2";
	public const string STAR_CAT_3="StarCat_3";
	public const string STAR_CAT_4="StarCat_4";
	public const string STAR_CAT_5="StarCat_5";
	/// <summary>
	/// This one declaration holds sixteen UI keys and ends at its semicolon, so a key added here
	/// needs a leading comma, not a new const. Music and SFX each have their own on key, but a
	/// single SFXMusic off key covers both.
	/// </summary>
	public const string UI_BUTTON_AWARD="UI_Button_Award", UI_BUTTON_BUY_DIMENSIONAL="UI_Button_BUY_Dimensional", UI_BUTTON_BUY_JOULES="UI_Button_BUY_Joules", UI_BUTTON_BUY_SOLLEVIA="UI_Button_BUY_Sollevia", UI_BUTTON_BUY_SCRATCH="UI_Button_BUY_Scratch", UI_BUTTON_BUY_SCRATCH_BIG="UI_Button_BUY_Scratch_Big", UI_BUTTON_DONE="UI_Button_DONE", UI_BUTTON_MUSIC_ON="UI_Button_Music_ON", UI_BUTTON_SFX_ON="UI_Button_SFX_ON", UI_BUTTON_SFXMUSIC_OFF="UI_Button_SFXMusic_OFF", UI_PANEL_ACHIEVEMENTS_OPEN="UI_Panel_Achievements_OPEN", UI_PANEL_SETTINGS_OPEN="UI_Panel_Settings_OPEN", UI_PANEL_SLIDE_CLOSE="UI_Panel_Slide_CLOSE", UI_TAB_CHANGE="UI_Tab_Change", UI_TAB_CHANGE_TO_SHOP="UI_Tab_Change_toSHOP", UI_CONFIRM="UI_Confirm";
	/// <summary>
	/// This single declaration runs down to the semicolon after ATTACK_ZAP_HAMMER. Many keys add a
	/// suffix such as _Double, _Triple, _Quad, _Slow, _Short or _Windup to a base value, and each
	/// is a distinct string. Identifiers do not always mirror values: ATTACK_FLAME_LASER_V2 is
	/// Attack_Flame_LaserV2 and ATTACK_PULSE_BLAST is Attack_PulseBlast, so match on the value.
	/// </summary>
	public const string ATTACK_ARROW_01="Attack_Arrow_01", ATTACK_ARROW_02="Attack_Arrow_02", ATTACK_ARROW_02_TRIPLE="Attack_Arrow_02_Triple", ATTACK_ARROW_03="Attack_Arrow_03", ATTACK_ARROWS="Attack_Arrows", ATTACK_ARROWS_TRIPLE="Attack_Arrows_Triple", ATTACK_AXE="Attack_Axe",
		 ATTACK_AXE_DOUBLE="Attack_Axe_Double", ATTACK_AXE_DOUBLE_SLOW="Attack_Axe_Double_Slow", ATTACK_AXE_TRIPLE="Attack_Axe_Triple", ATTACK_AXE_TRIPLE_SLOW="Attack_Axe_Triple_Slow",
		 ATTACK_AXE_TRIPLE_WINDUP="Attack_Axe_Triple_Windup", ATTACK_AXE_QUAD_FAST="Attack_Axe_Quad_Fast",
		 ATTACK_BACK_PACK_PROJECILE="Attack_BackPack_Projecile", ATTACK_BACK_PACK_PROJECILE_DOUBLE="Attack_BackPack_Projecile_Double",
		 ATTACK_BACK_PACK_PROJECILE_TRIPLE="Attack_BackPack_Projecile_Triple", ATTACK_BACK_PACK_PROJECILE_TRIPLE_SLOW="Attack_BackPack_Projecile_Triple_Slow",
		 ATTACK_BACK_PACK_PROJECILE_QUAD="Attack_BackPack_Projecile_Quad",
		 ATTACK_BATMARANG="Attack_Batmarang",
		 ATTACK_BLAST="Attack_Blast", ATTACK_BLAST_BIG="Attack_Blast_Big", ATTACK_BLAST_BIG_TRIPLE="Attack_Blast_Big_Triple",
		 ATTACK_BLAST_DOUBLE="Attack_Blast_Double", ATTACK_BLAST_TRIPLE="Attack_Blast_Triple", ATTACK_BLAST_QUAD="Attack_Blast_Quad",
		 ATTACK_CHAINSAW="Attack_Chainsaw", ATTACK_CHAINSAW_HIT="Attack_Chainsaw_Hit", ATTACK_CHAINSAW_QUAD="Attack_Chainsaw_Quad",
		 ATTACK_CLUB="Attack_Club", ATTACK_CLUB_DOUBLE="Attack_Club_Double", ATTACK_CLUB_TRIPLE="Attack_Club_Triple",
		 ATTACK_ENERGY_WHIP="Attack_Energy_Whip", ATTACK_ENERGY_WHIP_TRIPLE="Attack_Energy_Whip_Triple", 
		 ATTACK_FLAME_LASER="Attack_Flame_Laser", ATTACK_FLAME_LASER_TRIPLE="Attack_Flame_Laser_Triple",
		 ATTACK_FLAME_LASER_TRIPLE_SLOW="Attack_Flame_Laser_Triple_Slow", ATTACK_FLAME_LASER_TRIPLE_SLOW_WINDUP="Attack_Flame_Laser_Triple_Slow_Windup",
		 ATTACK_FLAME_LASER_V2="Attack_Flame_LaserV2", ATTACK_FLAME_LASER_V2_TRIPLE="Attack_Flame_LaserV2_Triple",
		 ATTACK_FLAME_LASER_V2_TRIPLE_SLOW="Attack_Flame_LaserV2_Triple_Slow",
		 ATTACK_HAMMER_PUNCH="Attack_Hammer_Punch", ATTACK_HAMMER_PUNCH_DOUBLE="Attack_Hammer_Punch_Double", ATTACK_HAMMER_PUNCH_QUAD="Attack_Hammer_Punch_Quad", ATTACK_HAMMER_PUNCH_MULTI="Attack_Hammer_Punch_Multi", 
		 ATTACK_MG="Attack_MG", ATTACK_MG_SHORT="Attack_MG_Short", ATTACK_MG_SHORT_DOUBLE="Attack_MG_Short_Double",
		 ATTACK_MG_SHOT_01="Attack_MG_Shot_01", ATTACK_MG_SHOT_02="Attack_MG_Shot_02", ATTACK_MG_SHOT_02_TRIPLE="Attack_MG_Shot_02_Triple",
		 ATTACK_MG_SHOT_03="Attack_MG_Shot_03", ATTACK_MG_SHOT_03_TRIPLE="Attack_MG_Shot_03_Triple", ATTACK_MG_SHOT_03_QUAD="Attack_MG_Shot_03_Quad", 
		 ATTACK_PULSE_BLAST="Attack_PulseBlast", ATTACK_PULSE_BLAST_DOUBLE="Attack_PulseBlast_Double", ATTACK_PULSE_BLAST_BIG="Attack_PulseBlast_Big",
		 ATTACK_PULSE_BLAST_BIG_TRIPLE="Attack_PulseBlast_Big_Triple", ATTACK_PULSE_BLAST_MULTI="Attack_PulseBlast_Multi", ATTACK_PULSE_BLAST_TRIPLE="Attack_PulseBlast_Triple",
		 ATTACK_PULSE_BLAST_TRIPLE_SLOW="Attack_PulseBlast_Triple_Slow", ATTACK_SWIPE="Attack_Swipe", ATTACK_SWIPE_DOUBLE="Attack_Swipe_Double",
		 ATTACK_SWIPE_QUAD="Attack_Swipe_Quad", ATTACK_SWIPE_QUINTUPLE="Attack_Swipe_Quintuple", ATTACK_ZAP_01="Attack_Zap_01",
		 ATTACK_ZAP_01_SHORT="Attack_Zap_01_Short", ATTACK_ZAP_02="Attack_Zap_02",
		 ATTACK_ZAP_02_SHORT="Attack_Zap_02_Short", ATTACK_ZAP_02_DOUBLE="Attack_Zap_02_Double", ATTACK_ZAP_02_TRIPLE="Attack_Zap_02_Triple", ATTACK_ZAP_03="Attack_Zap_03",
		 ATTACK_ZAP_03_SHORT="Attack_Zap_03_Short", ATTACK_ZAP_03_TRIPLE="Attack_Zap_03_Triple", ATTACK_ZAP_HAMMER="Attack_Zap_Hammer";
	/// <summary>
	/// DogBOSS keys run from 01 to 04, while HatRat and SoulDog keys stop at 03, so no constant
	/// here has the value Enemy_Damage_HatRat_04.
	/// </summary>
	public const string ENEMY_DAMAGE_DOG_BOSS_01="Enemy_Damage_DogBOSS_01", ENEMY_DAMAGE_DOG_BOSS_02="Enemy_Damage_DogBOSS_02",
		ENEMY_DAMAGE_DOG_BOSS_03="Enemy_Damage_DogBOSS_03", ENEMY_DAMAGE_DOG_BOSS_04="Enemy_Damage_DogBOSS_04",
		ENEMY_DAMAGE_HAT_RAT_01="Enemy_Damage_HatRat_01", ENEMY_DAMAGE_HAT_RAT_02="Enemy_Damage_HatRat_02", ENEMY_DAMAGE_HAT_RAT_03="Enemy_Damage_HatRat_03", ENEMY_DAMAGE_SOUL_DOG_01="Enemy_Damage_SoulDog_01",
		ENEMY_DAMAGE_SOUL_DOG_02="Enemy_Damage_SoulDog_02", ENEMY_DAMAGE_SOUL_DOG_03="Enemy_Damage_SoulDog_03";
	/// <summary>
	/// The values keep the Interupt spelling, and that spelling is part of the exact string
	/// returned.
	/// </summary>
	public const string MUSIC_1V1_INTERUPT_LOSE="Music_1v1_Interupt_LOSE", MUSIC_1V1_INTERUPT_WIN="Music_1v1_Interupt_WIN", MUSIC_1V1_MAIN_TRACK="Music_1v1_MainTrack";
	public const string SFX_1V1_BATTLE_PLAYER_TAP="Sfx_1v1_Battle_Player_Tap", SFX_1V1_DUEL_COUNT_DOWN_START="Sfx_1v1_DUEL_CountDown_Start", SFX_1V1_DUEL_LOSE_PUFF="Sfx_1v1_DUEL_LOSE_Puff", SFX_1V1_DUEL_END_SEAM_SWIPE="Sfx_1v1_DUEL_END_SeamSwipe", SFX_1V1_DUEL_OVERLAY="Sfx_1v1_DUEL_Overlay",
		SFX_1V1_DUEL_WIN_PUFF="Sfx_1v1_DUEL_WIN_Puff", SFX_1V1_PANELS_SLIDES="Sfx_1v1_PANELS_Slides";
	/// <summary>
	/// Like the cat keys at the top, these seven values are lowercase and hyphenated, with box keys
	/// for 1 to 5 stars.
	/// </summary>
	public const string BOX1STAR_STINGER ="box1star-stinger", BOX2STAR_STINGER="box2star-stinger", BOX3STAR_STINGER="box3star-stinger", BOX4STAR_STINGER="box4star-stinger", BOX5STAR_STINGER="box5star-stinger",
		LOSE_STINGER="lose-stinger", WIN_STINGER="win-stinger";
	/// <summary>
	/// COINS_BOUNCE_5 stands apart from COINS_BOUNCE_1 to COINS_BOUNCE_4, which sit in the next
	/// statement.
	/// </summary>
	public const string COINS_BOUNCE_5="Coins_Bounce_5";
	public const string SUMMONING_PORTAL="Summoning_Portal";
	/// <summary>
	/// This statement mixes several groups. Most Norse and Xmas characters pair an _Abil value with
	/// a _Lite value. FlowerValk has only _Abil. Santa has _Abil_Fire and _Abil_Start. Valkyrie has
	/// _01 and _02 forms of each.
	/// </summary>
	public const string FIELD_PORTAL="Field_Portal", COINS_BOUNCE_1="Coins_Bounce_1", COINS_BOUNCE_2="Coins_Bounce_2", COINS_BOUNCE_3="Coins_Bounce_3", COINS_BOUNCE_4="Coins_Bounce_4",
		SHOOTING_STAR="ShootingStar", BOSS_APPEAR="Boss_Appear", UI_BUTTON_ABILITY_ACTIVATE="UI_Button_ABILITY_Activate", UI_BUTTON_ABILITY_UNAVAILABLE="UI_Button_ABILITY_Unavailable",
		MERGE_BUTTON_ITEM_SELECT="Merge_Button_ItemSelect", MERGE_BUTTON_MERGE="Merge_Button_MERGE", MERGE_STARS="Merge_Stars",
		MERGE_STARS_FINAL="Merge_Stars_Final", MERGE_WHITE_BURST_TO_STARS="Merge_WhiteBurstToStars", POOF="Poof", BALLOON_FISH_APPEARS="BalloonFishAppears", XP_NORSE_FLOWER_VALK_ATTACK_ABIL="XP_Norse_FlowerValk_Attack_Abil",
		XP_NORSE_GIANT_CAT_ATTACK_ABIL="XP_Norse_GiantCat_Attack_Abil", XP_NORSE_GIANT_CAT_ATTACK_LITE="XP_Norse_GiantCat_Attack_Lite", XP_NORSE_HEIMDALL_ATTACK_ABIL="XP_Norse_Heimdall_Attack_Abil",
		XP_NORSE_HEIMDALL_ATTACK_LITE="XP_Norse_Heimdall_Attack_Lite", XP_NORSE_LOKI_ATTACK_ABIL="XP_Norse_Loki_Attack_Abil", XP_NORSE_LOKI_ATTACK_LITE="XP_Norse_Loki_Attack_Lite",
		XP_NORSE_SHIELD_CAT_ATTACK_ABIL="XP_Norse_ShieldCat_Attack_Abil", XP_NORSE_SHIELD_CAT_ATTACK_LITE="XP_Norse_ShieldCat_Attack_Lite",
		XP_NORSE_THOR_ATTACK_ABIL="XP_Norse_Thor_Attack_Abil", XP_NORSE_THOR_ATTACK_LITE="XP_Norse_Thor_Attack_Lite", XP_NORSE_VALKYRIE_ATTACK_ABIL_01="XP_Norse_Valkyrie_Attack_Abil_01",
		XP_NORSE_VALKYRIE_ATTACK_ABIL_02="XP_Norse_Valkyrie_Attack_Abil_02", XP_NORSE_VALKYRIE_ATTACK_LITE_01="XP_Norse_Valkyrie_Attack_Lite_01",
		XP_NORSE_VALKYRIE_ATTACK_LITE_02="XP_Norse_Valkyrie_Attack_Lite_02", XP_NORSE_VALKYRIE_FEM_ATTACK_ABIL="XP_Norse_ValkyrieFem_Attack_Abil",
		XP_NORSE_VALKYRIE_FEM_ATTACK_LITE="XP_Norse_ValkyrieFem_Attack_Lite", XP_XMAS_ELF_CAT_ATTACK_ABIL="XP_Xmas_ElfCat_Attack_Abil", XP_XMAS_ELF_CAT_ATTACK_LITE="XP_Xmas_ElfCat_Attack_Lite",
		XP_XMAS_MRS_CLAWS_ATTACK_ABIL="XP_Xmas_MrsClaws_Attack_Abil", XP_XMAS_MRS_CLAWS_ATTACK_LITE="XP_Xmas_MrsClaws_Attack_Lite",
		XP_XMAS_PREZZIE_CAT_ATTACK_ABIL="XP_Xmas_PrezzieCat_Attack_Abil", XP_XMAS_PREZZIE_CAT_ATTACK_LITE="XP_Xmas_PrezzieCat_Attack_Lite",
		XP_XMAS_RUDOLF_ATTACK_ABIL_FIRE="XP_Xmas_Rudolf_Attack_Abil_Fire", XP_XMAS_RUDOLF_ATTACK_LITE="XP_Xmas_Rudolf_Attack_Lite",
		XP_XMAS_SANTA_ATTACK_ABIL_FIRE="XP_Xmas_Santa_Attack_Abil_Fire", XP_XMAS_SANTA_ATTACK_ABIL_START="XP_Xmas_Santa_Attack_Abil_Start", XP_XMAS_SANTA_ATTACK_LITE="XP_Xmas_Santa_Attack_Lite",
		XP_XMAS_SNOWMAN_ATTACK_ABIL="XP_Xmas_Snowman_Attack_Abil", XP_XMAS_SNOWMAN_ATTACK_LITE="XP_Xmas_Snowman_Attack_Lite";
	/// <summary>
	/// The three LOOSE keys use that spelling in their values too, so a string written with Lose
	/// does not equal them.
	/// </summary>
	public const string UI_BOSS_FIGHT_BEGIN="UI_BossFight_Begin",
		UI_BOSS_FIGHT_FIGHT_BOSS_APPEARS="UI_BossFight_FightBoss_Appears",
		UI_BOSS_FIGHT_FIGHT_BOSS_BUTTON="UI_BossFight_FightBoss_Button",
		UI_BOSS_FIGHT_LEAVE="UI_BossFight_Leave",
		UI_BOSS_FIGHT_LOOSE_COUNT_SECOND="UI_BossFight_Loose_CountSecond",
		UI_BOSS_FIGHT_LOOSE_COUNT_TICK="UI_BossFight_Loose_CountTick",
		UI_BOSS_FIGHT_LOOSE_ZERO="UI_BossFight_Loose_Zero";
	/// <summary>
	/// Uncommon and Rare box animations have parts A to D, but Norse and Prestige below stop at
	/// PtC.
	/// </summary>
	public const string UI_BOX_ANIM_UNCOMMON_PT_A = "UI_BoxAnim_Uncommon_PtA",
		UI_BOX_ANIM_UNCOMMON_PT_B="UI_BoxAnim_Uncommon_PtB",
		UI_BOX_ANIM_UNCOMMON_PT_C="UI_BoxAnim_Uncommon_PtC",
		UI_BOX_ANIM_UNCOMMON_PT_D="UI_BoxAnim_Uncommon_PtD";
	public const string UI_BOX_ANIM_RARE_PT_A = "UI_BoxAnim_Rare_PtA",
		UI_BOX_ANIM_RARE_PT_B="UI_BoxAnim_Rare_PtB",
		UI_BOX_ANIM_RARE_PT_C="UI_BoxAnim_Rare_PtC",
		UI_BOX_ANIM_RARE_PT_D="UI_BoxAnim_Rare_PtD";
	public const string UI_BOX_ANIM_NORSE_PT_A = "UI_BoxAnim_Norse_PtA",
		UI_BOX_ANIM_NORSE_PT_B="UI_BoxAnim_Norse_PtB",
		UI_BOX_ANIM_NORSE_PT_C="UI_BoxAnim_Norse_PtC";
	public const string UI_BOX_ANIM_PRESTIGE_PT_A = "UI_BoxAnim_Prestige_PtA",
		UI_BOX_ANIM_PRESTIGE_PT_B="UI_BoxAnim_Prestige_PtB",
		UI_BOX_ANIM_PRESTIGE_PT_C="UI_BoxAnim_Prestige_PtC";
}
