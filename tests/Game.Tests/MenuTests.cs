/*
 * Walks the front-end menus. Each test reaches the title screen, mostly through ToMainMenu with a
 * prepared SaveData, then touches labels or images by name. It checks what UI.showing lists, which
 * scene loads and sounds reach Output, and what SaveAndLoad.Load reads back.
 * SaveData.mPlayerLevelInfo is indexed [scene, level], both from 0. Clearing Output's
 * StringBuilder before an action lets a test see only what that action logged.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Driver;

public class MenuTests
{
    [Fact]
    public void StartQuitsAtTheGenuineCheckAndBehindItTheSplashLeadsToTheMainMenu()
    {
        Start();
        // The player is reset and the log cleared after Start, so Main runs from scratch and its
        // whole output can be compared: it loads scene 0, requests a quit and still starts the
        // main-menu music.
        Player.Reset();
        Output.GetStringBuilder().Clear();
        Player.Main();
        Assert.True(Application.quitRequested);
        Assert.Equal(new[] { "Loaded scene 0", "Quit", "Play Level_Main_Menu" },
                     Output.ToString().Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()));

        Player.Step();
        // The splash shows first and gives way to the title with its play button after 4 s.
        Assert.True(Shows("TitleSplash_bf.png"));
        Assert.False(Shows("title_background.png"));
        Player.Run(4f);
        Assert.False(Shows("TitleSplash_bf.png"));
        Assert.True(Shows("title_background.png"));
        Assert.True(Shows("title_play.png"));
    }

    [Fact]
    public void MainMenuOpensSceneSelectWithLocksAndTheAntCount()
    {
        SaveData save = new SaveData();
        // A new save already opens scene 0, and unlocking level 1,0 opens scene 1, leaving three
        // of the five themes locked. The ants, 2 + 3, make the 5 in "5/150".
        save.mPlayerLevelInfo[1, 0].mCompletion = SaveData.LevelCompletion.UNLOCKED;
        save.mPlayerLevelInfo[0, 3].mAntsCollected = (char)2;
        save.mPlayerLevelInfo[1, 5].mAntsCollected = (char)3;
        ToMainMenu(save);
        Touch("title_play.png");
        Assert.False(Shows("title_background.png"));
        Assert.True(Shows("menus_background.png"));
        Assert.True(Enumerable.Range(1, 5).All(i => Shows("theme_img_L" + i + ".png")));
        Assert.Equal(3, UI.showing().Count(s => s == "theme_locked.png"));
        Assert.True(Shows("5/150"));
    }

    [Fact]
    public void ChoosingALockedSceneIsRefusedAndAnOpenOneOpensItsLevelSelect()
    {
        ToMainMenu();
        Touch("title_play.png");
        // With a default save, scene 2 is locked: the touch is refused with NO_ENTRY and no level
        // boxes appear. Scene 1 then opens with one unlocked box and nine locked ones.
        Touch("theme_img_L2.png");
        Assert.True(Heard("PlayOneShot NO_ENTRY"));
        Assert.False(Shows("level_box_unlocked.png"));
        Touch("theme_img_L1.png");
        Assert.False(Shows("theme_img_L2.png"));
        Assert.Single(UI.showing(), "level_box_unlocked.png");
        Assert.Equal(9, UI.showing().Count(s => s == "level_box_locked.png"));
    }

    [Fact]
    public void LevelSelectShowsProgressAndPlaysUnlockedLevelsStoryFirst()
    {
        SaveData save = new SaveData();
        // Levels 0 and 1 are finished and level 2 is only unlocked. That gives two completed
        // boxes, one medium star and three ant icons for level 0's three ants.
        save.mPlayerLevelInfo[0, 0].mCompletion = SaveData.LevelCompletion.PERFECT;
        save.mPlayerLevelInfo[0, 0].mAntsCollected = (char)3;
        save.mPlayerLevelInfo[0, 1].mCompletion = SaveData.LevelCompletion.WON;
        save.mPlayerLevelInfo[0, 2].mCompletion = SaveData.LevelCompletion.UNLOCKED;
        ToMainMenu(save);
        Touch("title_play.png");
        Touch("theme_img_L1.png");
        Assert.Equal(2, UI.showing().Count(s => s == "level_box_completed.png"));
        Assert.Single(UI.showing(), "results_Star_Medium.png");
        Assert.Equal(3, UI.showing().Count(s => s == "level_ant.png"));
        Assert.False(Shows("Intro"));

        Output.GetStringBuilder().Clear();
        // Level 4 is still locked, so touching it loads nothing. Level 1 first plays its story in
        // scene 7, because bit 7 of mStoriesWatched is still clear.
        Touch("4");
        Player.Step();
        Assert.False(Heard("Loaded scene"));
        Touch("1");
        Player.Step();
        Assert.True(Heard("Loaded scene 7"));
        Assert.True(Heard("PlayOneShot Level_1_Movie"));

        // Setting bit 7 in the live save changes both paths. The Intro button now appears and
        // replays the story with level select as the next step, and touching level 1 loads scene 1
        // at once.
        UIManager.Instance.mSaveData.mStoriesWatched = 1 << 7;
        UIManager.Instance.ReturnToMainMenu(null);
        Player.Step();
        Touch("title_play.png");
        Touch("theme_img_L1.png");
        Touch("Intro");
        Assert.True(Heard("Loaded scene 7"));
        Assert.Equal(UIManager.MovieNextStep.Show_LevelSelect, UIManager.Instance.mMovieNextStep);
        UIManager.Instance.ReturnToMainMenu(null);
        Player.Step();
        Touch("title_play.png");
        Touch("theme_img_L1.png");
        Output.GetStringBuilder().Clear();
        Touch("1");
        Assert.True(Heard("Loaded scene 1"));
    }

    [Fact]
    public void OutroButtonShowsOnceTheLastLevelIsDoneAndItsMovieSeen()
    {
        SaveData save = new SaveData();
        // The first and last levels of scene index 4 are won and bits 11 and 12 of mStoriesWatched
        // are set; with that, the Outro button is present and loads scene 12.
        save.mPlayerLevelInfo[4, 0].mCompletion = SaveData.LevelCompletion.WON;
        save.mPlayerLevelInfo[4, 9].mCompletion = SaveData.LevelCompletion.WON;
        save.mStoriesWatched = 1 << 11 | 1 << 12;
        ToMainMenu(save);
        Touch("title_play.png");
        Touch("theme_img_L5.png");
        Touch("Outro");
        Assert.True(Heard("Loaded scene 12"));
    }

    [Fact]
    public void HowToPlayAndBack()
    {
        ToMainMenu();
        Touch("title_HowTo.png");
        Assert.True(Shows("dillos_how_to_play.png"));
        Assert.False(Shows("title_background.png"));
        Touch("options_back.png");
        Assert.False(Shows("dillos_how_to_play.png"));
        Assert.True(Shows("title_background.png"));
    }

    [Fact]
    public void OptionsSlidersSetTheVolumesAndLeavingSavesThem()
    {
        ToMainMenu();
        Touch("title_settings.png");
        Assert.True(Shows("MuSIc"));
        // UI.slide moves the first handle to 0.2 and the second to 0.9. Both AudioSources take the
        // new values at once, but the save file keeps music at 0.5 until back is touched.
        Assert.True(UI.slide("options_slide_handle.png", 0.2f, 0));
        Assert.True(UI.slide("options_slide_handle.png", 0.9f, 1));
        AudioSource[] sources = GameObject.Find("SoundFX").GetComponents<AudioSource>();
        Assert.Equal(0.2f, sources[0].volume);
        Assert.Equal(0.9f, sources[1].volume);
        Assert.Equal(0.5f, SaveAndLoad.Load().mMusicVolume);

        Touch("options_back.png");
        Assert.True(Shows("title_background.png"));
        Assert.Equal(0.2f, SaveAndLoad.Load().mMusicVolume);
        Assert.Equal(0.9f, SaveAndLoad.Load().mSFXVolume);
    }

    [Fact]
    public void ResetGamePopupClearsProgressOnYeahAndKeepsItOnNaw()
    {
        // The save mixes progress, a watched story and a music volume, so the reset can be seen to
        // clear the first two and keep the volume.
        SaveData save = new SaveData();
        save.mPlayerLevelInfo[0, 1].mCompletion = SaveData.LevelCompletion.WON;
        save.mStoriesWatched = 1 << 7;
        save.mMusicVolume = 0.3f;
        ToMainMenu(save);
        Touch("title_settings.png");
        Touch("ReSet GaMe");
        Assert.True(Shows("buy_popup.png"));
        // While the popup is open, touches on the settings behind it, such as CreditS, are
        // refused.
        Assert.False(UI.touch("CreditS"));
        Touch("NawUp.png");
        Assert.False(Shows("buy_popup.png"));
        Assert.Equal(SaveData.LevelCompletion.WON, UIManager.Instance.mSaveData.mPlayerLevelInfo[0, 1].mCompletion);

        Touch("ReSet GaMe");
        // YeahUp writes the reset: level 0,1 goes back to LOCKED, level 0,0 is UNLOCKED as in a
        // new save, no stories are watched and the music volume is still 0.3.
        Touch("YeahUp.png");
        Assert.False(Shows("buy_popup.png"));
        Assert.True(Shows("CreditS"));
        SaveData saved = SaveAndLoad.Load();
        Assert.Equal(SaveData.LevelCompletion.LOCKED, saved.mPlayerLevelInfo[0, 1].mCompletion);
        Assert.Equal(SaveData.LevelCompletion.UNLOCKED, saved.mPlayerLevelInfo[0, 0].mCompletion);
        Assert.Equal(0, saved.mStoriesWatched);
        Assert.Equal(0.3f, saved.mMusicVolume);
    }

    [Fact]
    public void CreditsAndBack()
    {
        ToMainMenu();
        Touch("title_settings.png");
        Touch("CreditS");
        Assert.True(Shows("dillos_credits.png"));
        Assert.False(Shows("CreditS"));
        Touch("options_back.png");
        Assert.True(Shows("CreditS"));
    }

    [Fact]
    public void ExitPopupFromButtonOrEscapeQuitsOnYeahAndReturnsOnNaw()
    {
        ToMainMenu();
        Output.GetStringBuilder().Clear();
        // Escape on the title opens the exit popup, which blocks the title buttons; NawUp closes
        // it without any quit being logged.
        Input.Press("escape");
        Player.Step();
        Assert.True(Shows("ExIT gAMe?\n"));
        Assert.False(UI.touch("title_play.png"));
        Touch("NawUp.png");
        Assert.False(Shows("ExIT gAMe?\n"));
        Assert.True(Shows("title_background.png"));
        Assert.False(Heard("Quit"));

        // A story bit is set only in memory before quitting through the back button's popup, so
        // reading it back from disk shows that quitting saves.
        UIManager.Instance.mSaveData.mStoriesWatched = 1 << 8;
        Touch("options_back.png");
        Touch("YeahUp.png");
        Assert.True(Heard("Quit"));
        Assert.Equal(1 << 8, SaveAndLoad.Load().mStoriesWatched);
    }

    [Fact]
    public void SavedProgressSurvivesANewStart()
    {
        ToMainMenu();
        SaveData.LevelInfo info = new SaveData.LevelInfo { mCompletion = SaveData.LevelCompletion.WON, mAntsCollected = (char)2 };
        UIManager.Instance.UpdateLevelInfo(0, 0, info);
        // UpdateLevelInfo has already written to disk. After Player.Reset, the save path is put
        // back so the new start reads the same files, and 4.2 s gets past the 4-second splash.
        string saves = Application.persistentDataPath;

        Player.Reset();
        Application.persistentDataPath = saves;
        Application.LoadLevel(0);
        Player.Run(4.2f);
        Touch("title_play.png");
        Touch("theme_img_L1.png");
        // Level 0 shows as completed with two ants, and level 1 shows as unlocked by that result.
        Assert.True(Shows("level_box_completed.png"));
        Assert.True(Shows("level_box_unlocked.png"));
        Assert.Equal(2, UI.showing().Count(s => s == "level_ant.png"));
    }
}
