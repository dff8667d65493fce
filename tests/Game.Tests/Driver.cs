/*
 * Drives the game through the stub player. Start resets the world, points saves at a new temporary
 * folder, writes any given save there, captures console output and loads scene 0. ToMainMenu, Open
 * and Play each build on the step before: wait out the start-up, walk the menus and swap in level
 * data, then wait for play to begin. The data builders return plain level records, and Cell and
 * the arrow helpers give board points in world space that Tap projects through the main camera.
 * Touch, Tap and Launch each play at least one frame after acting.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game from scene 0, behind its genuine-build check, and plays it as a player would:
/// touching buttons, tapping the board and pressing keys between frames.
/// </summary>
internal static class Driver
{
    /// <summary>
    /// Replaced on each Start, so Heard only searches what was printed since the last Start.
    /// </summary>
    public static StringWriter Output;

    public static void Start(SaveData save = null)
    {
        Player.Reset();
        // A new folder each time, so no save from an earlier test is found; the given save is
        // written into it before scene 0 loads.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString());
        if (save != null)
        {
            SaveAndLoad.Save(save);
        }
        Output = new StringWriter();
        Console.SetOut(Output);
        // LoadLevel only queues the scene. The first Step builds it at the end of that frame, and
        // the second runs the new scripts' Start and Update.
        Application.LoadLevel(0);
        Player.Step();
        Player.Step();
    }

    public static void ToMainMenu(SaveData save = null)
    {
        Start(save);
        // Run rounds 4.1 s to 246 frames.
        Player.Run(4.1f);
    }

    public static void Touch(string imageOrText, int nth = 0)
    {
        // The failure message names the button or text that could not be touched.
        Assert.True(UI.touch(imageOrText, nth), imageOrText);
        Player.Step();
    }

    public static bool Shows(string imageOrText)
    {
        return UI.showing().Contains(imageOrText);
    }

    public static bool Heard(string line)
    {
        return Output.ToString().Contains(line);
    }

    /// <summary>
    /// Opens the level from the main menu, its story seen, and lays it out before its first frame.
    /// </summary>
    public static HandleTouchScript Open(HandleTouchScript.LevelData data, int scene = 1, int level = 0, SaveData save = null)
    {
        save = save ?? new SaveData();
        // Scenes count from 1 but the array rows from 0, so scene 1 uses row 0.
        save.mPlayerLevelInfo[scene - 1, level].mCompletion = SaveData.LevelCompletion.UNLOCKED;
        save.mPlayerLevelInfo[scene - 1, 0].mCompletion = SaveData.LevelCompletion.UNLOCKED;
        // For scene 1 this sets bit 7, value 128.
        save.mStoriesWatched |= 1 << (scene + 6);
        ToMainMenu(save);
        Touch("title_play.png");
        Touch("theme_img_L" + scene + ".png");
        // The level button is found by its text, so level 0 is the button "1".
        Touch("" + (level + 1));
        HandleTouchScript game = GameObject.FindWithTag("GameController").GetComponent<HandleTouchScript>();
        game.mLevelData[level] = data;
        return game;
    }

    /// <summary>
    /// Opens the level and plays through the camera intro and the pieces' emerging.
    /// </summary>
    public static HandleTouchScript Play(HandleTouchScript.LevelData data, int scene = 1, int level = 0, SaveData save = null)
    {
        HandleTouchScript game = Open(data, scene, level, save);
        // 3.2 s is 192 frames.
        Player.Run(3.2f);
        Assert.True(game.IsInState(HandleTouchScript.GameState.LEVEL_PLAY));
        return game;
    }

    public static HandleTouchScript.LevelData Level(LeftRight side, HandleTouchScript.DilloData[] dillos,
                                                    HandleTouchScript.ScoreTileData[] tiles = null,
                                                    HandleTouchScript.ObjectData[] objects = null,
                                                    HandleTouchScript.PowerUpData[] powerUps = null)
    {
        // Any null array becomes an empty one, and the perfect threshold is fixed at 1.
        return new HandleTouchScript.LevelData
        {
            mLevelStartSide = side,
            mDillos = dillos,
            mScoreTiles = tiles ?? new HandleTouchScript.ScoreTileData[0],
            mObjects = objects ?? new HandleTouchScript.ObjectData[0],
            mPowerups = powerUps ?? new HandleTouchScript.PowerUpData[0],
            mMinDillosForPerfect = 1,
        };
    }

    /// <summary>
    /// Red pieces waiting down the last column.
    /// </summary>
    public static HandleTouchScript.DilloData[] Dillos(int count)
    {
        // Each piece is 8 spot values past the one before, which Cell turns into the next row at
        // the same column.
        return Enumerable.Range(0, count).Select(i => Dillo(DilloColor.DILLO_RED, GridSpots.A8 + 8 * i)).ToArray();
    }

    public static HandleTouchScript.DilloData Dillo(DilloColor color, GridSpots spot)
    {
        return new HandleTouchScript.DilloData { mDilloColor = color, mPosition = spot };
    }

    public static HandleTouchScript.ObjectData Thing(ObjectType type, GridSpots spot, Orient rotation = Orient.ZERO,
                                                     YesNo destructible = YesNo.NO)
    {
        return new HandleTouchScript.ObjectData { mObject = type, mPosition = spot, mRotation = rotation, mDestructible = destructible };
    }

    public static HandleTouchScript.ScoreTileData Tile(ScoreColor color, GridSpots spot)
    {
        return new HandleTouchScript.ScoreTileData { mScoreColor = color, mPosition = spot };
    }

    public static HandleTouchScript.PowerUpData Bolt(PowerUpSpots spot)
    {
        return new HandleTouchScript.PowerUpData { mPowerUp = PowerUpType.LIGHTNING_BOLT, mPostiion = spot };
    }

    public static Vector3 Cell(GridSpots spot)
    {
        // Row is value / 8 and column is value % 8, centred on half units. Value 0 gives (3.5, 0,
        // -3.5), and value 9 gives row 1, column 1, which is (2.5, 0, -2.5).
        return new Vector3(3.5f - (int)spot / 8, 0f, -3.5f + (int)spot % 8);
    }

    public static Vector3 LeftArrow(int row)
    {
        // One unit past column 0 on z, level with the given row.
        return new Vector3(3.5f - row, 0f, -4.5f);
    }

    public static Vector3 RightArrow(int column)
    {
        // One unit past row 0 on x, in line with the given column.
        return new Vector3(4.5f, 0f, -3.5f + column);
    }

    public static void Tap(Vector3 world)
    {
        Input.Tap(Camera.main.WorldToScreenPoint(world));
        Player.Step();
    }

    /// <summary>
    /// Selects the piece, launches it from the arrow tile and plays until its roll has settled.
    /// </summary>
    public static void Launch(HandleTouchScript.DilloData dillo, Vector3 arrow, float seconds = 5f)
    {
        Tap(Cell(dillo.mPosition));
        Tap(arrow);
        // The default 5 s is 300 frames.
        Player.Run(seconds);
    }
}
