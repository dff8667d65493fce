/*
 * Drives whole levels through the Driver helpers. Each test builds level data with Level, Dillos,
 * Tile, Thing and Bolt, then opens or plays it. It feeds taps, key presses and simulated time,
 * then checks scene objects, logged sounds, shown UI strings and the saved progress. Open leaves a
 * level at its intro with no piece spawned yet, while Play leaves it ready for input; Launch
 * selects a piece, fires it from an arrow and runs the clock for a set time. Tests reach the
 * spawned objects through the MDillo and MObj handles and by their clone names.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Driver;

public class LevelTests
{
    [Fact]
    public void LevelStartBuildsTheBoardThenPiecesEmergeAfterTheIntro()
    {
        HandleTouchScript.DilloData[] dillos = Dillos(2);
        // Straight after Open, the board objects already exist but no piece has been spawned, so
        // only the tile and the rock can be found.
        Open(Level(LeftRight.LEFT, dillos, new[] { Tile(ScoreColor.SCORE_RED, GridSpots.A6) },
                   new[] { Thing(ObjectType.ROCK, GridSpots.C3) }), 2);
        Player.Step();
        Assert.True(Heard("Play Level_2"));
        // The scoring tile sits 0.05 above its cell centre while the rock sits exactly on its
        // cell, so each position is checked with its own offset.
        Assert.Equal(Cell(GridSpots.A6) + new Vector3(0f, 0.05f, 0f), GameObject.Find("ScoringTile(Clone)").transform.position);
        Assert.Equal(Cell(GridSpots.C3), GameObject.Find("Rock(Clone)").transform.position);
        Assert.True(GameObject.Find("dillo(Clone)") == null);

        // 2.1 seconds is enough for the intro to finish: by then the second piece stands at B8,
        // the emerge sound has played and the pause button is up.
        Player.Run(2.1f);
        Assert.Equal(Cell(GridSpots.B8), dillos[1].MDillo.transform.position);
        Assert.True(Heard("PlayOneShot EMERGE_0"));
        Assert.True(Shows("Button_Pause_over.png"));
    }

    [Fact]
    public void ALaunchedPieceRollsFromItsArrowAndTheLaunchSideSwaps()
    {
        HandleTouchScript.DilloData[] dillos = Dillos(2);
        // The level is built with LeftRight.LEFT, so only the left set of launch arrows exists at
        // first.
        HandleTouchScript game = Play(Level(LeftRight.LEFT, dillos));
        Assert.True(GameObject.Find("arrow_left") != null);
        Assert.True(GameObject.Find("arrow_right") == null);
        // Selecting comes first: tapping the piece's own cell selects it, then tapping arrow 0
        // launches it, and the game waits in WAIT_SPAWN while it rolls.
        Tap(Cell(dillos[0].mPosition));
        Assert.True(Heard("PlayOneShot DILLO_SELECT"));
        Tap(LeftArrow(0));
        Assert.True(game.IsInState(HandleTouchScript.GameState.WAIT_SPAWN));
        // At 1.5 s the piece is still mid-roll, so only a z range is checked; 3 s later it rests
        // at (3.5, 0, 1.5) and play has resumed.
        Player.Run(1.5f);
        float z = dillos[0].MDillo.transform.position.z;
        Assert.True(z > -4.5f && z < 1.5f);
        Player.Run(3f);
        Assert.Equal(new Vector3(3.5f, 0f, 1.5f), dillos[0].MDillo.transform.position);
        Assert.True(game.IsInState(HandleTouchScript.GameState.LEVEL_PLAY));
        // After a launch the arrows swap sides, which is why later tests alternate between
        // LeftArrow and RightArrow.
        Assert.True(GameObject.Find("arrow_left") == null);
        Assert.True(GameObject.Find("arrow_right") != null);
    }

    [Fact]
    public void RollingPieceIsRecolouredTurnedCollectsAnAntAndBumpsIntoAnObstacle()
    {
        HandleTouchScript.DilloData[] dillos = Dillos(2);
        // The objects are laid out so that the rolling piece meets each of them in turn and ends
        // at C5, the cell just before the rock at C6.
        Play(Level(LeftRight.LEFT, dillos, null, new[]
        {
            Thing(ObjectType.COLOR_CHANGE_R, GridSpots.A1), Thing(ObjectType.ARROW_W, GridSpots.A2),
            Thing(ObjectType.PLAY_TUBE, GridSpots.C2, Orient.TWO_SEVENTY), Thing(ObjectType.ANT, GridSpots.C4),
            Thing(ObjectType.ROCK, GridSpots.C6),
        }));
        Launch(dillos[0], LeftArrow(0), 3.7f);
        // After 3.7 s the rock's animation is not playing yet, so the piece has not hit it; the
        // impact comes within the next 3.3 s.
        Assert.False(GameObject.Find("Rock(Clone)").animation.isPlaying);
        Player.Run(3.3f);
        GameObject piece = dillos[0].MDillo;
        Assert.Equal(Cell(GridSpots.C5), piece.transform.position);
        // The Body renderer must hold the very instance materials[2] from the piece's own list, so
        // an equal copy would fail Assert.Same.
        Assert.Same(piece.GetComponent<PieceScript>().materials[2], piece.transform.Find("Body").GetComponent<Renderer>().material);
        Assert.True(GameObject.Find("Ant(Clone)") == null);
        foreach (string sound in new[] { "EMERGE_01", "NEW_ARROW", "ENTER_TUBE", "EXIT_TUBE", "GET_ANT" })
        {
            // Each sound name is passed as the assertion message, so a failure names the missing
            // one.
            Assert.True(Heard("PlayOneShot " + sound), sound);
        }
    }

    [Fact]
    public void TappingATubeTurnsItAQuarter()
    {
        // Starting at TWO_SEVENTY, each tap adds a quarter turn and wraps past 270 to ZERO: 270 →
        // 0 → 90, and the transform's yaw follows to three decimal places.
        HandleTouchScript.ObjectData tube = Thing(ObjectType.PLAY_TUBE, GridSpots.B2, Orient.TWO_SEVENTY);
        Play(Level(LeftRight.LEFT, Dillos(1), null, new[] { tube }));
        Tap(Cell(GridSpots.B2));
        Assert.Equal(Orient.ZERO, tube.MObj.GetComponent<ObjectScript>().mRotation);
        Assert.Equal(0f, tube.MObj.transform.eulerAngles.y, 3);
        Tap(Cell(GridSpots.B2));
        Assert.Equal(Orient.NINETY, tube.MObj.GetComponent<ObjectScript>().mRotation);
        Assert.Equal(90f, tube.MObj.transform.eulerAngles.y, 3);
        Assert.True(Heard("PlayOneShot TUBE_TURN"));
    }

    [Fact]
    public void LightningZapsADestructibleObjectAndIsCancelledByAnIndestructibleOne()
    {
        // The first bolt is spent on the cactus; the second shows that a cancelled strike leaves
        // its bolt in place.
        HandleTouchScript.PowerUpData[] bolts = { Bolt(PowerUpSpots.PU1), Bolt(PowerUpSpots.PU2) };
        HandleTouchScript.ObjectData cactus = Thing(ObjectType.CACTUS, GridSpots.B3, Orient.ZERO, YesNo.YES);
        HandleTouchScript.ObjectData plant = Thing(ObjectType.POTTED_PLANT, GridSpots.D3, Orient.ZERO, YesNo.YES);
        HandleTouchScript game = Play(Level(LeftRight.LEFT, Dillos(1), null,
                                            new[] { cactus, Thing(ObjectType.ROCK, GridSpots.C3), plant }, bolts));
        // Tapping a bolt's slot position arms it, and the next board tap picks the target and
        // enters PLAY_LIGHTNING.
        Tap(game.mPowerUpPos[0]);
        Tap(Cell(GridSpots.B3));
        Assert.True(Heard("PlayOneShot LIGHTNING"));
        Assert.True(game.IsInState(HandleTouchScript.GameState.PLAY_LIGHTNING));
        // 1.1 s covers the strike. The cactus and the spent bolt are destroyed, which is why the
        // destroyed Unity objects compare equal to null, and play is back in LEVEL_PLAY.
        Player.Run(1.1f);
        Assert.True(cactus.MObj == null);
        Assert.True(bolts[0].MObj == null);
        Assert.True(game.IsInState(HandleTouchScript.GameState.LEVEL_PLAY));

        Tap(game.mPowerUpPos[1]);
        // The rock is tapped first and cancels the strike, so the following tap on the plant zaps
        // nothing, and the rock, the plant and the second bolt all survive.
        Tap(Cell(GridSpots.C3));
        Tap(Cell(GridSpots.D3));
        Player.Run(1f);
        Assert.True(GameObject.Find("Rock(Clone)") != null);
        Assert.True(plant.MObj != null);
        Assert.True(bolts[1].MObj != null);
    }

    [Fact]
    public void APieceStoppingOnItsColourScoresAndDigsInAndAWrongTileEndsTheLevel()
    {
        // There are four pieces and no power-ups, so one piece is still waiting when the level
        // ends; the ending therefore comes from the wrong tile and not from running out of pieces.
        HandleTouchScript.DilloData[] dillos = Dillos(4);
        HandleTouchScript game = Play(Level(LeftRight.LEFT, dillos, new[]
        {
            Tile(ScoreColor.SCORE_RED, GridSpots.A6), Tile(ScoreColor.SCORE_BLUE, GridSpots.B6), Tile(ScoreColor.SCORE_BLUE, GridSpots.C6),
        }));
        // 9 s lets the first piece stop on the red tile at A6 and finish digging in: the piece is
        // deactivated and the tile's mColor then reads 4.
        Launch(dillos[0], LeftArrow(0), 9f);
        Assert.True(Heard("PlayOneShot DIGGING_01"));
        Assert.False(dillos[0].MDillo.active);
        Assert.Equal(4, GameObject.Find("ScoringTile(Clone)").GetComponent<ObjectScript>().mColor);
        Assert.False(Shows("No More `Dillos!"));

        // The second launch comes from the right side and ends on the plain cell F6. The third,
        // from left arrow 1, is meant to stop on a blue tile, and that puts the game into
        // LEVEL_OVER with the banner.
        Launch(dillos[1], RightArrow(5), 4f);
        Assert.Equal(Cell(GridSpots.F6), dillos[1].MDillo.transform.position);
        Launch(dillos[2], LeftArrow(1), 4f);
        Assert.True(game.IsInState(HandleTouchScript.GameState.LEVEL_OVER));
        Assert.True(Shows("No More `Dillos!"));
    }

    [Fact]
    public void WinningShowsTheBonusesSavesProgressAndUnlocksTheNextLevel()
    {
        // One of three pieces is launched, one ant of three is collected and the bolt stays
        // unused. The level is won but not perfect, and the results list "+100" and "400!".
        HandleTouchScript.DilloData[] dillos = Dillos(3);
        Play(Level(LeftRight.LEFT, dillos, new[] { Tile(ScoreColor.SCORE_RED, GridSpots.A6) },
                   new[] { Thing(ObjectType.ANT, GridSpots.A3) }, new[] { Bolt(PowerUpSpots.PU1) }));
        Launch(dillos[0], LeftArrow(0), 10f);
        Assert.True(Shows("results_background.png"));
        foreach (string text in new[] { "+100", "400!" })
        {
            Assert.True(Shows(text), text);
        }
        Assert.True(Heard("Play RESULTS"));
        // Load reads back what the win wrote: level 0,0 is WON with one ant, and level 0,1 is now
        // unlocked.
        SaveData saved = SaveAndLoad.Load();
        Assert.Equal(SaveData.LevelCompletion.WON, saved.mPlayerLevelInfo[0, 0].mCompletion);
        Assert.Equal(1, (int)saved.mPlayerLevelInfo[0, 0].mAntsCollected);
        Assert.Equal(SaveData.LevelCompletion.UNLOCKED, saved.mPlayerLevelInfo[0, 1].mCompletion);
    }

    [Fact]
    public void WithEveryPieceUsedTheLevelIsLostAndReplaysAfterThreeSeconds()
    {
        HandleTouchScript.DilloData[] dillos = Dillos(1);
        // There is a single piece and a blue tile it never reaches, so after that one launch no
        // piece is left and the level is lost.
        HandleTouchScript game = Play(Level(LeftRight.LEFT, dillos, new[] { Tile(ScoreColor.SCORE_BLUE, GridSpots.F1) }));
        GameObject first = dillos[0].MDillo;
        Launch(dillos[0], LeftArrow(0), 4.5f);
        Assert.True(Shows("No More `Dillos!"));
        Assert.True(Heard("Play LEVEL_FAILED"));
        // After 3 s the banner is gone and the level is rebuilt. The old piece object is destroyed
        // and a new one waits again at A8, held in the same DilloData.
        Player.Run(3f);
        Assert.False(Shows("No More `Dillos!"));
        Assert.True(first == null);
        Assert.Equal(Cell(GridSpots.A8), dillos[0].MDillo.transform.position);
    }

    [Fact]
    public void ResetRewindsTheIntroOrRestartsTheLevel()
    {
        HandleTouchScript.DilloData[] dillos = Dillos(2);
        Open(Level(LeftRight.LEFT, dillos, new[] { Tile(ScoreColor.SCORE_BLUE, GridSpots.F1) }));
        Player.Run(1.5f);
        // Reset is touched 1.5 s into the intro; 1.5 s later the piece is gone again, and after
        // another 3 s it has re-emerged and is kept for comparison.
        Touch("Button_Reset_over.png");
        Player.Run(1.5f);
        Assert.True(dillos[0].MDillo == null);
        Player.Run(3f);
        GameObject first = dillos[0].MDillo;
        Assert.True(first != null);

        Launch(dillos[0], LeftArrow(0), 1.5f);
        // A reset during play takes effect on the next frame: the launched piece is destroyed and
        // a fresh one stands at A8.
        Touch("Button_Reset_over.png");
        Player.Step();
        Assert.True(first == null);
        Assert.Equal(Cell(GridSpots.A8), dillos[0].MDillo.transform.position);
    }

    [Fact]
    public void PauseFromTheButtonOrEscapeResumesOrLeaves()
    {
        HandleTouchScript game = Play(Level(LeftRight.LEFT, Dillos(1)));
        // Pausing stops the clock with Time.timeScale at 0; ReSume sets it back to 1 and returns
        // to LEVEL_PLAY.
        Touch("Button_Pause_over.png");
        Assert.True(Shows("PauseMenu.png"));
        Assert.True(game.IsInState(HandleTouchScript.GameState.LEVEL_PAUSE));
        Assert.Equal(0f, Time.timeScale);
        Touch("ReSume");
        Assert.False(Shows("PauseMenu.png"));
        Assert.True(game.IsInState(HandleTouchScript.GameState.LEVEL_PLAY));
        Assert.Equal(1f, Time.timeScale);

        // Escape opens the same pause menu; two frames are stepped before it is checked.
        Input.Press("escape");
        Player.Step();
        Player.Step();
        Assert.True(Shows("PauseMenu.png"));
        // Options and level select both open from the pause menu, and their back buttons return to
        // it; this level select has no Intro button.
        Touch("OpTionS");
        Assert.True(Shows("MuSIc"));
        Touch("options_back.png");
        Assert.True(Shows("PauseMenu.png"));
        Touch("LeVel SeLecT");
        Assert.True(Shows("level_box_unlocked.png"));
        Assert.False(Shows("Intro"));
        Touch("options_back.png");
        // Main menu loads scene 6 on the next frame and leaves timeScale at 1, even though the
        // game was paused when it was chosen.
        Touch("MaIn MenU");
        Player.Step();
        Assert.True(Heard("Loaded scene 6"));
        Assert.True(Shows("title_background.png"));
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void ResultsOfferReplayNextLevelAndMainMenuAndTheLastLevelTheClosingMovie()
    {
        HandleTouchScript.DilloData[] dillos = Dillos(1);
        HandleTouchScript.LevelData level = Level(LeftRight.LEFT, dillos, new[] { Tile(ScoreColor.SCORE_RED, GridSpots.A6) });
        HandleTouchScript game = Play(level);
        // The same LevelData is stored as level index 1 as well, so Next Level has data to load
        // and the same dillos handles stay valid after it.
        game.mLevelData[1] = level;
        // The single piece stops on the red tile and wins, so the total "100!" is shown with a
        // Next Level button and no closing-movie button.
        Launch(dillos[0], LeftArrow(0), 10f);
        Assert.True(Shows("100!"));
        Assert.True(Shows("button_nextlevel_up.png"));
        Assert.False(Shows("button_closingmovie_up.png"));
        // Replay, Next Level and Main Menu are each tried after a fresh win; 3.5 s lets the
        // replayed or next level reach LEVEL_PLAY again.
        Touch("button_replay_up.png");
        Player.Run(3.5f);
        Assert.False(Shows("results_background.png"));
        Assert.True(game.IsInState(HandleTouchScript.GameState.LEVEL_PLAY));

        Launch(dillos[0], LeftArrow(0), 10f);
        Touch("button_nextlevel_up.png");
        Player.Run(3.5f);
        Assert.Equal(1, UIManager.Instance.GetSelectedLevel());
        Assert.True(game.IsInState(HandleTouchScript.GameState.LEVEL_PLAY));

        Launch(dillos[0], LeftArrow(0), 10f);
        Touch("button_mainmenu_up.png");
        Player.Step();
        Assert.True(Heard("Loaded scene 6"));
        Assert.True(Shows("title_background.png"));

        SaveData save = new SaveData();
        // A fresh save gets only bit 11 of mStoriesWatched before level index 9 is played with
        // scene argument 5. That win offers the closing movie in place of Next Level, and the
        // movie loads scene 12 with Show_Credits as the next step.
        save.mStoriesWatched = 1 << 11;
        dillos = Dillos(1);
        Play(Level(LeftRight.LEFT, dillos, new[] { Tile(ScoreColor.SCORE_RED, GridSpots.A6) }), 5, 9, save);
        Launch(dillos[0], LeftArrow(0), 10f);
        Assert.False(Shows("button_nextlevel_up.png"));
        Touch("button_closingmovie_up.png");
        Assert.True(Heard("Loaded scene 12"));
        Assert.Equal(UIManager.MovieNextStep.Show_Credits, UIManager.Instance.mMovieNextStep);
    }

    [Fact]
    public void NextLevelAfterTheTenthGoesOnToTheNextScenesStory()
    {
        HandleTouchScript.DilloData[] dillos = Dillos(1);
        // The scene argument counts from 1 and the level from 0. After level 9 of scene 1 is won,
        // Next Level loads scene 8, the selected scene becomes 2 with level 0, and scene index 1
        // is saved as unlocked.
        Play(Level(LeftRight.LEFT, dillos, new[] { Tile(ScoreColor.SCORE_RED, GridSpots.A6) }), 1, 9);
        Launch(dillos[0], LeftArrow(0), 10f);
        Touch("button_nextlevel_up.png");
        Assert.True(Heard("Loaded scene 8"));
        Assert.Equal(2, UIManager.Instance.GetSelectedScene());
        Assert.Equal(0, UIManager.Instance.GetSelectedLevel());
        Assert.True(SaveAndLoad.Load().GetIsSceneUnlocked(1));
    }

    [Fact]
    public void ScreenshotKeysWritePngsOfTheirSizes()
    {
        Open(Level(LeftRight.LEFT, Dillos(1)));
        // The current directory is moved into a folder under persistentDataPath, so the directory
        // part of ScreenShotName's path is created and searched there; the old directory is set
        // back at the end.
        string folder = Path.Combine(Application.persistentDataPath, "shots");
        Directory.CreateDirectory(folder);
        string working = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(folder);
        string shots = Path.GetDirectoryName(ScreenShot.ScreenShotName(1, 1));
        Directory.CreateDirectory(shots);
        // Key p is expected to write a 1024×768 shot and key i a 960×640 one; Single() fails
        // unless exactly one file of each size exists.
        foreach ((string key, int width, int height) in new[] { ("p", 1024, 768), ("i", 960, 640) })
        {
            Input.Press(key);
            Player.Step();
            byte[] png = File.ReadAllBytes(Directory.GetFiles(shots, "screen_" + width + "x" + height + "_*.png").Single());
            // Each file must open with the PNG signature. Bytes 16–23 hold the IHDR width and
            // height as big-endian 32-bit integers; for example, 1024 is stored as 0,0,4,0, and 4
            // << 8 gives 1024.
            Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, png.Take(8));
            Assert.Equal(width, png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19]);
            Assert.Equal(height, png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]);
        }
        Assert.True(Heard("Took screenshot to: "));
        Directory.SetCurrentDirectory(working);
    }
}
