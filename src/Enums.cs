/*
 * Enumerations shared across the game for achievements, board cells, object and power-up kinds,
 * dillo and score colors, orientations, scenes, music and sound effects. They hold no logic, and
 * every member outside Scenes takes its zero-based position as its value.
 */
using System;

public enum AchievementType
{
    Achievement_OutOfGas,
    Achievement_BlowoutSale,
    Achievement_ParkingViolation,
    Achievement_HOADOA,
    Achievement_CraterCrazy,
    Achievement_Picnic,
    Achievement_Banquet,
    Achievement_Meal,
    Achievement_Feast,
    Achievement_Party,
    Achievement_Exploded,
    Achievement_AngryAnts,
    Achievement_PerfectOne,
    Achievement_DilloCentennial,
    Achievement_DifferentPlaces,
    Achievement_AllPerfect,
    Achievement_AnimalControl,
    Achievement_Shocking,
    Achievement_BugZapper,
    Achievement_KarmaChameleon,
    /// <summary>
    /// Achievement_Count sits last, so its implicit value is 20, the number of achievements above
    /// it.
    /// </summary>
    Achievement_Count,
}

public enum BaseType
{
    OBJECT,
    POWERUP,
    SCORE_TILE,
}

[Serializable]
public enum DilloColor
{
    DILLO_BLUE,
    DILLO_GREEN,
    DILLO_RED,
    DILLO_YELLOW,
}

[Serializable]
public enum GridSpots
{
    /// <summary>
    /// Rows A to H by columns 1 to 8 give 64 cells. Each value is the row index times 8 plus the
    /// column minus one, so C3 is 2*8+2 = 18.
    /// </summary>
    A1, A2, A3, A4, A5, A6, A7, A8,
    B1, B2, B3, B4, B5, B6, B7, B8,
    C1, C2, C3, C4, C5, C6, C7, C8,
    D1, D2, D3, D4, D5, D6, D7, D8,
    E1, E2, E3, E4, E5, E6, E7, E8,
    F1, F2, F3, F4, F5, F6, F7, F8,
    G1, G2, G3, G4, G5, G6, G7, G8,
    H1, H2, H3, H4, H5, H6, H7, H8,
}

[Serializable]
public enum LeftRight
{
    LEFT,
    RIGHT,
}

public enum Music
{
    Level_Main_Menu,
    LEVEL_SUCCESS,
    LEVEL_FAILED,
    RESULTS,
    Level_1,
    Level_2,
    Level_3,
    Level_4,
    Level_5,
}

[Serializable]
public enum ObjectType
{
    CACTUS,
    ROCK,
    SINK_HOLE,
    POTTED_PLANT,
    SHOP_CART,
    PLAY_TUBE,
    PIT_BULL,
    TRASH_CAN,
    /// <summary>
    /// The four arrows run clockwise N, E, S, W as consecutive values 8 to 11.
    /// </summary>
    ARROW_N,
    ARROW_E,
    ARROW_S,
    ARROW_W,
    RICH_CAT,
    STATUE,
    /// <summary>
    /// These follow the same blue, green, red, yellow order as DilloColor and ScoreColor, whose
    /// members also run 0 to 3.
    /// </summary>
    COLOR_CHANGE_B,
    COLOR_CHANGE_G,
    COLOR_CHANGE_R,
    COLOR_CHANGE_Y,
    ALIEN,
    MOON_ROCK,
    ANT,
    /// <summary>
    /// Teleporters come in four numbered A/B pairs, values 21 to 28.
    /// </summary>
    TELEPORTER_1A,
    TELEPORTER_1B,
    TELEPORTER_2A,
    TELEPORTER_2B,
    TELEPORTER_3A,
    TELEPORTER_3B,
    TELEPORTER_4A,
    TELEPORTER_4B,
}

[Serializable]
public enum Orient
{
    /// <summary>
    /// Each value times 90 equals the angle its name spells out, so TWO_SEVENTY is 3.
    /// </summary>
    ZERO,
    NINETY,
    ONE_EIGHTY,
    TWO_SEVENTY,
}

[Serializable]
public enum PowerUpSpots
{
    PU1,
    PU2,
    PU3,
}

[Serializable]
public enum PowerUpType
{
    LIGHTNING_BOLT,
}

/// <summary>
/// Level scene numbers as Application.LoadLevel takes them; Main_Menu is the menu backdrop scene.
/// </summary>
public enum Scenes
{
    Scene1 = 1,
    Scene2,
    Scene3,
    Scene4,
    Scene5,
    /// <summary>
    /// Main_Menu follows Scene5 and so takes the value 6.
    /// </summary>
    Main_Menu,
}

[Serializable]
public enum ScoreColor
{
    SCORE_BLUE,
    SCORE_GREEN,
    SCORE_RED,
    SCORE_YELLOW,
}

public enum SoundFX
{
    DIGGING_01,
    DIGGING_02,
    DIGGING_03,
    DILLO_SELECT,
    EMERGE_01,
    EMERGE_02,
    EMERGE_03,
    EXPLODE,
    GET_ANT,
    ENTER_TUBE,
    LIGHTNING,
    NEW_ARROW,
    EXIT_TUBE,
    SINK_HOLE,
    TELEPORT,
    TUBE_TURN,
    UI_SELECT,
    RESULTS_COUNTER,
    PERFECT,
    DILLO_SNICKER,
    DILLO_SELECT2,
    DILLO_SELECT3,
    DILLO_ZAPPED,
    DILLO_GRUNT,
    ANT_ZAPPED,
    DOG_ZAPPED,
    CAT_ZAPPED,
    ALIEN_ZAPPED,
    NO_ENTRY,
    Level_1_Movie,
    Level_2_Movie,
    Level_3_Movie,
    Level_4_Movie,
    Level_5_Movie,
    Level_6_Movie,
    BROKEN_TUBE,
}

[Serializable]
public enum YesNo
{
    /// <summary>
    /// NO is 0, the default value of the type.
    /// </summary>
    NO,
    YES,
}
