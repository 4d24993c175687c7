/// <summary>
/// Gives each sound name an int key computed with string.GetHashCode, the same key
/// AudioManager.Init derives from each sound's Name. PlaySound(AudioHash.X) therefore finds the
/// sound whose Name equals the field's text, and returns null when no sound has that name. The keys
/// are fields rather than constants because the hash is computed at run time. They are only
/// guaranteed to match inside one running process, so they should not be saved or sent elsewhere.
/// The class also holds two music clips read from the audio database.
/// </summary>
public class AudioHash
{
    /// <summary>
    /// Forge_Hit and its numbered variants are separate keys, and each plays only if the database
    /// has a sound with exactly that Name.
    /// </summary>
    public static int Forge_Hit = "Forge_Hit".GetHashCode();
    public static int Forge_Hit_1 = "Forge_Hit_1".GetHashCode();
    public static int Forge_Hit_2 = "Forge_Hit_2".GetHashCode();
    public static int Forge_Hit_3 = "Forge_Hit_3".GetHashCode();
    public static int Forge_Hit_4 = "Forge_Hit_4".GetHashCode();
    public static int Forge_Hit_5 = "Forge_Hit_5".GetHashCode();
    public static int Hero_Attack = "Hero_Attack".GetHashCode();
    public static int Say_Dialog = "Say_Dialog".GetHashCode();

    /// <summary>
    /// The fields hold hashes, not names, so a debugger shows only numbers here; the string beside
    /// each field is the Name to look for in the database.
    /// </summary>
    public static int Arrow_Tower = "Arrow_Tower".GetHashCode();

    public static int Level_Click = "Level_Click".GetHashCode();

    public static int Building_F = "Building_F".GetHashCode();
    public static int Upgrade_Choise = "Upgrade_Choise".GetHashCode();

    public static int Upgrade_Tab = "Upgrade_Tab".GetHashCode();
    public static int Skill0 = "Skill0".GetHashCode();
    public static int Skill1 = "Skill1".GetHashCode();
    public static int Skill2 = "Skill2".GetHashCode();
    public static int Skill3 = "Skill3".GetHashCode();
    public static int Skill4 = "Skill4".GetHashCode();
    public static int Skill5 = "Skill5".GetHashCode();
    public static int Item_Drop = "Item_Drop".GetHashCode();

    public static int Hero_Run = "Hero_Run".GetHashCode();
    
    public static int Forge_Finish = "Forge_Finish".GetHashCode();
    public static int Forge_Gold_Finish = "Forge_Gold_Finish".GetHashCode();
    
    public static int Game_Difficulty_1 = "Game_Difficulty_1".GetHashCode();
    public static int Game_Difficulty_2 = "Game_Difficulty_2".GetHashCode();
    public static int Game_Difficulty_3 = "Game_Difficulty_3".GetHashCode();

    public static int Boss1000_Create = "Boss1000_Create".GetHashCode();
    public static int Boss1001_Create = "Boss1001_Create".GetHashCode();

    public static int Task_Accept = "Task_Accept".GetHashCode();
    public static int Task_Submit = "Task_Submit".GetHashCode();
    public static int Task_Finish= "Task_Finish".GetHashCode();

    public static int Coin_Add= "Coin_Add".GetHashCode();
    public static int Coin_Sub = "Coin_Add".GetHashCode();
    
    public static int Menu_Click = "Menu_Click".GetHashCode();
    public static int Menu_Over = "Menu_Over".GetHashCode();
    public static int Menu_Show = "Menu_Show".GetHashCode();
    
    public static int Enemy_Take_Damage= "Enemy_Take_Damage".GetHashCode();
    public static int Item_Place  = "Item_Place".GetHashCode();
    public static int Sword_Attack  = "Sword_Attack".GetHashCode();
    public static int Exp_Pick  = "Exp_Pick".GetHashCode();
    public static int Item_Pick  = "Item_Pick".GetHashCode();
    public static int Gather  = "Gather".GetHashCode();
    public static int Grave  = "Grave".GetHashCode();
    public static int Open_Box  = "Open_Box".GetHashCode();
    public static int Map_Building_Use  = "Map_Building_Use".GetHashCode();
    
    public static int Restore_Hp = "Restore_Hp".GetHashCode();
    public static int Hero1_Dead = "Hero1_Dead".GetHashCode();
    public static int MapBuilding0 = "MapBuilding0".GetHashCode();
    public static int MapBuilding6 = "MapBuilding6".GetHashCode();
    public static int Taior_Synth = "Taior_Synth".GetHashCode();
    public static int Talent_Bg = "Talent_Bg".GetHashCode();
    
    public static int Hero_Hurt = "Hero_Hurt".GetHashCode();
    public static int Near_Npc = "Near_Npc".GetHashCode();
    public static int Give_Weapon = "Give_Weapon".GetHashCode();
    public static int Arrow_Fire = "Arrow_Fire".GetHashCode();
    public static int Thorn = "Thorn".GetHashCode();
    public static int Sword_Small = "Sword_Small".GetHashCode();
    public static int Sword_Big = "Sword_Big".GetHashCode();
    public static int Teleport = "Teleport".GetHashCode();
    public static int Teleport_Back = "Teleport_Back".GetHashCode();
    public static int Charging = "Charging".GetHashCode();
    public static int Cast = "Cast".GetHashCode();
    public static int Roar0 = "Roar0".GetHashCode();
    public static int Chain_In = "Chain_In".GetHashCode();
    
    
    /// <summary>
    /// BGM
    /// </summary>
    public static AudioClipData BGM_Village = AudioManager.Instance.db.Music.audioClips[0];

    /// <summary>
    /// Static initializers run in text order the first time any AudioHash member is touched.
    /// AudioManager.Instance must already exist by then, with its database holding at least two
    /// music entries. Otherwise the exception surfaces as a TypeInitializationException, and every
    /// later access to AudioHash fails as well.
    /// </summary>
    public static AudioClipData BGM_Battle = AudioManager.Instance.db.Music.audioClips[1];
    
    
    
    public AudioHash() { }
}
