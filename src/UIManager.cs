/*
 * Runs the game's front-end UI as one long-lived object. A state machine over STATE chooses which
 * prebuilt background layout is visible, and Update polls the current state every frame so that
 * each screen is shown once when it is entered. Start builds every menu, popup and results layout
 * up front, hides them, and wires button events to the Set*State handlers. Those handlers hide the
 * current screen and push it onto mLastState, so LastMenu can pop back to it. Scene, level and
 * movie choices go through LoadLevel and LoadMovie to Application.LoadLevel, and in-game actions
 * are forwarded to the HandleTouchScript on the object tagged GameController. The SaveData loaded
 * in Start supplies unlocks, ant counts and volumes, and it is saved again on leaving options, on
 * quitting and on each level result.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Awake marks the GameObject to survive scene loads and stores it as the static instance, so menu
/// state, history and save data persist while gameplay scenes load and unload.
/// </summary>
public class UIManager : MonoBehaviour
{
    /// <summary>
    /// The numeric value of each state below PLAY doubles as an index into bgSprites, bgs and
    /// bgNames. NUM_STATES sizes bgSprites, but Start fills only the first NUM_LEVELS (ten) slots.
    /// The entries for PLAY and the two popup states therefore stay null, and ShowingBG, ShowBG and
    /// HideBG check for that.
    /// </summary>
    private enum STATE
    {
        TITLE_SPLASH,
        MAIN_MENU,
        SCENE_SELECT,
        LEVEL_SELECT,
        OPTIONS,
        HOW_TO_PLAY,
        CREDITS,
        RESULTS,
        PAUSE,
        PURCHASE,
        PLAY,
        RESET_GAME_POPUP,
        EXIT_GAME_POPUP,
        NUM_STATES,
    }
    /// <summary>
    /// The phases of the results tally in ShowResults, taken in this order one tick at a time. DONE
    /// leaves the tally idle until ShowResultsScreen sets it back to DILLOS.
    /// </summary>
    private enum ANIMATE
    {
        DILLOS,
        POWERUPS,
        ANTS,
        PERFECT,
        DONE
    }

    /// <summary>
    /// History stack of boxed STATE values. Each Set*State call, SetResetGameState and ExitGame
    /// push the state being left, LastMenu pops the top entry and returns to it, and LoadLevel and
    /// ReturnToMainMenu clear it. Reading the top of an empty list throws, so LastMenu and the
    /// level-select movie checks depend on an earlier push.
    /// </summary>
    private System.Collections.ArrayList mLastState = new System.Collections.ArrayList();
    public UIToolkit UIButtons;
    public UIToolkit FrontEndButtons;
    /// <summary>
    /// Toolkits that own the background sprites, indexed like STATE. Index 9 is shared by both
    /// popups. The LEVEL_SELECT entry also hosts the scene tiles, lock icons, level boxes and ant
    /// icons.
    /// </summary>
    public UIToolkit[] bgs;
    /// <summary>
    /// Image names for the first ten states, in STATE order. The last entry is the popup backdrop
    /// used for both popUpSprites.
    /// </summary>
    private string[] bgNames = new string[] { "TitleSplash_bf.png", "title_background.png", "menus_background.png", "menus_background.png", "menus_background.png", "dillos_how_to_play.png", "dillos_credits.png", "results_background.png", "PauseMenu.png", "buy_popup.png" };

    public const int NUM_LEVELS = 10;
    public const int NUM_SCENES = 5;

    private UIBackgroundLayout[] bgSprites = new UIBackgroundLayout[(int) STATE.NUM_STATES];
    /// <summary>
    /// Slot 0 is the reset-save confirmation and slot 1 is the exit confirmation. They are shown by
    /// unhiding them over the current screen, not by changing which state background is visible.
    /// </summary>
    private UIBackgroundLayout[] popUpSprites = new UIBackgroundLayout[2];
    public SaveData mSaveData;
    /// <summary>
    /// Results tally sprites. The dillo boxes and markers form two rows of NUM_LEVELS each, indexed
    /// row * NUM_LEVELS + column. Power-ups, ants and the star pairs have three entries each. In
    /// each category mStars[n] marks the target box and is swapped for mGoldStars[n] when that
    /// category is perfect.
    /// </summary>
    private UISprite[]
        mDilloBoxes = new UISprite[NUM_LEVELS * 2],
        mUsedDillos = new UISprite[NUM_LEVELS * 2],
        mPowerUPBoxes = new UISprite[3],
        mUsedPU = new UISprite[3],
        mAntBoxes = new UISprite[3],
        mUsedAnts = new UISprite[3],
        mStars = new UISprite[3],
        mGoldStars = new UISprite[3];
    private UISprite mPerfect;
    /// <summary>
    /// The five scene tiles are built once in Start and persist. The ten level buttons are rebuilt
    /// on every visit to level select and destroyed in HideBG.
    /// </summary>
    private UIButton[] mSceneSelect = new UIButton[NUM_SCENES], mLevelSelectButtons = new UIButton[NUM_LEVELS];
    private UISprite[] mSceneLocked = new UISprite[NUM_SCENES], mLevelPerfectStars = new UISprite[NUM_LEVELS];
    /// <summary>
    /// Ant icons indexed [level, ant slot]. Only slots below a level's collected count are filled,
    /// and HideBG destroys and nulls them.
    /// </summary>
    private UISprite[,] mLevelAnt = new UISprite[NUM_LEVELS, 3];
    private STATE mState;
    private ANIMATE mAnimateState;
    private UIScrollableVerticalLayout mSceneScrollable;
    private UISprite mLevelSelect;
    /// <summary>
    /// Timer shared by the splash (4 seconds) and the results tally (0.5 seconds per step). Each of
    /// them resets it when it begins.
    /// </summary>
    private float mTime;
    /// <summary>
    /// The scene is 1-based (1 to NUM_SCENES) while the level is 0-based, so save-data rows are
    /// read with mSelectedScene - 1 and columns with mSelectedLevel.
    /// </summary>
    private int mSelectedScene, mSelectedLevel;
    public UIText mText;
    private UIButton mIntroMovieButton, mOutroMovieButton, mNextLevelButton, mMainMenuButton, mMovieButton;
    /// <summary>
    /// Holds the scene build index that the last LoadMovie call loaded.
    /// </summary>
    public int mSelectedMovie;
	public enum MovieNextStep {
		Show_NextLevel,
		Show_LevelSelect,
		Show_Credits
	};
	/// <summary>
	/// Set by LoadMovie from the flag bits of the movie value it is given.
	/// </summary>
	public MovieNextStep mMovieNextStep;
    /// <summary>
    /// Filled in by ShowResultsScreen and read by the ShowResults tally to decide which gold stars
    /// and which Perfect banner to reveal.
    /// </summary>
    private bool mShowPerfect, mShowPerfectDillos, mShowPerfectPUs, mShowPerfectAnts;
    /// <summary>
    /// The *Used fields are the tally targets; the *Colored fields count how many markers
    /// ShowResults has revealed so far.
    /// </summary>
    private int mNumDillosUsed, mNumPUUsed, mNumAntsUsed, mDillosColored, mPowerupsColored,  mAntsColored;
    private UITextInstance mResumeGameText;
    private UITextInstance mOptionsText;
    private UITextInstance mLevelSelectText;
    private UITextInstance mMainMenuText;
    private UITextInstance mResetGamePopupText;
    private UITextInstance mBoardScore, mDilloBonus, mPowerUpBonus, mAntBonus, mTotalScore;
    private UITextInstance mMusicVolumeText, mfxVolumeText, mResetGameText, mCreditsText, mPerfectText, mAntsCollectedText;
    private static UIManager instance;
    /// <summary>
    /// Static flag set only by the Instance getter when it has to create the UI prefab. The new
    /// manager's Start reads the flag and clears it.
    /// </summary>
    private static bool mSetToPlay = false;
	private UITextInstance mLevelFailedText = null;
    public UITextInstance MLevelFailedText {get {return mLevelFailedText;}}
	//prevent double splash
	private static bool mSplashDone = false;
    private SoundScript mSoundScript;
    /// <summary>
    /// Both scales are computed in Start and then applied to nearly every layout, button and sprite
    /// built afterwards.
    /// </summary>
    private Vector3 mUIScale, mAspectScale;
    /// <summary>
    /// Ensures the splash fade-in starts only once, on the first ShowSplash frame.
    /// </summary>
    private bool animStart;

    const bool ignoreLocks = false;

    public Vector3 MUIScale { get { return mUIScale; } }
    public Vector3 MAspectScale { get { return mAspectScale; } }

    /// <summary>
    /// Creates the UI prefab from Resources when no manager exists. Awake runs during Instantiate
    /// and has already stored instance, so GetComponent returns that same object. Setting
    /// mSetToPlay makes the new manager's Start begin in PLAY, skipping the splash and the menu
    /// music.
    /// </summary>
    public static UIManager Instance
    {
        get 
        {
            if (instance == null)
            {
                GameObject ui = Instantiate(Resources.Load("UI"), new Vector3(0f, 0f, 0f), Quaternion.identity) as GameObject;
                instance = ui.GetComponent<UIManager>();
                mSetToPlay = true;
            }
            return instance;
        }
    }

    public int GetSelectedScene()
    {
        return mSelectedScene;
    }

    public int GetSelectedLevel()
    {
        return mSelectedLevel;
    }

    void Awake()
    {
        DontDestroyOnLoad(transform.gameObject);
        // The most recent Awake wins: any UIManager that wakes later replaces the static
        // reference.
        instance = this;

        Application.targetFrameRate = 60;
    }

	// Use this for initialization
	void Start ()
    {
        // Where the platform can report whether the build is genuine and it reports false, the
        // application quits before any UI is built.
        if(Application.genuineCheckAvailable)
        {
            if(!Application.genuine)
                Application.Quit();
        }
        mSoundScript = SoundScript.Instance;
        // The save must be loaded before the popups are built. The reset button's handler is bound
        // to this particular SaveData object, and the option sliders take their starting values
        // from it.
        mSaveData = SaveAndLoad.Load();
        mSoundScript.SetMusicVolume(mSaveData.mMusicVolume);
        mSoundScript.SetSFXVolume(mSaveData.mSFXVolume);

		mSplashDone = false;

        // When the UI prefab was created on demand, play is already under way, so the splash and
        // menu music are skipped.
        if (mSetToPlay)
        {
            mState = STATE.PLAY;
            mSetToPlay = false;
        }
        else
        {
            mState = STATE.TITLE_SPLASH;
            mSoundScript.PlayMusic(Music.Level_Main_Menu, true);
        }
        mTime = 0;
        mSelectedScene = 1;
        mSelectedLevel = 0;
        mShowPerfect = false;

        // Shared text factory on the FrontEndButtons toolkit; every text instance in this class
        // comes from it.
        mText = new UIText(FrontEndButtons, "Interface/ChillerFont", "ChillerFont.png");
        // Stays hidden here; other code shows it through the MLevelFailedText property.
        mLevelFailedText = mText.addTextInstance("No More `Dillos!", 0, 0);
        mLevelFailedText.positionFromTop(0.5f);
        mLevelFailedText.hidden = true;

        // The scale is the screen size relative to a 1024 reference (2048 in HD), capped at 1 so
        // layouts never grow. For example, a 768 by 1024 screen in non-HD gives (0.75, 1, 1).
        mUIScale.x = Screen.width / (UI.isHD ? 2048f : 1024f);
        if (mUIScale.x > 1f) mUIScale.x = 1f;
        mUIScale.y = Screen.height / (UI.isHD ? 2048f : 1024f);
        if (mUIScale.y > 1f) mUIScale.y = 1f;
        mUIScale.z = 1f;

        // Stretches buttons and sprites 1.5 times vertically on top of mUIScale. ShowBG combines
        // the two factors into vScale.
        mAspectScale.x = 1f;
        mAspectScale.y = 1.5f;
        mAspectScale.z = 1f;

        // The reference size used to turn sprite pixel sizes into the fractional screen positions
        // used below.
        float baseScale = UI.isHD ? 2048f : 1024f;

        // The reset popup sits at 20% from the top, with its text near the top of the popup and
        // the two buttons at the bottom left and bottom right.
        popUpSprites[0] = new UIBackgroundLayout(bgs[9], bgNames[9], bgs[9].layer);
        popUpSprites[0].positionFromTop(0.2f);
        mResetGamePopupText = mText.addTextInstance("You aRe abOUt to deLete aLL\nof yOUr game save data.\n\nDo yOu WAnt to rEsEt?", 0, 0, 1f, -10, Color.white, UITextAlignMode.Center);
        popUpSprites[0].addText(mResetGamePopupText);
        mResetGamePopupText.positionFromTop(0.1f);
        UIButton acceptButton = UIButton.create(bgs[9], "YeahUp.png", "YeahDown.png", 0, 0);
        popUpSprites[0].addChild(acceptButton);
        acceptButton.positionFromBottomLeft(-0.25f, 0.25f);
        // Handlers run in the order they were added, so the save is wiped first. LastMenu then
        // hides the popup and gives focus back to the options screen that SetResetGameState
        // pushed.
        acceptButton.onTouchUpInside += mSaveData.ResetSaveData;
        acceptButton.onTouchUpInside += LastMenu;
        UIButton declineButton = UIButton.create(bgs[9], "NawUp.png", "NawDown.png", 0, 0);
        popUpSprites[0].addChild(declineButton);
        declineButton.positionFromBottomRight(-0.25f, 0.25f);
        declineButton.onTouchUpInside += LastMenu;
        popUpSprites[0].scale = mUIScale;
        popUpSprites[0].hidden = true;

        // The exit popup mirrors the reset popup's layout. Its accept button saves and quits
        // through ReallyExitGame, and its decline button pops back through LastMenu.
        popUpSprites[1] = new UIBackgroundLayout(bgs[9], bgNames[9], bgs[9].layer);
        popUpSprites[1].positionFromTop(0.2f);
        UITextInstance exitText = mText.addTextInstance("ExIT gAMe?\n", 0, 0, 1f, -10, Color.white, UITextAlignMode.Center);
        popUpSprites[1].addText(exitText);
        exitText.positionFromTop(0.1f);
        acceptButton = UIButton.create(bgs[9], "YeahUp.png", "YeahDown.png", 0, 0);
        popUpSprites[1].addChild(acceptButton);
        acceptButton.positionFromBottomLeft(-0.25f, 0.25f);
        acceptButton.onTouchUpInside += PlayButtonSound;
        acceptButton.onTouchUpInside += ReallyExitGame;
        declineButton = UIButton.create(bgs[9], "NawUp.png", "NawDown.png", 0, 0);
        popUpSprites[1].addChild(declineButton);
        declineButton.positionFromBottomRight(-0.25f, 0.25f);
        declineButton.onTouchUpInside += PlayButtonSound;
        declineButton.onTouchUpInside += LastMenu;
        popUpSprites[1].scale = mUIScale;
        popUpSprites[1].hidden = true;

        // The loop bound is NUM_LEVELS (ten), which covers the states TITLE_SPLASH through
        // PURCHASE. Each branch adds that state's widgets to its layout, scales the layout by
        // mUIScale and leaves it hidden.
        for (int i = 0; i < NUM_LEVELS; i++)
        {
            // Scene select, level select and options (indexes 2 to 4) all build their layout from
            // the SCENE_SELECT toolkit and image.
            if(i >= (int)STATE.SCENE_SELECT && i <= (int)STATE.OPTIONS)
            {
                bgSprites[i] = new UIBackgroundLayout(bgs[(int)STATE.SCENE_SELECT], bgNames[(int)STATE.SCENE_SELECT], bgs[(int)STATE.SCENE_SELECT].layer);
            }
            else
            {
                bgSprites[i] = new UIBackgroundLayout(bgs[i], bgNames[i], bgs[i].layer);
            }
            if(i == (int)STATE.TITLE_SPLASH)
            {
                bgSprites[i].scale = mUIScale;
            }
            else if (i == (int)STATE.MAIN_MENU)
            {
                UIButton title_button = UIButton.create(FrontEndButtons, "title_play.png", "title_play_press.png", 0, 0, 5);
                title_button.localScale = mAspectScale;
                bgSprites[i].addChild(title_button);
                title_button.positionFromTopLeft(0.22f, 0.05f);
                title_button.onTouchUpInside += PlayButtonSound;
                // Play goes to scene select and pushes MAIN_MENU, so the scene-select back button
                // returns here.
                title_button.onTouchUpInside += SetSceneSelect;

                title_button = UIButton.create(FrontEndButtons, "title_HowTo.png", "title_HowTo_press.png", 0, 0);
                title_button.localScale = mAspectScale;
                bgSprites[i].addChild(title_button);
                title_button.positionFromTopLeft(0.75f, 0.62f);
                title_button.onTouchUpInside += SetHowToPlayState;

                title_button = UIButton.create(FrontEndButtons, "title_settings.png", "title_settings_press.png", 0, 0);
                title_button.localScale = mAspectScale;
                bgSprites[i].addChild(title_button);
                title_button.positionFromTopLeft(0.75f, 0.732f);
                title_button.onTouchUpInside += SetOptionsState;

                title_button = UIButton.create(FrontEndButtons, "options_back.png", "options_back_press.png", 0, 0);
                title_button.localScale = mAspectScale;
                bgSprites[i].addChild(title_button);
                title_button.positionFromTopLeft(0.75f, 0.844f);
                title_button.onTouchUpInside += PlayButtonSound;
                // On the main menu this back-styled button opens the exit popup instead of going
                // back a level.
                title_button.onTouchUpInside += ExitGame;

                UISprite title_logo = FrontEndButtons.addSprite("title_logo.png", 0, 0, 5);
                bgSprites[i].addChild(title_logo);
                title_logo.positionFromTopLeft(0.067f, 0.46f);
                title_logo.centerize();
                // These coroutines loop forever on this persistent object, so each title animation
                // keeps running for the manager's whole lifetime.
                StartCoroutine (pulseSprite(title_logo));
                
                UISprite title_lids = FrontEndButtons.addSprite("title_lids.png", 0, 0, 5);
                bgSprites[i].addChild(title_lids);
                title_lids.positionFromTopLeft(0.345f, 0.427f);
                title_lids.centerize();
                StartCoroutine (pulseLids(title_lids));

                UISprite title_brows = FrontEndButtons.addSprite("title_brows.png", 0, 0, 5);
                bgSprites[i].addChild(title_brows);
                title_brows.positionFromTopLeft(0.32f, 0.435f);
                title_brows.centerize();
                StartCoroutine (pulseBrows(title_brows));
                
                UISprite title_spark = FrontEndButtons.addSprite("title_spark-1.png", 0, 0, 5, true);
                // Nine frames at 0.15 seconds each, played on the spark sprite placed below.
                title_spark.addSpriteAnimation("anim", 0.150f, "title_spark-1.png", "title_spark-2.png", "title_spark-3.png", "title_spark-4.png", "title_spark-5.png", "title_spark-6.png", "title_spark-7.png", "title_spark-8.png", "title_spark-9.png");
                bgSprites[i].addChild(title_spark);
                title_spark.positionFromTopLeft(0.79f, 0.255f);
                title_spark.playSpriteAnimation("anim", -1);
                bgSprites[i].scale = mUIScale;
            }
            else if (i == (int)STATE.SCENE_SELECT)
            {
                UIButton scene_back = UIButton.create(FrontEndButtons, "options_back.png", "options_back_press.png", 0, 0);
                scene_back.localScale = mAspectScale;
                bgSprites[i].addChild(scene_back);
                scene_back.positionFromTopLeft(0.773f, 0.034f);
                scene_back.onTouchUpInside += LastMenu;

                UISprite title_logo = FrontEndButtons.addSprite("title_logo2.png", 0, 0);
                bgSprites[i].addChild(title_logo);
                title_logo.positionFromTopLeft(0.083f, 0.038f);
                title_logo.centerize();
                StartCoroutine (pulseSprite(title_logo));

                // The ant counter lives on the LEVEL_SELECT toolkit but is a child of the
                // scene-select layout. Its text is filled in by ShowBG each time scene select
                // opens.
                UISprite ant_vial = bgs[(int)STATE.LEVEL_SELECT].addSprite("ant_counter.png", 0, 0);
                ant_vial.localScale = mAspectScale;
                bgSprites[i].addChild(ant_vial);
                ant_vial.positionFromTopLeft(0.651f, 0.248f);

                mAntsCollectedText = mText.addTextInstance("0", 0, 0, mUIScale.x, 1, Color.black, UITextAlignMode.Right, UITextVerticalAlignMode.Middle);
                ant_vial.addText(mAntsCollectedText);
                mAntsCollectedText.positionFromRight(0.12f);

                mSceneScrollable = new UIScrollableVerticalLayout(20);
                // The tile scroller is configured and filled between beginUpdates and endUpdates.
                // It then stays hidden until ShowBG(SCENE_SELECT) unhides it.
                mSceneScrollable.beginUpdates();
                mSceneScrollable.alignMode = UIScrollableVerticalLayout.UIContainerAlignMode.Center;
                mSceneScrollable.pagingEnabled = true;
                mSceneScrollable.pageWidth = 100;
                mSceneScrollable.positionFromTopLeft(0, 0.525f);
                // The scroller is 44.1% of the screen wide and full height; on a 1024-pixel-wide
                // screen that is about 451.6 pixels.
                float scenewidth = Screen.width * 0.441f;
                mSceneScrollable.setSize(scenewidth, Screen.height);
                for(int j = 0; j < NUM_SCENES; j ++)
                {
                    // Tiles are named and tagged by their 1-based scene number (userData j + 1).
                    // SceneSelect later reads that number back from userData.
                    mSceneSelect[j] = UIButton.create(bgs[(int)STATE.LEVEL_SELECT], "theme_img_L" + (j + 1) + ".png", "theme_img_L" + (j + 1) + ".png", 0, 0);
                    mSceneSelect[j].onTouchUpInside += SceneSelect;
                    mSceneSelect[j].userData = j+1;
                    mSceneSelect[j].localScale = mAspectScale;
                    mSceneScrollable.addChild(mSceneSelect[j]);
                }
                mSceneScrollable.localScale = mUIScale;
                mSceneScrollable.endUpdates();
                mSceneScrollable._hidden = true;
                bgSprites[i].scale = mUIScale;
            }
            else if (i == (int)STATE.LEVEL_SELECT)
            {
                // Only the back button and logo are built here. The level grid, movie buttons and
                // ant icons are created on each visit by ShowBG and destroyed by HideBG.
                UIButton level_back = UIButton.create(FrontEndButtons, "options_back.png", "options_back_press.png", 0, 0);
                level_back.localScale = mAspectScale;
                bgSprites[i].addChild(level_back);
                level_back.positionFromTopLeft(0.773f, 0.034f);
                level_back.onTouchUpInside += PlayButtonSound;
                level_back.onTouchUpInside += LastMenu;

                UISprite title_logo = FrontEndButtons.addSprite("title_logo2.png", 0, 0);
                bgSprites[i].addChild(title_logo);
                title_logo.positionFromTopLeft(0.083f, 0.038f);
                title_logo.centerize();
                StartCoroutine (pulseSprite(title_logo));

                bgSprites[i].scale = mUIScale;
            }
            else if (i == (int)STATE.OPTIONS)
            {
                UISprite[] option_labels = new UISprite[2];
                UIButton[] option_buttons = new UIButton[2];
                float optionsLeft = 0.43f;
                float optionsTop = 0.079f;
                // Indexes 0 and 1 become static labels and indexes 2 and 3 become buttons, stacked
                // one sprite height apart. With a 128-pixel sprite in non-HD, index 2 sits at
                // 0.079 + 2 × 128/1024 = 0.329.
                for (int j = 0; j < 4; j++)
                {
                    if (j < 2)
                    {
                        option_labels[j] = UIButtons.addSprite("options_button_OP.png", 0, 0, (int)(bgSprites[i].zIndex - 1f));
                        option_labels[j].localScale = mAspectScale;
                        bgSprites[i].addChild(option_labels[j]);
                        optionsTop = 0.079f + j * option_labels[j].height / baseScale;
                        option_labels[j].positionFromTopLeft(optionsTop, optionsLeft);
                    }
                    else
                    {
                        option_buttons[j - 2] = UIButton.create(UIButtons, "options_button_OP.png", "options_button_OP_press.png", 0, 0, (int)(bgSprites[i].zIndex - 1f));
                        option_buttons[j - 2].localScale = mAspectScale;
                        bgSprites[i].addChild(option_buttons[j - 2]);
                        optionsTop = 0.079f + j * option_buttons[j - 2].height / baseScale;
                        option_buttons[j - 2].positionFromTopLeft(optionsTop, optionsLeft);
                    }
                }

                // Each slider takes the z index of its label, starts at the saved volume and
                // updates the volume live through onChange.
                UISlider music_slider = UISlider.create(UIButtons, "options_slide_handle.png", "options_slider.png", 0, 0, UISliderLayout.Vertical, (int)option_labels[0].zIndex, true);
                bgSprites[i].addChild(music_slider);
                music_slider.positionFromTopLeft(0.15f, 0.6125f);
                music_slider.value = mSaveData.mMusicVolume;
                music_slider.onChange += UpdateMusicVolume;

                UISlider sfx_slider = UISlider.create(UIButtons, "options_slide_handle.png", "options_slider.png", 0, 0, UISliderLayout.Vertical, (int)option_labels[1].zIndex, true);
                bgSprites[i].addChild(sfx_slider);
                sfx_slider.positionFromTopLeft(0.335f, 0.6125f);
                sfx_slider.value = mSaveData.mSFXVolume;
                sfx_slider.onChange += UpdateSFXVolume;

                mMusicVolumeText = mText.addTextInstance("MuSIc", 0, 0, 1f, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
                option_labels[0].addText(mMusicVolumeText);
                mMusicVolumeText.positionFromCenter(0f, -0.25f);
                mfxVolumeText = mText.addTextInstance("SfX", 0, 0, 1f, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
                option_labels[1].addText(mfxVolumeText);
                mfxVolumeText.positionFromCenter(0f, -0.25f);

                mResetGameText = mText.addTextInstance("ReSet GaMe", 0, 0, 1f, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
                option_buttons[0].addText(mResetGameText);
                mResetGameText.positionCenter();
                option_buttons[0].onTouchUpInside += PlayButtonSound;
                option_buttons[0].onTouchUpInside += SetResetGameState;

                mCreditsText = mText.addTextInstance("CreditS", 0, 0, 1f, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
                option_buttons[1].addText(mCreditsText);
                mCreditsText.positionCenter();
                option_buttons[1].onTouchUpInside += PlayButtonSound;
                option_buttons[1].onTouchUpInside += SetCreditsState;

                UIButton options_back = UIButton.create(FrontEndButtons, "options_back.png", "options_back_press.png", 0, 0);
                options_back.localScale = mAspectScale;
                bgSprites[i].addChild(options_back);
                options_back.positionFromTopLeft(0.773f, 0.034f);
                // LastMenu runs first and pops the history, so HideOptionsMenu sees the state
                // being returned to. That is how it knows whether to stop the menu music before
                // saving.
                options_back.onTouchUpInside += LastMenu;
                options_back.onTouchUpInside += HideOptionsMenu;

                UISprite title_logo = FrontEndButtons.addSprite("title_logo2.png", 0, 0);
                bgSprites[i].addChild(title_logo);
                title_logo.positionFromTopLeft(0.083f, 0.038f);
                title_logo.centerize();
                StartCoroutine (pulseSprite(title_logo));

                bgSprites[i].scale = mUIScale;
            }
            else if (i == (int)STATE.HOW_TO_PLAY)
            {
                UIButton howto_back = UIButton.create(FrontEndButtons, "options_back.png", "options_back_press.png", 0, 0);
                howto_back.localScale = mAspectScale;
                bgSprites[i].addChild(howto_back);
                howto_back.positionFromTopLeft(0.773f, 0.034f);
                howto_back.onTouchUpInside += LastMenu;

                bgSprites[i].scale = mUIScale;
            }
            else if (i == (int)STATE.CREDITS)
            {
                UIButton credits_back = UIButton.create(FrontEndButtons, "options_back.png", "options_back_press.png", 0, 0);
                credits_back.localScale = mAspectScale;
                bgSprites[i].addChild(credits_back);
                credits_back.positionFromTopLeft(0.773f, 0.034f);
                credits_back.onTouchUpInside += LastMenu;

                bgSprites[i].scale = mUIScale;
            }
            else if (i == (int)STATE.RESULTS)
            {
                // The results buttons sit at 88% of the height. The replay button restarts the
                // level through HandleTouchScript without any scene change.
                UIButton result_button = UIButton.create(UIButtons, "button_replay_up.png", "button_replay_down.png", 0, 0);
                bgSprites[i].addChild(result_button);
                result_button.positionFromTopLeft(0.88f, 0.03f);
                result_button.zIndex = -1f;
                result_button.onTouchUpInside += ReplayLevel;

                mMovieButton = UIButton.create(UIButtons, "button_closingmovie_up.png", "button_closingmovie_down.png", 0, 0);
                bgSprites[i].addChild(mMovieButton);
                mMovieButton.positionFromTopLeft(0.88f, 0.58f);
                mMovieButton.zIndex = -1f;
                // 22 is 16 + 6. LoadMovie reads bit 16 as Show_Credits and loads build index (22 &
                // 15) + 6 = 12.
                mMovieButton.userData = 22;
                // ClearResults runs first, hiding every tally sprite before the movie scene loads.
                mMovieButton.onTouchUpInside += ClearResults;
                mMovieButton.onTouchUpInside += LoadMovie;

                mMainMenuButton = UIButton.create(UIButtons, "button_mainmenu_up.png", "button_mainmenu_down.png", 0, 0);
                bgSprites[i].addChild(mMainMenuButton);
                mMainMenuButton.positionFromTopLeft(0.88f, 0.38f);
                mMainMenuButton.onTouchUpInside += ClearResults;
                mMainMenuButton.onTouchUpInside += ReturnToMainMenu;
                mMainMenuButton.zIndex = -1f;

                mNextLevelButton = UIButton.create(UIButtons, "button_nextlevel_up.png", "button_nextlevel_down.png", 0, 0);
                bgSprites[i].addChild(mNextLevelButton);
                mNextLevelButton.positionFromTopLeft(0.88f, 0.68f);
                mNextLevelButton.zIndex = -1f;
                mNextLevelButton.onTouchUpInside += NextLevel;

                mBoardScore = mText.addTextInstance("0", 0, 0, mUIScale.x);
                bgSprites[i].addText(mBoardScore);
                mBoardScore.color = Color.black;
                mBoardScore.positionFromTopLeft(0.262f, 0.863f);
                mBoardScore.zIndex = -3f;
                mDilloBonus = mText.addTextInstance("0", 0, 0, mUIScale.x);
                bgSprites[i].addText(mDilloBonus);
                mDilloBonus.color = Color.black;
                mDilloBonus.positionFromTopLeft(0.359f, 0.863f);
                mDilloBonus.zIndex = -3f;
                mPowerUpBonus = mText.addTextInstance("0", 0, 0, mUIScale.x);
                bgSprites[i].addText(mPowerUpBonus);
                mPowerUpBonus.color = Color.black;
                mPowerUpBonus.positionFromTopLeft(0.455f, 0.863f);
                mPowerUpBonus.zIndex = -3f;
                mAntBonus = mText.addTextInstance("0", 0, 0, mUIScale.x);
                bgSprites[i].addText(mAntBonus);
                mAntBonus.color = Color.black;
                mAntBonus.positionFromTopLeft(0.552f, 0.863f);
                mAntBonus.zIndex = -3f;
                mTotalScore = mText.addTextInstance("0", 0, 0, mUIScale.x);
                bgSprites[i].addText(mTotalScore);
                mTotalScore.color = Color.black;
                mTotalScore.positionFromTopLeft(0.698f, 0.863f);
                mTotalScore.zIndex = -3f;

                // The large Perfect star stays hidden until the PERFECT phase of ShowResults. Its
                // text is parented to it, so the two appear and scale together.
                mPerfect = UIButtons.addSprite("results_Star_Large.png", 0, 0, 4, true);
                mPerfect.localScale = mAspectScale;
                mPerfect.positionFromCenter(0.25f, -0.25f);
                mPerfect.zIndex = 0f;
                mPerfectText = mText.addTextInstance("PerFecT", 0, 0, 1, 0, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
                mPerfect.addText(mPerfectText);
                mPerfectText.zIndex = -3f;
                mPerfectText.positionCenter();
                mPerfect.hidden = true;
                mPerfect.scale = mUIScale;

                // Dillo box index j * NUM_LEVELS + k sits in row j and column k. For example,
                // index 13 (j = 1, k = 3) sits at top 0.297 + 50/1024 ≈ 0.346 and left 0.14 + 3 ×
                // 42/1024 ≈ 0.263.
                float firstColumnLeft = 0.14f, firstRowTop = 0.297f, colSpacing = (42f / 1024f), rowSpacing = (50f / 1024f);
                for (int j = 0, k = 0; j < 2; j++)
                {
                    for (k = 0; k < NUM_LEVELS; k++)
                    {
                        mDilloBoxes[j * NUM_LEVELS + k] = UIButtons.addSprite("results_Square_small.png", 0, 0, 5);
                        mDilloBoxes[j * NUM_LEVELS + k].positionFromTopLeft(firstRowTop + (j*rowSpacing), firstColumnLeft + (k*colSpacing));
                        mDilloBoxes[j * NUM_LEVELS + k].localScale = mUIScale;
                        mDilloBoxes[j * NUM_LEVELS + k].hidden = true;
                        mUsedDillos[j * NUM_LEVELS + k] = UIButtons.addSprite("results_Markings_Green.png", 0, 0, 5);
                        mUsedDillos[j * NUM_LEVELS + k].positionFromTopLeft(firstRowTop + (j * rowSpacing), firstColumnLeft + (k * colSpacing));
                        mUsedDillos[j * NUM_LEVELS + k].localScale = mUIScale;
                        mUsedDillos[j * NUM_LEVELS + k].hidden = true;
                    }
                }
                // The same position variables are reused for the power-up row and then for the ant
                // row, which share the wider 135/1024 column spacing.
                firstRowTop = 0.445f;
                colSpacing = (135f / 1024f);
                for (int j = 0; j < 3; j++)
                {
                    mPowerUPBoxes[j] = UIButtons.addSprite("results_Square_big.png", 0, 0, 5);
                    mPowerUPBoxes[j].positionFromTopLeft(firstRowTop, firstColumnLeft + (j * colSpacing));
                    mPowerUPBoxes[j].localScale = mUIScale;
                    mPowerUPBoxes[j].hidden = true;
                    mUsedPU[j] = UIButtons.addSprite("results_Markings_Blue.png", 0, 0, 5);
                    mUsedPU[j].positionFromTopLeft(firstRowTop, firstColumnLeft + (j * colSpacing));
                    mUsedPU[j].localScale = mUIScale;
                    mUsedPU[j].hidden = true;
                }
                firstRowTop = 0.544f;
                for(int j = 0; j < 3; j ++)
                {
                    mAntBoxes[j] = UIButtons.addSprite("results_Square_big.png", 0, 0, 5);
                    mAntBoxes[j].positionFromTopLeft(firstRowTop, firstColumnLeft + (j * colSpacing));
                    mAntBoxes[j].localScale = mUIScale;
                    mAntBoxes[j].hidden = true;
                    mUsedAnts[j] = UIButtons.addSprite("results_Markings_Red.png", 0, 0, 5);
                    mUsedAnts[j].positionFromTopLeft(firstRowTop, firstColumnLeft + (j * colSpacing));
                    mUsedAnts[j].localScale = mUIScale;
                    mUsedAnts[j].hidden = true;
                }

                // The stars start centred on the screen. ShowResultsButtons reparents each pair
                // onto its target box on every results screen.
                firstColumnLeft = 0.5f;
                firstRowTop = 0.5f;
                for (int j = 0; j < 3; j++)
                {
                    mStars[j] = UIButtons.addSprite("results_Star_Indicator.png", 0, 0, 4, true);
                    mStars[j].positionFromCenter(firstRowTop, firstColumnLeft);
                    mStars[j].localScale = mUIScale;
                    mStars[j].hidden = true;

                    mGoldStars[j] = UIButtons.addSprite("results_Star_Medium.png", 0, 0, 4, true);
                    mGoldStars[j].positionFromCenter(firstRowTop, firstColumnLeft);
                    mGoldStars[j].localScale = mUIScale;
                    mGoldStars[j].hidden = true;
                }
                bgSprites[i].scale = mUIScale;
            }
            else if (i == (int)STATE.PAUSE)
            {
                bgSprites[i].positionFromTop(0.1f);
                // In HD the pause layout's width and height are doubled after positioning.
                if (UI.isHD)
                {
                    bgSprites[i].height = bgSprites[i].height * 2;
                    bgSprites[i].width = bgSprites[i].width * 2;
                }

                UIButton resume_button = UIButton.create(UIButtons, "options_button_OP.png", "options_button_OP_press.png", 0, 0);
                // Pause buttons use 75% of the aspect scale and z index 5. They are spaced 22%
                // apart starting 10% from the top.
                resume_button.localScale = new Vector3(mAspectScale.x * 0.75f, mAspectScale.y * 0.75f, 1f);
                bgSprites[i].addChild(resume_button);
                resume_button.positionFromTop(0.1f);
                resume_button.zIndex = 5f;
                // LastMenu pops back to PLAY, which was pushed by the escape handling in Update,
                // and ResumeGame then tells the gameplay script to continue.
                resume_button.onTouchUpInside += LastMenu;
                resume_button.onTouchUpInside += ResumeGame;

                UIButton options_button = UIButton.create(UIButtons, "options_button_OP.png", "options_button_OP_press.png", 0, 0);
                options_button.localScale = new Vector3(mAspectScale.x * 0.75f, mAspectScale.y * 0.75f, 1f);
                bgSprites[i].addChild(options_button);
                options_button.positionFromTop(0.32f);
                options_button.zIndex = 5f;
                // Opening options from pause pushes PAUSE. SetOptionsState starts the menu music,
                // and LastMenu stops it again on the way back to pause.
                options_button.onTouchUpInside += SetOptionsState;

                UIButton levelselect_button = UIButton.create(UIButtons, "options_button_OP.png", "options_button_OP_press.png", 0, 0);
                levelselect_button.localScale = new Vector3(mAspectScale.x * 0.75f, mAspectScale.y * 0.75f, 1f);
                bgSprites[i].addChild(levelselect_button);
                levelselect_button.positionFromTop(0.54f);
                levelselect_button.zIndex = 5f;
                levelselect_button.onTouchUpInside += PlayButtonSound;
                levelselect_button.onTouchUpInside += SetLevelSelect;

                UIButton mainmenu_button = UIButton.create(UIButtons, "options_button_OP.png", "options_button_OP_press.png", 0, 0);
                mainmenu_button.localScale = new Vector3(mAspectScale.x * 0.75f, mAspectScale.y * 0.75f, 1f);
                bgSprites[i].addChild(mainmenu_button);
                mainmenu_button.positionFromTop(0.76f);
                mainmenu_button.zIndex = 5f;
                mainmenu_button.onTouchUpInside += PlayButtonSound;
                mainmenu_button.onTouchUpInside += ReturnToMainMenu;

                mResumeGameText = mText.addTextInstance("ReSume", 0, 0, 1f, 1, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
                resume_button.addText(mResumeGameText);
                mResumeGameText.positionCenter();
                mResumeGameText.zIndex = 1f;
                mOptionsText = mText.addTextInstance("OpTionS", 0, 0, 1f, -1, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
                options_button.addText(mOptionsText);
                mOptionsText.positionCenter();
                mLevelSelectText = mText.addTextInstance("LeVel SeLecT", 0, 0, 1f, -1, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
                levelselect_button.addText(mLevelSelectText);
                mLevelSelectText.positionCenter();
                mMainMenuText = mText.addTextInstance("MaIn MenU", 0, 0, 1f, -1, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
                mainmenu_button.addText(mMainMenuText);
                mMainMenuText.positionCenter();
                bgSprites[i].scale = mUIScale;
            }
            // Every layout built here starts hidden; the Show* methods reveal them when their
            // state becomes current.
            bgSprites[i].hidden = true;
        }
    }

    /// <summary>
    /// Waits a whole number of seconds from 1 to 4 (the integer Random.Range excludes 5). It then
    /// grows the sprite by 5% over 0.3 seconds with autoreverse, and the loop starts the next wait
    /// without waiting for the animation to finish.
    /// </summary>
    IEnumerator pulseSprite(UISprite sprite)
    {
        while(true)
        {
            int seconds = Random.Range(1, 5 );
            yield return new WaitForSeconds(seconds);
            UIAnimation ani = sprite.scaleFromTo(0.3f, mUIScale, new Vector3(mUIScale.x * 1.05f, mUIScale.y * 1.05f, 1f), Easing.Linear.easeInOut);
            ani.autoreverse = true;
        }
    }

    /// <summary>
    /// Like pulseSprite, but it fades the lids from transparent to opaque over 0.1 seconds and
    /// back, after each random 1 to 4 second wait.
    /// </summary>
    IEnumerator pulseLids(UISprite sprite)
    {
        while (true)
        {
            int seconds = Random.Range(1, 5);
            yield return new WaitForSeconds(seconds);
            UIAnimation ani = sprite.alphaFromTo(0.1f, 0f, 1f, Easing.Linear.easeIn);
            ani.autoreverse = true;
        }
    }

    /// <summary>
    /// It nudges the sprite 10 units and back after a random 1–4 second wait.
    /// </summary>
    IEnumerator pulseBrows(UISprite sprite)
    {
        // The position is captured once before the loop, so every return move targets the same
        // spot and repeated nudges cannot drift.
        Vector3 origP = sprite.localPosition;
        while (true)
        {
            int seconds = Random.Range(1, 5);
            yield return new WaitForSeconds(seconds);
            UIAnimation ani = sprite.positionTo(0.1f, new Vector3(origP.x, origP.y+10f, origP.z), Easing.Linear.easeIn);
            yield return ani.chain();
            ani = sprite.positionTo(0.1f, origP, Easing.Linear.easeIn);
            yield return ani.chain();
        }
    }

	// Update is called once per frame
	void Update () 
    {
        // Each Show* method reveals its layout only while it is hidden, so per-state setup in
        // ShowBG runs once per entry into a state, not once per frame.
        switch (mState)
        {
            case STATE.TITLE_SPLASH:
                ShowSplash();
                break;
            case STATE.MAIN_MENU:
                // While escape is held on the main menu, this opens the exit popup, which pushes
                // MAIN_MENU.
                if(Input.GetKey("escape"))
                    ExitGame(null);
                ShowMainMenu();
                break;
            case STATE.SCENE_SELECT:
                ShowSceneSelect();
                break;
            case STATE.LEVEL_SELECT:
                ShowLevelSelect();
                break;
            case STATE.HOW_TO_PLAY:
                ShowHowToPlay();
                break;
            case STATE.OPTIONS:
                ShowOptions();
                break;
            case STATE.CREDITS:
                ShowCredits();
                break;
            case STATE.PLAY:
                if (Input.GetKey("escape"))
                {
                    // Escape during play pauses the gameplay script, then pushes PLAY and switches
                    // to PAUSE. From the next frame the state is PAUSE, so a held key does not
                    // trigger this again.
                    GameObject gameController = GameObject.FindWithTag("GameController");
                    HandleTouchScript handleTouchScript = gameController.GetComponent<HandleTouchScript>();
                    handleTouchScript.PauseGame(null);
                    SetPauseState(null);
                }
                break;
            case STATE.PURCHASE:
                break;
            case STATE.RESULTS:
                ShowResults();
                break;
            case STATE.PAUSE:
                ShowPause();
                break;
            case STATE.RESET_GAME_POPUP:
                break;
            // Any state without a case, such as EXIT_GAME_POPUP, falls through to here and is set
            // to TITLE_SPLASH. Once mSplashDone is true, ShowSplash does nothing in that state.
            default:
                mState = STATE.TITLE_SPLASH;
                break;
        }
	}
    /// <summary>
    /// A missing layout (PLAY and the popup states have none) counts as not showing.
    /// </summary>
    bool ShowingBG(STATE state)
    {
        if(bgSprites[(int)state] == null || bgSprites[(int)state].hidden)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Besides hiding the layout, this destroys the sprites ShowBG created for the screen, so the
    /// next visit rebuilds them from current save data.
    /// </summary>
    void HideBG(STATE hide)
    {
        switch (hide)
        {
            case STATE.SCENE_SELECT:
                if(!mSceneScrollable._hidden)
                {
                    mSceneScrollable._hidden = true;
                }
                for (int i = 0; i < NUM_SCENES; ++i )
                {
                    if (mSceneLocked[i] != null)
                    {
                        mSceneLocked[i].destroy();
                        mSceneLocked[i] = null;
                    }
                }
                break;
            case STATE.LEVEL_SELECT:
                // Level select is torn down without null checks on mLevelSelect and the ten
                // buttons, so this case depends on ShowBG(LEVEL_SELECT) having run since the last
                // teardown.
                mLevelSelect.destroy();
                if(mIntroMovieButton != null)
                {
                    mIntroMovieButton.destroy();
                    mIntroMovieButton = null;
                }
                if (mOutroMovieButton != null)
                {
                    mOutroMovieButton.destroy();
                    mOutroMovieButton = null;
                }
                for(int i = 0; i < NUM_LEVELS; ++i)
                {
                    mLevelSelectButtons[i].destroy();
                    if (mLevelPerfectStars[i] != null)
                    {
                        mLevelPerfectStars[i].destroy();
                        mLevelPerfectStars[i] = null;
                    }
                    for(int j = 0; j < 3; ++j)
                    {
                        if(mLevelAnt[i,j] != null)
                        {
                            mLevelAnt[i, j].destroy();
                            mLevelAnt[i, j] = null;
                        }
                    }
                }
                break;
            case STATE.RESULTS:
                break;
        }

        // PLAY and the popup states have no layout, so the method returns once any per-state
        // cleanup is done.
        if (bgSprites[(int)hide] == null)
            return;

        if(!bgSprites[(int)hide].hidden)
        {
            bgSprites[(int)hide].hidden = true;
        }
    }

    void ShowBG(STATE show)
    {
        if (bgSprites[(int)show] == null)
            return;

        if (bgSprites[(int)show].hidden)
        {
            bgSprites[(int)show].hidden = false;
        }
        // Combined per-axis scale for sprites created on demand. For example, mUIScale (0.75, 1)
        // with the aspect scale gives (0.75, 1.5, 1).
        Vector3 vScale = new Vector3(mUIScale.x * mAspectScale.x, mUIScale.y * mAspectScale.y, 1f);
        switch(show)
        {
            case STATE.SCENE_SELECT:
                if(mSceneScrollable._hidden)
                {
                    mSceneScrollable._hidden = false;
                    mSceneScrollable.inFocus = true;
                }
                // Scene 0 (theme 1) is always open, so lock icons start at index 1. Unlocked
                // scenes leave their slot empty, and HideBG destroys and clears only the non-null
                // entries.
                for (int i = 1; i < NUM_SCENES; ++i )
                {
                    if(!mSaveData.GetIsSceneUnlocked(i))
                    {
                        mSceneLocked[i] = bgs[(int)STATE.LEVEL_SELECT].addSprite("theme_locked.png", 0, 0);
                        mSceneLocked[i].scale = vScale;
                        mSceneLocked[i].parentUIObject = mSceneSelect[i];
                        mSceneLocked[i].positionFromBottomLeft(0.08f, 0.04f);
                    }
                }
                // Adds up the collected ants over all NUM_SCENES × NUM_LEVELS levels. The fixed
                // total of 150 equals 5 × 10 × 3, three ants per level.
                int ants = 0;
                for (int i = 0; i < NUM_SCENES; ++i)
                {
                    for (int j = 0; j < NUM_LEVELS; ++j)
                    {
                        ants += mSaveData.mPlayerLevelInfo[i, j].mAntsCollected;
                    }
                }
                int totalAnts = 150;
                mAntsCollectedText.text = ""+ants+"/"+totalAnts;
                break;
            case STATE.LEVEL_SELECT:
                // The banner for the chosen scene reuses that scene's tile image, named by its
                // 1-based number.
                mLevelSelect = bgs[(int)STATE.LEVEL_SELECT].addSprite("theme_img_L" + mSelectedScene + ".png", 0, 0);
                mLevelSelect.positionFromTopLeft(0.05f, 0.437f);
                mLevelSelect.scale = vScale;
                string boxIcon_Locked = "level_box_locked.png";
                string boxIcon_Unlocked = "level_box_unlocked.png";
                string boxIcon_Done = "level_box_completed.png";
                float baseScale = UI.isHD ? 2048f : 1024f;

                UITextInstance t = null;
                // + binds tighter than <<, so this tests bit (scene + 6); for scene 2 that is bit
                // 8, the same number as the movie build index LoadMovie uses for that scene. Both
                // movie buttons are left out when level select was opened from the pause menu.
                if ((mSaveData.mStoriesWatched & (1 << mSelectedScene+6)) != 0 && (STATE)mLastState[mLastState.Count-1] != STATE.PAUSE)
                {
                    mIntroMovieButton = UIButton.create(bgs[(int)STATE.LEVEL_SELECT], boxIcon_Done, boxIcon_Done, 0, 0);
                    mIntroMovieButton.positionFromTopLeft(0.522f, 0.034f);
                    // << binds tighter than |, so this is scene | 32. For scene 3 the value is 35:
                    // LoadMovie finds bit 32 set, chooses Show_LevelSelect and loads build index
                    // (35 & 15) + 6 = 9.
                    mIntroMovieButton.userData = mSelectedScene | 1 << 5;
                    mIntroMovieButton.onTouchUpInside += LoadMovie;
                    t = mText.addTextInstance("Intro", 0, 0, 1f, 0, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
                    t.parentUIObject = mIntroMovieButton;
                    t.positionCenter();
                    mIntroMovieButton.addText(t);
                    mIntroMovieButton.localScale = vScale;
                }
                // The Outro button appears only in scene 5, once level index 9 of save row 4 is
                // INCOMPLETE or better and bit 12 of mStoriesWatched is set.
                if (mSelectedScene == 5 && mSaveData.mPlayerLevelInfo[4, 9].mCompletion >= SaveData.LevelCompletion.INCOMPLETE && (mSaveData.mStoriesWatched & (1 << 12)) != 0 && (STATE)mLastState[mLastState.Count-1] != STATE.PAUSE)
                {
                    mOutroMovieButton = UIButton.create(bgs[(int)STATE.LEVEL_SELECT], boxIcon_Done, boxIcon_Done, 0, 0);
                    // Positioned one intro-button width times 1.1 to the right of the Intro
                    // button, so this placement depends on mIntroMovieButton having been created
                    // above.
                    mOutroMovieButton.positionFromTopLeft(0.522f, 0.034f + ((mIntroMovieButton.width / baseScale) * 1.1f));
                    // 6 | 32 = 38: LoadMovie chooses Show_LevelSelect and loads build index (38 &
                    // 15) + 6 = 12.
                    mOutroMovieButton.userData = 6 | 1 << 5;
                    mOutroMovieButton.onTouchUpInside += LoadMovie;
                    t = mText.addTextInstance("Outro", 0, 0, 1f, 0, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
                    t.parentUIObject = mOutroMovieButton;
                    t.positionCenter();
                    mOutroMovieButton.addText(t);
                    mOutroMovieButton.localScale = vScale;
                }
                string boxIcon;
                for (int i = 0; i < NUM_LEVELS; ++i)
                {
                    boxIcon = boxIcon_Locked;
                    // The second test overrides the first, so the icon is locked below UNLOCKED,
                    // unlocked at exactly UNLOCKED, and completed at INCOMPLETE or above.
                    if (mSaveData.mPlayerLevelInfo[mSelectedScene-1, i].mCompletion == SaveData.LevelCompletion.UNLOCKED) boxIcon = boxIcon_Unlocked;
                    if (mSaveData.mPlayerLevelInfo[mSelectedScene-1, i].mCompletion >= SaveData.LevelCompletion.INCOMPLETE) boxIcon = boxIcon_Done;
                    mLevelSelectButtons[i] = UIButton.create(bgs[(int)STATE.LEVEL_SELECT], boxIcon, boxIcon, 0, 0);
                    // Five buttons per row, with rows two button-heights apart and columns 1.1
                    // widths apart. With a 100-pixel button in non-HD, i = 7 (row 1, column 2)
                    // sits at top ≈ 0.522 + 0.195 = 0.717 and left ≈ 0.37 + 0.215 = 0.585.
                    mLevelSelectButtons[i].positionFromTopLeft(0.522f + ((mLevelSelectButtons[i].height / baseScale) * (i/5) * 2f), 0.37f + ((mLevelSelectButtons[i].width / baseScale) * (i%5) * 1.1f));
                    mLevelSelectButtons[i].onTouchUpInside += LevelSelect;
                    mLevelSelectButtons[i].userData = i;
                    UITextInstance t2 = mText.addTextInstance("" + (i + 1), 0, 0, 1f, -2, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
                    t2.parentUIObject = mLevelSelectButtons[i];
                    t2.positionCenter();
                    mLevelSelectButtons[i].localScale = vScale;
                    mLevelSelectButtons[i].addText(t2);
                    if (mSaveData.mPlayerLevelInfo[mSelectedScene-1, i].mCompletion == SaveData.LevelCompletion.PERFECT)
                    {
                        mLevelPerfectStars[i] = UIButtons.addSprite("results_Star_Medium.png", 0, 0);
                        mLevelPerfectStars[i].localScale = vScale;
                        mLevelPerfectStars[i].parentUIObject = mLevelSelectButtons[i];
                        mLevelPerfectStars[i].positionFromTopLeft(-0.27f, -0.15f);
                        mLevelPerfectStars[i].zIndex = -2f;
                    }
                    // One ant icon per collected ant, stepped 0.15 leftward from 0.75. mLevelAnt
                    // has three slots per level, so a count above 3 would not fit.
                    int levelAnts = mSaveData.mPlayerLevelInfo[mSelectedScene - 1, i].mAntsCollected;
                    for (int j = 0; j < levelAnts; ++j)
                    {
                        mLevelAnt[i, j] = bgs[(int)STATE.LEVEL_SELECT].addSprite("level_ant.png", 0, 0);
                        mLevelAnt[i, j].localScale = vScale;
                        mLevelAnt[i, j].parentUIObject = mLevelSelectButtons[i];
                        mLevelAnt[i, j].positionFromTopLeft(0.6f, 0.75f - 0.15f*j);
                        mLevelAnt[i, j].zIndex = -2f;
                    }
                }
                break;
            case STATE.RESULTS:
                // After the last level of the last scene (index 9 of scene NUM_SCENES), only
                // replay and the closing-movie button are offered. Every other level gets Next
                // Level and Main Menu instead.
                if (mSelectedLevel == 9 && mSelectedScene == NUM_SCENES)
                {
                    mNextLevelButton.hidden = true;
                    mMainMenuButton.hidden = true;
                    mMovieButton.hidden = false;
                }
                else
                {
                    mNextLevelButton.hidden = false;
                    mMainMenuButton.hidden = false;
                    mMovieButton.hidden = true;
                }
                break;
        }
    }

    void ShowSplash()
    {
        if (!animStart)
        {
            // The splash fades in from transparent over 1.5 seconds, starting on the first frame
            // only.
            bgSprites[(int)STATE.TITLE_SPLASH].background.alphaFromTo(1.5f, 0f, 1f, Easing.Linear.easeIn);
            animStart = true;
        }
        if (!mSplashDone)
        {
            if (!ShowingBG(STATE.TITLE_SPLASH))
            {
                ShowBG(STATE.TITLE_SPLASH);
            }

            mTime += Time.deltaTime;
            // After 4 seconds the state advances by one. ShowSplash only runs in TITLE_SPLASH, so
            // the next state is MAIN_MENU, and the splash is marked done and hidden.
            if (mTime > 4f)
            {
                mState++;
                mTime = 0;
				if (mState == STATE.MAIN_MENU) {
					mSplashDone = true;
					HideBG(STATE.TITLE_SPLASH);
				}
			}
		}
    }

    void ShowMainMenu()
    {
        if (!ShowingBG(STATE.MAIN_MENU))
        {
            ShowBG(STATE.MAIN_MENU);
        }
    }
    void ShowSceneSelect()
    {
        if (!ShowingBG(STATE.SCENE_SELECT))
        {
            ShowBG(STATE.SCENE_SELECT);
        }
    }
    void ShowLevelSelect()
    {
        if (!ShowingBG(STATE.LEVEL_SELECT))
        {
            ShowBG(STATE.LEVEL_SELECT);
        }
    }
    void ShowOptions()
    {
        if (!ShowingBG(STATE.OPTIONS))
        {
            ShowBG(STATE.OPTIONS);
        }
    }
    void ShowCredits()
    {
        if (!ShowingBG(STATE.CREDITS))
        {
            ShowBG(STATE.CREDITS);
        }
    }

    void ShowHowToPlay()
    {
        if (!ShowingBG(STATE.HOW_TO_PLAY))
        {
            ShowBG(STATE.HOW_TO_PLAY);
        }
    }

    void ShowResults()
    {
        if (!ShowingBG(STATE.RESULTS))
        {
            ShowBG(STATE.RESULTS);
        }
        // The tally advances one step every 0.5 seconds. The time accumulated within the frame
        // that passes the threshold is discarded when mTime resets.
        mTime += Time.deltaTime;
        if (mTime < 0.5f)
            return;
        
        mTime = 0f;
        switch(mAnimateState)
        {
            case ANIMATE.DILLOS:
                // The marker is revealed before the count is compared. Example with 3 dillos, 1
                // power-up and 2 ants used: ticks 1 to 3 reveal the dillo markers and switch to
                // POWERUPS; tick 4 reveals the power-up; tick 5 switches to ANTS; ticks 6 and 7
                // reveal the ants; tick 8 switches to PERFECT; tick 9 finishes, about 4.5 seconds
                // in total.
                mUsedDillos[mDillosColored++].hidden = false;
                mSoundScript.PlaySFX(SoundFX.RESULTS_COUNTER);
                if (mDillosColored == mNumDillosUsed)
                {
                    mAnimateState = ANIMATE.POWERUPS;
                    if(mShowPerfectDillos)
                    {
                        mStars[0].hidden = true;
                        mGoldStars[0].hidden = false;
                        mGoldStars[0].scaleFromTo(0.5f, new Vector3(0f, 0f, 0f), mUIScale, Easing.Linear.easeInOut);
                    }
                }
                break;
            case ANIMATE.POWERUPS:
                // The count is compared before any marker is revealed, so zero power-ups used
                // moves straight to ANTS on the first tick of this phase.
                if (mPowerupsColored == mNumPUUsed)
                {
                    mAnimateState = ANIMATE.ANTS;
                    if (mShowPerfectPUs)
                    {
                        mStars[1].hidden = true;
                        mGoldStars[1].hidden = false;
                        mGoldStars[1].scaleFromTo(0.5f, new Vector3(0f, 0f, 0f), mUIScale, Easing.Linear.easeInOut);
                    }
                }
                else
                {
                    mUsedPU[mPowerupsColored++].hidden = false;
                    mSoundScript.PlaySFX(SoundFX.RESULTS_COUNTER);
                }
                break;
            case ANIMATE.ANTS:
                // Ants also test for zero explicitly, so a level with no ants used passes straight
                // to PERFECT.
                if (mNumAntsUsed == 0 || mAntsColored == mNumAntsUsed)
                {
                    mAnimateState = ANIMATE.PERFECT;
                    if (mShowPerfectAnts)
                    {
                        mStars[2].hidden = true;
                        mGoldStars[2].hidden = false;
                        mGoldStars[2].scaleFromTo(0.5f, new Vector3(0f, 0f, 0f), mUIScale, Easing.Linear.easeInOut);
                    }
                }
                else
                {
                    mUsedAnts[mAntsColored++].hidden = false;
                    mSoundScript.PlaySFX(SoundFX.RESULTS_COUNTER);
                }
                break;
            case ANIMATE.PERFECT:
                if(mShowPerfect)
                {
                    mPerfect.hidden = false;
                    mSoundScript.PlaySFX(SoundFX.PERFECT);
                    // The banner scales from 1 to 2 over 0.5 seconds and autoreverses;
                    // mShowPerfect is the value passed by the caller, independent of the three
                    // category stars.
                    UIAnimation ani = mPerfect.scaleFromTo(0.5f, new Vector3(1f, 1f, 1f), new Vector3(2f, 2f, 2f), Easing.Linear.easeInOut);
                    ani.autoreverse = true;
                }
                else
                {
                    mPerfect.hidden = true;
                }
                mAnimateState = ANIMATE.DONE;
                break;
            case ANIMATE.DONE:
                break;
        }
    }

    void ShowPause()
    {
        if (!ShowingBG(STATE.PAUSE))
        {
            ShowBG(STATE.PAUSE);
        }
    }

    public void ReturnToMainMenu(UIButton sender)
    {
        // Restores normal time speed before the menu scene loads.
        if(Time.timeScale != 1f)
        {
            Time.timeScale = 1f;
        }
        // Loads the main menu scene and frees unused assets. This persistent manager then hides
        // the current screen, resets its state and clears the history, since going back past this
        // point is not allowed.
        Application.LoadLevel((int)Scenes.Main_Menu);
        Resources.UnloadUnusedAssets();
        HideBG(mState);
        mState = STATE.MAIN_MENU;
        mLastState.Clear();
        mSoundScript.PlayMusic(Music.Level_Main_Menu, true);
    }

    /// <summary>
    /// Called when a level ends. It switches to RESULTS, resets the tally, fills in the score texts
    /// and stores the targets that ShowResults counts up to. The results layout itself appears on
    /// the next Update through ShowBG.
    /// </summary>
    public void ShowResultsScreen(int dilloBonus, int powerBonus, int antBonus, int totalScore, bool perfect, int antsUsed, int numTotalDillos, int numPerfectDillos, int numDillosUsed, int numTotalPU, int numPerfectPU, int numPUUsed, Vector3 lastX)
    {
        mState = STATE.RESULTS;
        mAnimateState = ANIMATE.DILLOS;
        mAntsColored = mPowerupsColored = mDillosColored = 0;
        mTime = 0f;
        ShowResultsButtons(numTotalDillos, numPerfectDillos, numTotalPU, numPerfectPU);
        // The board score comes from the level number alone: level index 4 shows "+500".
        mBoardScore.text = "+" + ((mSelectedLevel+1)*100);
        mDilloBonus.text = "+" + dilloBonus;
        mPowerUpBonus.text = "+" + powerBonus;
        mAntBonus.text = "+" + antBonus;
        mTotalScore.text = "" + totalScore + "!";
        mPerfect.hidden = true;
        mShowPerfect = perfect;
        // Dillos are perfect when the perfect count equals the number used. Power-ups also need at
        // least one power-up in the level. Ants are perfect only when all three were used.
        mShowPerfectDillos = numPerfectDillos == numDillosUsed;
        mShowPerfectPUs = numTotalPU > 0 && numPerfectPU == numPUUsed;
        mShowPerfectAnts = antsUsed == 3;
        mNumDillosUsed = numDillosUsed;
        mNumPUUsed = numPUUsed;
        mNumAntsUsed = antsUsed;

        Vector3 p = Camera.main.WorldToScreenPoint(lastX);
        // Unity's screen y grows upward from the bottom. This converts it to a distance from the
        // top edge, with downward as negative: on a 1024-high screen, p.y = 1000 becomes -24.
        p.y = -(Screen.height - p.y);
        p.z = 1;

        // Over 0.5 seconds the results panel flies from the screen point of lastX to the origin
        // while growing from zero to mUIScale.
        bgSprites[(int)STATE.RESULTS].background.positionFromTo(0.5f, new Vector3(p.x, p.y, 1), new Vector3(0f, 0f, 1f), Easing.Linear.easeIn);
        bgSprites[(int)STATE.RESULTS].background.scaleFromTo(0.5f, new Vector3(0f, 0f, 0f), mUIScale, Easing.Linear.easeIn);
    }

    /// <summary>
    /// Every Set*State method follows the same order: hide the current layout, push the current
    /// state, then switch. ShowBG for the new state runs on the next Update.
    /// </summary>
    public void SetHowToPlayState(UIButton sender)
    {
        mSoundScript.PlaySFX(SoundFX.UI_SELECT);
        HideBG(mState);
        mLastState.Add(mState);
        mState = STATE.HOW_TO_PLAY;
    }
    public void SetOptionsState(UIButton sender)
    {
        mSoundScript.PlaySFX(SoundFX.UI_SELECT);
        // Opening options restarts the menu music even when coming from pause. LastMenu and
        // HideOptionsMenu stop it on the way back.
        mSoundScript.PlayMusic(Music.Level_Main_Menu, true);
        HideBG(mState);
        mLastState.Add(mState);
        mState = STATE.OPTIONS;
    }
    public void SetPauseState(UIButton sender)
    {
        HideBG(mState);
        mLastState.Add(mState);
        mState = STATE.PAUSE;
    }
    public void SetSceneSelect(UIButton sender)
    {
        HideBG(mState);
        mLastState.Add(mState);
        mState = STATE.SCENE_SELECT;
    }
    public void SetLevelSelect(UIButton sender)
    {
        HideBG(mState);
        mLastState.Add(mState);
        mState = STATE.LEVEL_SELECT;
        mSoundScript.PlayMusic(Music.Level_Main_Menu, true);
    }
    /// <summary>
    /// Volume changes are written into mSaveData here but are saved to storage only by
    /// HideOptionsMenu, ReallyExitGame or UpdateLevelInfo.
    /// </summary>
    public void UpdateMusicVolume(UISlider sender, float value)
    {
        mSoundScript.SetMusicVolume(value);
        mSaveData.mMusicVolume = value;
    }

    public void UpdateSFXVolume(UISlider sender, float value)
    {
        mSoundScript.SetSFXVolume(value);
        // Plays a sample effect on each slider change so the new level can be heard.
        mSoundScript.PlaySFX(SoundFX.LIGHTNING);
        mSaveData.mSFXVolume = value;
    }

    public void PlayButtonSound(UIButton sender)
    {
        mSoundScript.PlaySFX(SoundFX.UI_SELECT);
    }

    public void SetCreditsState(UIButton sender)
    {
        HideBG(mState);
        mLastState.Add(mState);
        mState = STATE.CREDITS;
    }
    /// <summary>
    /// Unlike the other Set*State methods, this does not hide the options layout. It only takes
    /// focus from it, so the popup appears over options; RESET_GAME_POPUP is then idle in Update
    /// until a popup button calls LastMenu.
    /// </summary>
    public void SetResetGameState(UIButton sender)
    {
        bgSprites[(int)mState].inFocus = false;
        mLastState.Add(mState);
        mState = STATE.RESET_GAME_POPUP;
        popUpSprites[0].hidden = false;
    }

    public void SceneSelect(UIButton sender)
    {
        // userData is the 1-based scene number while GetIsSceneUnlocked takes a 0-based index, so
        // tile n checks index n - 1; scene 1 is accepted without a check.
        if((int)sender.userData == 1 || mSaveData.GetIsSceneUnlocked((int)sender.userData-1))
        { 
            mSoundScript.PlaySFX(SoundFX.UI_SELECT);
            mSelectedScene = (int)sender.userData;
            SetLevelSelect(sender);
        }
        else
        {
            mSoundScript.PlaySFX(SoundFX.NO_ENTRY);
        }
    }

    public void LevelSelect(UIButton sender)
    {
        // The level's completion must be UNLOCKED or above. Taps on a locked level are ignored
        // silently, with no sound.
        if(mSaveData.mPlayerLevelInfo[mSelectedScene-1, (int)sender.userData].mCompletion >= SaveData.LevelCompletion.UNLOCKED)
        {
            mSoundScript.PlaySFX(SoundFX.UI_SELECT);
            mSelectedLevel = (int)sender.userData;
            // The first level of a scene whose watched bit (scene + 6) is clear plays the scene's
            // movie first, with Show_NextLevel. Otherwise the scene is loaded directly by its
            // build index, which equals the 1-based scene number.
            if(mSelectedLevel == 0 && (mSaveData.mStoriesWatched & (1 << (mSelectedScene+6))) == 0)
            {
                LoadMovie(mSelectedScene);
            }
            else
            {
                LoadLevel(mSelectedScene);
            }
        }
    }

    /// <summary>
    /// Hides the current screen, switches to PLAY and clears the history before the scene loads, so
    /// no back path leads into a loaded level.
    /// </summary>
    public void LoadLevel(int scene)
    {
        HideBG(mState);
        mState = STATE.PLAY;
        mLastState.Clear();
        Application.LoadLevel(scene);
    }

    /// <summary>
    /// Pops one history entry and makes it current again; the matching layout reappears through
    /// Update and ShowBG.
    /// </summary>
    public void LastMenu(UIButton sender)
    {
        HideBG(mState);
        mState = (STATE)mLastState[mLastState.Count - 1];
        mLastState.RemoveAt(mLastState.Count - 1);
        // Returning to pause stops the menu music that SetOptionsState started.
        if(mState == STATE.PAUSE)
        {
            mSoundScript.StopMusic();
        }
        // Handlers that call this with a null sender get no click sound.
        if (sender != null)
        {
            mSoundScript.PlaySFX(SoundFX.UI_SELECT);
        }
        // When returning to a menu screen, focus goes back to it and to the scene scroller, and
        // both popups are hidden, so the same handler serves as the decline and post-reset action
        // for either popup.
        if(mState != STATE.PLAY)
        {
            bgSprites[(int)mState].inFocus = true;
            mSceneScrollable.inFocus = true;
            popUpSprites[0].hidden = true;
            popUpSprites[1].hidden = true;
        }
    }
    public void ClearResults(UIButton sender)
    {
        HideResultsButtons();
    }

    public void ClearPause(UIButton sender)
    {
        // Forwards the button to the gameplay script on the object tagged GameController, which
        // must exist in the loaded scene.
        GameObject gameController = GameObject.FindWithTag("GameController");
        HandleTouchScript handleTouchScript = gameController.GetComponent<HandleTouchScript>();
        handleTouchScript.CleanupTouchScript(sender);
    }

    /// <summary>
    /// Replay stays in the current scene: the tally sprites and results screen are hidden, and the
    /// gameplay script restarts the level. The history is left unchanged.
    /// </summary>
    public void ReplayLevel(UIButton sender)
    {
        HideResultsButtons();
        HideBG(mState);
        mState = STATE.PLAY;
		GameObject gameController = GameObject.FindWithTag("GameController");
		HandleTouchScript handleTouchScript = gameController.GetComponent<HandleTouchScript>();
		handleTouchScript.ReplayLevel();
	}

    public void NextLevel(UIButton sender)
    {
        // Within a scene, the next level is set on the running gameplay script without loading a
        // scene. Past the last level, the next scene is loaded, or its movie first.
        mSelectedLevel ++;
        if (mSelectedLevel >= NUM_LEVELS)
        {
            mSelectedScene ++;
            // Scenes.Scene5 - Scenes.Scene1 + 1 counts the scenes from Scene1 to Scene5. The
            // selection wraps to 1 only when the new number is past that count and
            // GetIsSceneUnlocked(mSelectedScene - 1) is true.
            if (mSaveData.GetIsSceneUnlocked(mSelectedScene - 1) && mSelectedScene > (int)Scenes.Scene5 - (int)Scenes.Scene1 + 1)
            {
                mSelectedScene = 1;
            }
            mSelectedLevel = 0;
            HideResultsButtons();
            // mSelectedLevel was just set to 0, so only the scene's watched bit decides between
            // the movie and the level.
            if (mSelectedLevel == 0 && (mSaveData.mStoriesWatched & (1 << mSelectedScene + 6)) == 0)
            {
                LoadMovie(mSelectedScene);
            }
            else
            {
                LoadLevel(mSelectedScene);
            }
        }
        else
        {
            HideResultsButtons();
            HideBG(mState);
            mState = STATE.PLAY;
            GameObject gameController = GameObject.FindWithTag("GameController");
            HandleTouchScript handleTouchScript = gameController.GetComponent<HandleTouchScript>();
            handleTouchScript.SetLevel(mSelectedLevel);
        }
    }

    public void LoadMovie(UIButton sender)
    {
        LoadMovie((int)sender.userData);
    }

    /// <summary>
    /// Bits 16 and 32 choose what follows the movie, with 16 taking priority, and the low four bits
    /// plus 6 give the build index to load. A plain scene number 1 to 5 has neither flag, giving
    /// Show_NextLevel and build indexes 7 to 11.
    /// </summary>
    public void LoadMovie(int movieData)
    {
		if ((movieData & 16) != 0) {
			this.mMovieNextStep = MovieNextStep.Show_Credits;
		} else if ((movieData & 32) != 0) {
			this.mMovieNextStep = MovieNextStep.Show_LevelSelect;
		} else {
			this.mMovieNextStep = MovieNextStep.Show_NextLevel;
		}
        mSelectedMovie = (movieData & 15) + 6;
        LoadLevel(mSelectedMovie);
    }
    public void ReanimateTitle()
    {
    }
    private void HideOptionsMenu(UIButton sender)
    {
        // This runs after LastMenu has popped the history, so mState is the screen being returned
        // to; the menu music keeps playing only for the main menu.
        if (mState != STATE.MAIN_MENU)
        {
            mSoundScript.StopMusic();
        }
        SaveAndLoad.Save(mSaveData);
    }

    private void ResumeGame(UIButton sender)
    {
        GameObject gameController = GameObject.FindWithTag("GameController");
        HandleTouchScript handleTouchScript = gameController.GetComponent<HandleTouchScript>();
        handleTouchScript.ResumeGame(sender);
    }

    /// <summary>
    /// Hides every tally sprite and resets box colours to white. The count of 20 equals the
    /// NUM_LEVELS × 2 dillo boxes.
    /// </summary>
    private void HideResultsButtons()
    {
        mPerfect.hidden = true;
        for(int i = 0; i < 20; i ++)
        {
            mDilloBoxes[i].color = Color.white;
            mDilloBoxes[i].hidden = true;
            mUsedDillos[i].hidden = true;
        }
        for(int i = 0; i < 3; i ++)
        {
            mPowerUPBoxes[i].color = Color.white;
            mPowerUPBoxes[i].hidden = true;
            mStars[i].hidden = true;
            mUsedPU[i].hidden = true;
            mGoldStars[i].hidden = true;
        }
        for(int i = 0; i < 3; i ++)
        {
            mAntBoxes[i].color = Color.white;
            mAntBoxes[i].hidden = true;
            mUsedAnts[i].hidden = true;
        }
    }

    /// <summary>
    /// Shows only the boxes the level actually uses (numTotalDillos dillo boxes and numTotalPU
    /// power-up boxes), but always all three ant boxes. It then parks each indicator star on the
    /// box that marks that category's perfect target.
    /// </summary>
    private void ShowResultsButtons(int numTotalDillos, int numPerfectDillos, int numTotalPU, int numPerfectPU)
    {
        for(int i = 0; i < numTotalDillos; i ++)
        {
            mDilloBoxes[i].hidden = false;
        }
        for(int i = 0; i < numTotalPU; i ++)
        {
            mPowerUPBoxes[i].hidden = false;
        }
        for(int i = 0; i < 3; i ++)
        {
            mAntBoxes[i].hidden = false;
        }

        // mark index of perfect dillos scored with star
        numPerfectDillos -= 1;
        // After the decrement, numPerfectDillos is the index of the target box: 3 perfect dillos
        // put the star on box 2. The count must be from 1 to numTotalDillos for that index to fall
        // inside the shown boxes.
        mStars[0].hidden = false;
        mStars[0].parentUIObject = mDilloBoxes[numPerfectDillos];
        mStars[0].positionCenter();
        mGoldStars[0].parentUIObject = mDilloBoxes[numPerfectDillos];
        mGoldStars[0].positionCenter();
        // mark index of perfect powerups scored with star
        if (numTotalPU > 0)
        {
            if (numPerfectPU > 0)
            {
                numPerfectPU -= 1;
                mStars[1].parentUIObject = mPowerUPBoxes[numPerfectPU];
                mStars[1].positionCenter();
                mGoldStars[1].parentUIObject = mPowerUPBoxes[numPerfectPU];
                mGoldStars[1].positionCenter();
            }
            else
            {
                // With no perfect power-up target, the star is offset from the first box by
                // width/2.6 and half its height, and the gold star is centred on that star rather
                // than on a box.
                mStars[1].parentUIObject = mPowerUPBoxes[0];
                mStars[1].position = mPowerUPBoxes[0].position - new Vector3(mPowerUPBoxes[0].width / 2.6f, mPowerUPBoxes[0].height / 2f, 0f);
                mGoldStars[1].parentUIObject = mStars[1];
                mGoldStars[1].positionCenter();
            }
            mStars[1].hidden = false;
        }
        mStars[2].hidden = false;
        mStars[2].parentUIObject = mAntBoxes[2];
        mStars[2].positionCenter();
        mGoldStars[2].parentUIObject = mAntBoxes[2];
        mGoldStars[2].positionCenter();
        // All gold stars start hidden; the ShowResults phases reveal them one category at a time.
        mGoldStars[0].hidden = mGoldStars[1].hidden = mGoldStars[2].hidden = true;
    }

    /// <summary>
    /// Pushes the current state and shows the exit popup over the current screen, taking focus from
    /// that screen.
    /// </summary>
    private void ExitGame(UIButton sender)
    {
        bgSprites[(int)mState].inFocus = false;
        mLastState.Add(mState);
        mState = STATE.EXIT_GAME_POPUP;
        popUpSprites[1].hidden = false;
    }
    private void ReallyExitGame(UIButton sender)
    {
        // The save is written before quitting, so changes held only in mSaveData, such as slider
        // volumes, are kept.
        SaveAndLoad.Save(mSaveData);
        Application.Quit();
    }
    /// <summary>
    /// Merges a new level result into the save so nothing already earned is lost. Any completion
    /// above UNLOCKED unlocks the next level, a completion ranking below the stored one is raised
    /// back to it, and the ant count keeps the larger value: stored 2 with new 1 keeps 2, while new
    /// 3 stores 3. The merged record is then written and saved at once.
    /// </summary>
    public void UpdateLevelInfo(int sceneIndex, int levelIndex, SaveData.LevelInfo newInfo)
    {
        SaveData.LevelInfo origInfo = mSaveData.mPlayerLevelInfo[sceneIndex, levelIndex];
        // The unlock decision uses the new result before it is merged, so even a run that ranks
        // below the stored completion still unlocks the next level when it is above UNLOCKED.
        if(newInfo.mCompletion > SaveData.LevelCompletion.UNLOCKED)
        {
            mSaveData.UnlockNextLevel(sceneIndex, levelIndex);
        }

        if(origInfo.mCompletion > newInfo.mCompletion)
        {
            newInfo.mCompletion = origInfo.mCompletion;
        }

        if(newInfo.mAntsCollected <= origInfo.mAntsCollected)
        {
            newInfo.mAntsCollected = origInfo.mAntsCollected;
        }
        mSaveData.mPlayerLevelInfo[sceneIndex, levelIndex] = newInfo;
        SaveAndLoad.Save(mSaveData);
    }
}
