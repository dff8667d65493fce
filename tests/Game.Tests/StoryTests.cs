using System.Linq;
using UnityEngine;
using Xunit;
using static Driver;

public class StoryTests
{
    [Fact]
    public void StoryPlaysItsSoundSkipsOnASecondClickAndIsSavedAsSeenBeforeTheLevel()
    {
        ToMainMenu();
        Touch("title_play.png");
        Touch("theme_img_L1.png");
        Touch("1");
        Player.Step();
        Assert.True(Heard("PlayOneShot Level_1_Movie"));
        Assert.False(Shows("Click again to Skip"));
        // The first tap only shows the skip prompt; skipping needs the second.
        Tap(new Vector3());
        Assert.True(Shows("Click again to Skip"));
        // Clear the captured output so the scene-load check below sees only what the second tap
        // caused.
        Output.GetStringBuilder().Clear();
        Tap(new Vector3());
        Assert.False(Shows("Click again to Skip"));
        Assert.Equal(new[] { "Loaded scene 1" }, Output.ToString().Split('\n').Where(l => l.StartsWith("Loaded")).Select(l => l.Trim()));
        Assert.Equal(1 << 7, SaveAndLoad.Load().mStoriesWatched);
    }

    [Fact]
    public void IntroReturnsToLevelSelectAndTheOutroShowsToBeContinuedThenTheCredits()
    {
        SaveData save = new SaveData();
        // Start with the level 1 story already marked as watched.
        save.mStoriesWatched = 1 << 7;
        ToMainMenu(save);
        Touch("title_play.png");
        Touch("theme_img_L1.png");
        Touch("Intro");
        Player.Run(30.1f);
        Assert.True(Heard("Loaded scene 6"));
        Assert.True(Shows("level_box_unlocked.png"));

        UIManager.Instance.LoadMovie(6 | 16);
        Player.Run(25.2f);
        Assert.True(Heard("PlayOneShot Level_6_Movie"));
        Assert.True(Shows("tO BE ConTInueD"));
        Player.Run(5f);
        Assert.False(Shows("tO BE ConTInueD"));
        Assert.True(Shows("dillos_credits.png"));
        Assert.Equal(1 << 7 | 1 << 12, SaveAndLoad.Load().mStoriesWatched);
    }

    [Fact]
    public void TutorialHintShowsAfterItsStartHidesAtItsEndStepAndNeverShowsAgain()
    {
        HandleTouchScript.DilloData[] dillos = Dillos(2);
        HandleTouchScript.LevelData level = Level(LeftRight.LEFT, dillos, new[] { Tile(ScoreColor.SCORE_BLUE, GridSpots.F1) });
        for (int start = 0; start < 2; start++)
        {
            // The second pass reopens with the save written by the first, where this tutorial is
            // already completed.
            SaveData save = start == 0 ? null : SaveAndLoad.Load();
            Open(level, 1, 0, save);
            TutorialScript tutorial = new GameObject("Tutorials").AddComponent<TutorialScript>();
            tutorial.TutorialLevel = TutorialScript.Tutorials.Tutorial_1_1;
            tutorial.TutorialImageName = "tutorial_pick_dillo.png";
            tutorial.Position = GridSpots.A8;
            tutorial.ShowTime = 10f;
            tutorial.StartRequirement = TutorialScript.TutorialStep.TutorialStep_Start;
            tutorial.EndRequirement = TutorialScript.TutorialStep.TutorialStep_PickDillo;
            // The hint must not appear within 3.5 seconds but must by 4.5, and only on the first
            // pass.
            Player.Run(3.5f);
            Assert.False(Shows("tutorial_pick_dillo.png"));
            Player.Run(1f);
            Assert.Equal(start == 0, Shows("tutorial_pick_dillo.png"));
            Tap(Cell(GridSpots.A8));
            Player.Run(0.5f);
            Assert.False(Shows("tutorial_pick_dillo.png"));
            // Still 1 after the second pass, so a completed tutorial is not counted again.
            Assert.Equal(1, SaveAndLoad.Load().mTutorialsCompleted);
        }
    }
}
