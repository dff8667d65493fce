/*
 * Checks single rules in isolation. SaveRuleTests call SaveData and UIManager methods directly and
 * read the results from memory or from SaveAndLoad.Load. BoardRuleTests play small levels built
 * with the Driver helpers, each aimed at one board object or scoring rule. AddTutorial attaches a
 * configured TutorialScript to the running level, and the last two tests use it to show when a
 * hint appears, hides and is recorded in mTutorialsCompleted.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Driver;

public class SaveRuleTests
{
    [Fact]
    public void UnlockingOpensTheNextLevelOrTheNextSceneAndNothingAfterTheLast()
    {
        SaveData save = new SaveData();
        // A new save opens scene 0 only. Unlocking after level 0,0 opens level 0,1, and unlocking
        // after the tenth level, 0,9, opens scene index 1.
        Assert.True(save.GetIsSceneUnlocked(0));
        Assert.False(save.GetIsSceneUnlocked(1));
        save.UnlockNextLevel(0, 0);
        Assert.Equal(SaveData.LevelCompletion.UNLOCKED, save.mPlayerLevelInfo[0, 1].mCompletion);
        save.UnlockNextLevel(0, 9);
        Assert.True(save.GetIsSceneUnlocked(1));
        // Unlocking never lowers a better result: the PERFECT already on level 1,1 stays.
        save.mPlayerLevelInfo[1, 1].mCompletion = SaveData.LevelCompletion.PERFECT;
        save.UnlockNextLevel(1, 0);
        Assert.Equal(SaveData.LevelCompletion.PERFECT, save.mPlayerLevelInfo[1, 1].mCompletion);
        // After the very last level nothing further opens, so the count of UNLOCKED entries stays
        // at three.
        save.UnlockNextLevel(4, 9);
        Assert.Equal(3, save.mPlayerLevelInfo.Cast<SaveData.LevelInfo>().Count(i => i.mCompletion == SaveData.LevelCompletion.UNLOCKED));
    }

    [Fact]
    public void LevelResultsKeepTheBestCompletionAndAntCount()
    {
        Start();
        // Three results for level 0,2 arrive in turn. The save keeps the best of each field
        // separately, PERFECT from the first and 2 ants from the second, and the next level, 0,3,
        // becomes unlocked.
        UIManager.Instance.UpdateLevelInfo(0, 2, new SaveData.LevelInfo { mCompletion = SaveData.LevelCompletion.PERFECT, mAntsCollected = (char)1 });
        UIManager.Instance.UpdateLevelInfo(0, 2, new SaveData.LevelInfo { mCompletion = SaveData.LevelCompletion.WON, mAntsCollected = (char)2 });
        UIManager.Instance.UpdateLevelInfo(0, 2, new SaveData.LevelInfo { mCompletion = SaveData.LevelCompletion.WON, mAntsCollected = (char)0 });
        SaveData saved = SaveAndLoad.Load();
        Assert.Equal(SaveData.LevelCompletion.PERFECT, saved.mPlayerLevelInfo[0, 2].mCompletion);
        Assert.Equal(2, (int)saved.mPlayerLevelInfo[0, 2].mAntsCollected);
        Assert.Equal(SaveData.LevelCompletion.UNLOCKED, saved.mPlayerLevelInfo[0, 3].mCompletion);
    }

    [Fact]
    public void MovieDataPicksTheCreditsBeforeLevelSelectAndAPlainSceneGoesOnToItsLevel()
    {
        Start();
        // The argument is a bit set. 3 alone leads on to the next level with movie 9, and adding
        // 32 switches to level select. With 16 also set, credits win over level select and movie
        // 12 is chosen, which loads on the next frame.
        UIManager.Instance.LoadMovie(3);
        Assert.Equal(UIManager.MovieNextStep.Show_NextLevel, UIManager.Instance.mMovieNextStep);
        Assert.Equal(9, UIManager.Instance.mSelectedMovie);
        UIManager.Instance.LoadMovie(3 | 32);
        Assert.Equal(UIManager.MovieNextStep.Show_LevelSelect, UIManager.Instance.mMovieNextStep);
        UIManager.Instance.LoadMovie(6 | 16 | 32);
        Assert.Equal(UIManager.MovieNextStep.Show_Credits, UIManager.Instance.mMovieNextStep);
        Assert.Equal(12, UIManager.Instance.mSelectedMovie);
        Player.Step();
        Assert.True(Heard("Loaded scene 12"));
    }

    [Fact]
    public void MusicKeepsTheSameTrackPlayingAndSwitchesToAnother()
    {
        Start();
        Output.GetStringBuilder().Clear();
        // Asking for Level_Main_Menu again after Start logs nothing, while asking for RESULTS logs
        // a new Play line.
        SoundScript.Instance.PlayMusic(Music.Level_Main_Menu, true);
        Assert.Equal("", Output.ToString());
        SoundScript.Instance.PlayMusic(Music.RESULTS, true);
        Assert.True(Heard("Play RESULTS"));
    }
}

public class BoardRuleTests
{
    [Fact]
    public void ATubeFacingThePieceStopsItAndBreaksWhereAnotherTurnsIt()
    {
        HandleTouchScript.DilloData[] dillos = Dillos(4);
        // The tube at A3 faces the incoming piece, so the piece stops there with NoShock set and
        // that tube is replaced by a broken one; the tube at C3 stays whole.
        Play(Level(LeftRight.LEFT, dillos, null, new[]
        {
            Thing(ObjectType.PLAY_TUBE, GridSpots.A3, Orient.ONE_EIGHTY), Thing(ObjectType.PLAY_TUBE, GridSpots.C3, Orient.NINETY),
        }));
        Launch(dillos[0], LeftArrow(0), 4f);
        Assert.Equal(Cell(GridSpots.A3), dillos[0].MDillo.transform.position);
        Assert.True(dillos[0].MDillo.GetComponent<PieceScript>().NoShock);
        Assert.Equal(Cell(GridSpots.C3), GameObject.Find("PlayTube(Clone)").transform.position);
        Assert.Equal(Cell(GridSpots.A3), GameObject.Find("PlayTubeBroken(Clone)").transform.position);
        Assert.True(Heard("PlayOneShot BROKEN_TUBE"));

        // The right-side launch in between swaps the arrows back to the left; the third piece,
        // from left arrow 2, then ends at F3 with NoShock false.
        Launch(dillos[1], RightArrow(5), 4f);
        Launch(dillos[2], LeftArrow(2), 5f);
        Assert.Equal(Cell(GridSpots.F3), dillos[2].MDillo.transform.position);
        Assert.False(dillos[2].MDillo.GetComponent<PieceScript>().NoShock);
    }

    [Fact]
    public void ASinkHoleSwallowsOnePieceThenLetsTheNextPass()
    {
        HandleTouchScript.DilloData[] dillos = Dillos(3);
        Play(Level(LeftRight.LEFT, dillos, null, new[] { Thing(ObjectType.SINK_HOLE, GridSpots.A3) }));
        // The first piece sinks one unit below A3's cell, after which the second piece rolls over
        // the hole to F3 with a grunt.
        Launch(dillos[0], LeftArrow(0), 4f);
        Assert.Equal(Cell(GridSpots.A3) - Vector3.up, dillos[0].MDillo.transform.position);
        Launch(dillos[1], RightArrow(2), 4f);
        Assert.True(Heard("PlayOneShot DILLO_GRUNT"));
        Assert.Equal(Cell(GridSpots.F3), dillos[1].MDillo.transform.position);
    }

    [Fact]
    public void ATeleporterSendsThePieceBackOutOfItsPartnerPad()
    {
        HandleTouchScript.DilloData[] dillos = Dillos(2);
        HandleTouchScript.ObjectData[] pads =
        {
            Thing(ObjectType.TELEPORTER_1A, GridSpots.A3), Thing(ObjectType.TELEPORTER_1B, GridSpots.D5),
            Thing(ObjectType.TELEPORTER_2B, GridSpots.F6),
        };
        HandleTouchScript game = Play(Level(LeftRight.LEFT, dillos, null, pads));
        // FindTeleporter returns the partner pad: 1A and 1B find each other, and 2B has no 2A in
        // this level, so it gets null.
        Assert.Same(pads[1].MObj, game.FindTeleporter(ObjectType.TELEPORTER_1A));
        Assert.Same(pads[0].MObj, game.FindTeleporter(ObjectType.TELEPORTER_1B));
        Assert.Null(game.FindTeleporter(ObjectType.TELEPORTER_2B));
        // The piece enters the pad at A3, comes out of its partner at D5 and ends at D1.
        Launch(dillos[0], LeftArrow(0), 10f);
        Assert.True(Heard("PlayOneShot TELEPORT"));
        Assert.Equal(Cell(GridSpots.D1), dillos[0].MDillo.transform.position);
    }

    [Fact]
    public void EveryAntGhostFadesWhenTheFirstFadesBeforeTheThirdAntIsCollected()
    {
        HandleTouchScript.DilloData[] dillos = Dillos(2);
        // The ants at A2, C5 and C6 lie on a route steered by four arrows; after 8 s neither ants
        // nor ant ghosts remain.
        Play(Level(LeftRight.LEFT, dillos, null, new[]
        {
            Thing(ObjectType.ANT, GridSpots.A2), Thing(ObjectType.ARROW_W, GridSpots.A5), Thing(ObjectType.ANT, GridSpots.C5),
            Thing(ObjectType.ARROW_S, GridSpots.E5), Thing(ObjectType.ARROW_E, GridSpots.E2), Thing(ObjectType.ARROW_N, GridSpots.C2),
            Thing(ObjectType.ANT, GridSpots.C6),
        }));
        Launch(dillos[0], LeftArrow(0), 8f);
        Assert.True(GameObject.Find("Ant(Clone)") == null);
        Assert.True(GameObject.Find("Ant_ghost(Clone)") == null);
    }

    [Fact]
    public void LightningZapsAPieceOnTheBoardAndAWaitingPieceOrAnotherPowerUpCancelsIt()
    {
        HandleTouchScript.DilloData[] dillos = Dillos(3);
        HandleTouchScript.PowerUpData[] bolts = { Bolt(PowerUpSpots.PU1), Bolt(PowerUpSpots.PU2) };
        HandleTouchScript game = Play(Level(LeftRight.LEFT, dillos, new[] { Tile(ScoreColor.SCORE_BLUE, GridSpots.F1) }, null, bolts));
        // The first piece is left resting on the board at A6, the cell later tapped as the
        // lightning target.
        Launch(dillos[0], LeftArrow(0), 5f);
        Tap(game.mPowerUpPos[0]);
        // Tapping a waiting piece cancels the armed bolt, and so does arming the other power-up,
        // so each tap on A6 in between zaps nothing and both bolts remain.
        Tap(Cell(dillos[1].mPosition));
        Tap(Cell(GridSpots.A6));
        Tap(game.mPowerUpPos[0]);
        Tap(game.mPowerUpPos[1]);
        Tap(Cell(GridSpots.A6));
        Player.Run(1.5f);
        Assert.True(dillos[0].MDillo != null);
        Assert.True(bolts[0].MObj != null && bolts[1].MObj != null);

        // Arming bolt 1 and tapping A6 now zaps the piece and uses up that bolt.
        Tap(game.mPowerUpPos[1]);
        Tap(Cell(GridSpots.A6));
        Player.Run(1.5f);
        Assert.True(Heard("PlayOneShot DILLO_ZAPPED"));
        Assert.True(dillos[0].MDillo == null);
        Assert.True(bolts[1].MObj == null);
    }

    [Fact]
    public void AWrongTileLeavesTheLevelOnWhileAPowerUpIsUnused()
    {
        HandleTouchScript.DilloData[] dillos = Dillos(2);
        HandleTouchScript game = Play(Level(LeftRight.LEFT, dillos, new[] { Tile(ScoreColor.SCORE_BLUE, GridSpots.A6) },
                                            null, new[] { Bolt(PowerUpSpots.PU1) }));
        // With the bolt still unused, stopping on the wrong blue tile at A6 leaves the level in
        // LEVEL_PLAY without the no-pieces banner.
        Launch(dillos[0], LeftArrow(0), 5f);
        Assert.True(game.IsInState(HandleTouchScript.GameState.LEVEL_PLAY));
        Assert.False(Shows("No More `Dillos!"));
    }

    [Fact]
    public void APerfectLevelNeedsTheSetPiecesAndPowerUpsAndAllThreeAnts()
    {
        HandleTouchScript.DilloData[] dillos = Dillos(2);
        // Only one of the two pieces is used, the bolt stays unused and all three ants lie on the
        // route; the results show four lines ending in "750!".
        Play(Level(LeftRight.LEFT, dillos, new[] { Tile(ScoreColor.SCORE_RED, GridSpots.A6) },
                   new[] { Thing(ObjectType.ANT, GridSpots.A2), Thing(ObjectType.ANT, GridSpots.A3), Thing(ObjectType.ANT, GridSpots.A4) },
                   new[] { Bolt(PowerUpSpots.PU1) }));
        Launch(dillos[0], LeftArrow(0), 10f);
        foreach (string text in new[] { "+100", "+50", "+500", "750!" })
        {
            Assert.True(Shows(text), text);
        }
        Assert.False(Shows("PerFecT"));
        // The PerFecT banner and its sound come only after another 4 s, and the save records
        // PERFECT with three ants.
        Player.Run(4f);
        Assert.True(Shows("PerFecT"));
        Assert.True(Heard("PlayOneShot PERFECT"));
        Assert.Equal(SaveData.LevelCompletion.PERFECT, SaveAndLoad.Load().mPlayerLevelInfo[0, 0].mCompletion);
        Assert.Equal(3, (int)SaveAndLoad.Load().mPlayerLevelInfo[0, 0].mAntsCollected);
    }

    /// <summary>
    /// Adds a tutorial to the running level with fixed start and end steps, so only the tutorial
    /// level and its show time vary between tests; its image name is what Shows looks for.
    /// </summary>
    private static void AddTutorial(TutorialScript.Tutorials which, float showTime)
    {
        TutorialScript tutorial = new GameObject("Tutorials").AddComponent<TutorialScript>();
        tutorial.TutorialLevel = which;
        tutorial.TutorialImageName = "tutorial_hand.png";
        tutorial.ShowTime = showTime;
        tutorial.StartRequirement = TutorialScript.TutorialStep.TutorialStep_Start;
        tutorial.EndRequirement = TutorialScript.TutorialStep.TutorialStep_PickTube;
    }

    [Fact]
    public void ATutorialOfAnotherLevelNeverShows()
    {
        // The level opened without scene or level arguments does not match Tutorial_2_1, so in 6 s
        // its hint never shows and no completion bit is saved.
        Open(Level(LeftRight.LEFT, Dillos(1)));
        AddTutorial(TutorialScript.Tutorials.Tutorial_2_1, 10f);
        Player.Run(6f);
        Assert.False(Shows("tutorial_hand.png"));
        Assert.Equal(0, SaveAndLoad.Load().mTutorialsCompleted);
    }

    [Fact]
    public void ATutorialHintHidesWhenItsTimeRunsOut()
    {
        // Level 2 of scene 1 matches Tutorial_1_3. The hint is up by 4.5 s and gone 2 s later once
        // its 2-second show time has run out, and bit 2 of mTutorialsCompleted is then saved.
        Open(Level(LeftRight.LEFT, Dillos(1)), 1, 2);
        AddTutorial(TutorialScript.Tutorials.Tutorial_1_3, 2f);
        Player.Run(4.5f);
        Assert.True(Shows("tutorial_hand.png"));
        Player.Run(2f);
        Assert.False(Shows("tutorial_hand.png"));
        Assert.Equal(1 << 2, SaveAndLoad.Load().mTutorialsCompleted);
    }
}
