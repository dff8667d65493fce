/*
 * Runs one puzzle level's play loop: it builds the board from the serialized level arrays, turns
 * screen taps into selections and actions, and decides win, loss and scoring. Update drives a
 * GameState machine: LEVEL_START waits for the main camera animation and places the board and
 * dillos, WAIT_EMERGE waits for EmergeFinished, and LEVEL_PLAY handles taps until a launch moves
 * it to WAIT_SPAWN or a shock moves it to PLAY_LIGHTNING. Other scripts report back through public
 * callbacks such as RollFinished, HitScoreTile, HitWrongTile and CollectedAnt, which set flags or
 * counters that Update reads on later frames. LevelOver starts a timed LEVEL_OVER phase, after
 * which ClearLevel destroys the spawned objects and either the results screen is shown or the
 * level restarts. The data entries keep references to what was instantiated, so a tapped
 * GameObject can be matched back to its level entry.
 */
using UnityEngine;
using System;

/// <summary>
/// A MonoBehaviour, so Unity calls Start once and Update every frame; the level arrays below are
/// serialized with it.
/// </summary>
public class HandleTouchScript : MonoBehaviour
{
    /// <summary>
    /// States for the Update switch. LEVEL_PAUSE and LEVEL_RESULTS do nothing per frame and are
    /// left only when another method assigns mState.
    /// </summary>
    public enum GameState : int
    {
        LEVEL_START,
        WAIT_EMERGE,
        LEVEL_PLAY,
        PLAY_LIGHTNING,
        WAIT_SPAWN,
        LEVEL_OVER,
        LEVEL_PAUSE,
        LEVEL_RESULTS,
    }

    /// <summary>
    /// Prefab names under Resources/Objects, looked up by the integer value of ObjectType in
    /// PopulateBoard, so the order must follow that enum. A name that appears twice means two
    /// consecutive object types load the same prefab.
    /// </summary>
    private string[] objectNames =
    {
        "Cactus",
        "Rock",
        "SinkHole",
        "PottedPlant",
        "ShoppingCart",
        "PlayTube",
        "PitBull",
        "TrashCan",
        "ArrowN",
        "ArrowE",
        "ArrowS",
        "ArrowW",
        "RichCat",
        "Statue",
        "ColorChangeB",
        "ColorChangeG",
        "ColorChangeR",
        "ColorChangeY",
        "Alien",
        "MoonRock",
        "Ant",
        "Teleporter1",
        "Teleporter1",
        "Teleporter2",
        "Teleporter2",
        "Teleporter3",
        "Teleporter3",
        "Teleporter4",
        "Teleporter4",
    };

    /// <summary>
    /// Serializable so level entries can be filled in Unity's inspector; public fields are authored
    /// level data, while private fields hold per-attempt runtime state that PopulateBoard and
    /// PlaceDillos reset on every start.
    /// </summary>
    [System.Serializable]
    public class DilloData
    {
        /// <summary>
        /// Passed as an int to the dillo's SetMaterial message.
        /// </summary>
        public DilloColor mDilloColor;
        /// <summary>
        /// Board cell index; PopulateBoard shows how a cell maps to world x and z.
        /// </summary>
        public GridSpots mPosition;
        /// <summary>
        /// Set by PlaceDillo when this dillo is launched and cleared again by PlaceDillos.
        /// </summary>
        private bool mOnBoard = false;
        private GameObject mDillo;

        public bool MOnBoard
        {
            get { return mOnBoard; }
            set { mOnBoard = value; }
        }

        public GameObject MDillo
        {
            get { return mDillo; }
            set { mDillo = value; }
        }
    }

    [System.Serializable]
    public class ObjectData
    {
        /// <summary>
        /// Selects both the prefab, through objectNames, and the type given to the spawned
        /// ObjectScript.
        /// </summary>
        public ObjectType mObject;
        /// <summary>
        /// Only destructible objects can be shocked; tapping a non-destructible one while a
        /// power-up is held drops the power-up.
        /// </summary>
        public YesNo mDestructible;
        public GridSpots mPosition;
        /// <summary>
        /// Authored starting orientation in quarter turns; copied into MCurrentRot at each board
        /// build so tube turns from an earlier attempt do not carry over.
        /// </summary>
        public Orient mRotation;
        /// <summary>
        /// Runtime orientation, advanced one quarter turn per tap by RotateTube.
        /// </summary>
        private Orient mCurrentRot;
        private GameObject mObj;

        public Orient MCurrentRot
        {
            get { return mCurrentRot; }
            set 
            { 
                mCurrentRot = value;
            }
        }
        
        public GameObject MObj
        {
            get { return mObj; }
            set { mObj = value; }
        }
    }

    [System.Serializable]
    public class PowerUpData
    {
        /// <summary>
        /// Copied onto the spawned power-up's ObjectScript.
        /// </summary>
        public PowerUpType mPowerUp;
        /// <summary>
        /// Index into mPowerUpPos choosing one of the three slots.
        /// </summary>
        public PowerUpSpots mPostiion;
        /// <summary>
        /// Set by DestroyPowerup; read by PowerUpUsed, HitWrongTile and the results scoring.
        /// </summary>
        private bool mUsed = false;
        private GameObject mObj;

        public bool MUsed
        {
            get { return mUsed; }
            set { mUsed = value; }
        }

        public GameObject MObj
        {
            get { return mObj; }
            set { mObj = value; }
        }
    }

    [System.Serializable]
    public class ScoreTileData
    {
        /// <summary>
        /// Sent as an int to the tile's SetMaterial message.
        /// </summary>
        public ScoreColor mScoreColor;
        public GridSpots mPosition;
        /// <summary>
        /// Set by HitScoreTile for a hit that does not complete the level; HitWrongTile uses it to
        /// ignore tiles already scored.
        /// </summary>
        private bool mUsed = false;
        private GameObject mTile;

        public bool MUsed
        {
            get { return mUsed; }
            set { mUsed = value; }
        }

        public GameObject MTile
        {
            get { return mTile; }
            set { mTile = value; }
        }
    }

    [System.Serializable]
    public class LevelData
    {
        /// <summary>
        /// A perfect result needs exactly this many dillos launched, not merely at most this many.
        /// </summary>
        public int mMinDillosForPerfect;
        /// <summary>
        /// A perfect result needs exactly this many power-ups used.
        /// </summary>
        public int mMinPowerUpsForPerfect;
        /// <summary>
        /// Side whose launch arrow is shown first; after every roll the side alternates.
        /// </summary>
        public LeftRight mLevelStartSide;
        public DilloData[] mDillos;
        public ObjectData[] mObjects;
        public PowerUpData[] mPowerups;
        public ScoreTileData[] mScoreTiles;
    }
    /// <summary>
    /// One entry per level, indexed by mLevelNum.
    /// </summary>
    public LevelData[] mLevelData = new LevelData[UIManager.NUM_LEVELS];
    /// <summary>
    /// Read from UIManager in Start and changed by SetLevel.
    /// </summary>
    int mLevelNum;
    /// <summary>
    /// mLastState holds the state that ResumeGame returns to when leaving LEVEL_PAUSE.
    /// </summary>
    GameState mState, mLastState;
    /// <summary>
    /// Shared countdown in seconds: PLAY_LIGHTNING uses it for the lightning effect and LEVEL_OVER
    /// for the delay before clearing the board.
    /// </summary>
    float mTime;
    /// <summary>
    /// The dillo picked but not yet launched; null when none is picked.
    /// </summary>
    GameObject mActiveDillo;
    /// <summary>
    /// mNumOnBoard counts launches in this attempt; mAnts counts CollectedAnt calls and drives the
    /// ant bonus.
    /// </summary>
    int mNumOnBoard, mAnts;
    /// <summary>
    /// mPowerUp is the power-up held between taps, null when none; mLightning is the particle
    /// effect spawned for a shock.
    /// </summary>
    GameObject mPowerUp, mLightning;
    /// <summary>
    /// Incremented by every HitScoreTile call; the level is won when it reaches the score tile
    /// count.
    /// </summary>
    int mNumTilesHit;
    LeftRight mCurrentSide;
    public UIButton resetButton;
    public UIButton pauseButton;
    /// <summary>
    /// Shown by LevelOver on a loss and hidden again by ClearLevel.
    /// </summary>
    UITextInstance mLevelFailedText;

    /// <summary>
    /// Current spin angle in degrees of the held power-up.
    /// </summary>
    float mPuYrot;
    /// <summary>
    /// mBoardSet stops PopulateBoard running more than once per LEVEL_START; mRollFinished and
    /// mEmergeFinished are set by the RollFinished and EmergeFinished callbacks and polled in
    /// Update.
    /// </summary>
    bool mBoardSet, mRollFinished, mEmergeFinished;
    SoundScript mSoundScript;
    UIManager mUIMgr;

    GameObject mMainCamera;
    /// <summary>
    /// Position of the score tile that completed the level; the explosion spawns here and the value
    /// is passed to the results screen.
    /// </summary>
    Vector3 mLastX;
    /// <summary>
    /// Explosion effect from the last win; destroyed when the board is next built.
    /// </summary>
    GameObject mExplosion;

    /// <summary>
    /// World positions of the three power-up slots, indexed by PowerUpData.mPostiion; every slot
    /// has x 5.5 and y 0.4, spaced one unit apart on z.
    /// </summary>
    public Vector3[] mPowerUpPos = {new Vector3(5.5f, 0.4f,  0.5f),
                                    new Vector3(5.5f, 0.4f, -0.5f),
                                    new Vector3(5.5f, 0.4f, -1.5f)};

    /// <summary>
    /// Resets state to LEVEL_START so the first Update waits on the camera animation, caches the
    /// sound and UI singletons, and builds the pause and reset buttons.
    /// </summary>
    void Start()
    {
        mLastState = mState = GameState.LEVEL_START;
        mBoardSet = mRollFinished = mEmergeFinished = false;
        mTime = 0.0f;
        mActiveDillo = null;
        mPowerUp = null;
        mPuYrot = 0.0f;
        mSoundScript = SoundScript.Instance;
        mUIMgr = UIManager.Instance;

        mMainCamera = GameObject.FindWithTag("MainCamera");

        if (mUIMgr)
        {
            // Buttons are scaled on each axis by the UI scale times the aspect correction.
            Vector3 buttonScale = new Vector3(mUIMgr.MUIScale.x * mUIMgr.MAspectScale.x,
                                              mUIMgr.MUIScale.y * mUIMgr.MAspectScale.y,
                                              1.0f);
            const float buttonPadY = 0.030f;
            const float buttonPadX = 0.75f;
            // Handlers added with += are called in the order added: the button sound, then
            // PauseGame freezing play, then the UI manager's pause state.
            pauseButton  = UIButton.create(mUIMgr.UIButtons, "Button_Pause_over.png",
                                           "Button_Pause_press.png", 0, 0);
            pauseButton.positionFromTopLeft(buttonPadX, buttonPadY);
            pauseButton.scale = buttonScale;
            pauseButton.onTouchUpInside += mUIMgr.PlayButtonSound;
            pauseButton.onTouchUpInside += this.PauseGame;
            pauseButton.onTouchUpInside += mUIMgr.SetPauseState;

            // The reset button sits below the pause button with the same horizontal padding.
            const float resetButtonPadY = 0.10f;
            resetButton = UIButton.create(mUIMgr.UIButtons, "Button_Reset_over.png",
                                          "Button_Reset_press.png", 0, 0);
            resetButton.positionFromTopLeft(buttonPadX, resetButtonPadY);
            resetButton.scale = buttonScale;
            resetButton.onTouchUpInside += mUIMgr.PlayButtonSound;
            resetButton.onTouchUpInside += ResetLevel;

            mLevelFailedText = mUIMgr.MLevelFailedText;
        }

        // Chooses which mLevelData entry is played.
        mLevelNum = mUIMgr.GetSelectedLevel();
    }

    /// <summary>
    /// Builds the static board for the current level: resets the per-attempt counters and launch
    /// side, restores normal time, removes the last win's explosion, and spawns score tiles,
    /// objects and power-ups, storing each instance in its data entry.
    /// </summary>
    void PopulateBoard()
    {
        mNumOnBoard = 0;
        mNumTilesHit = 0;
        mAnts = 0;
        mCurrentSide = mLevelData[mLevelNum].mLevelStartSide;
        // Time scale is restored here because PauseGame sets it to zero.
        Time.timeScale = 1.0f;

        Destroy(mExplosion);

        foreach (ScoreTileData tile in mLevelData[mLevelNum].mScoreTiles)
        {
            // Cells are numbered row by row with 8 per row: the row (index / 8, integer division)
            // lowers x from 3.5 and the column (index % 8) raises z from -3.5. For example, index
            // 10 gives x = 3.5 - 1 = 2.5 and z = -3.5 + 2 = -1.5.
            Vector3 pos = new Vector3();
            pos.x = 3.5f - ((int)tile.mPosition / 8);
            // Score tiles sit slightly above the height used for objects and dillos.
            pos.y = 0.05f;
            pos.z = -3.5f + ((int)tile.mPosition % 8);
            tile.MUsed = false;
            GameObject t = Instantiate(Resources.Load("ScoringTile"), pos,
                                       Quaternion.identity) as GameObject;

            // The as-cast yields null when the instantiated asset is not a GameObject; the entry
            // then keeps no instance.
            if (t)
            {
                tile.MTile = t;
                t.GetComponent<ObjectScript>().mBaseType = BaseType.SCORE_TILE;
                t.SendMessage("SetMaterial", (int)tile.mScoreColor);
            }
        }

        foreach (ObjectData obj in mLevelData[mLevelNum].mObjects)
        {
            Vector3 pos = new Vector3();
            pos.x = 3.5f - ((int)obj.mPosition / 8);
            pos.y = 0.0f;
            pos.z = -3.5f + ((int)obj.mPosition % 8);
            // Rotation is in quarter turns about y, so an authored value of 3 gives 270 degrees.
            float rot = (int)obj.mRotation * 90.0f;
            obj.MCurrentRot = obj.mRotation;
            GameObject o = Instantiate(Resources.Load("Objects/" + objectNames[(int)obj.mObject]),
                                       pos, Quaternion.Euler(0.0f, rot, 0.0f)) as GameObject;

            if (o)
            {
                obj.MObj = o;
                o.GetComponent<ObjectScript>().mBaseType = BaseType.OBJECT;
                o.GetComponent<ObjectScript>().mObjectType = obj.mObject;
                o.GetComponent<ObjectScript>().mDestructible = obj.mDestructible;
                o.GetComponent<ObjectScript>().mRotation = obj.mRotation;

                // Play tubes take their material from the selected scene, converted to a
                // zero-based index.
                if (obj.mObject == ObjectType.PLAY_TUBE)
                {
                    o.SendMessage("SetMaterial", mUIMgr.GetSelectedScene() - 1);
                }
                else if (obj.mObject == ObjectType.ANT && mUIMgr.GetSelectedScene() != 5)
                {
                    // For any scene other than 5 the ant's bowl is hidden.
                    var bowl = o.transform.Find("A-Bowl");
                    Renderer bowlRenderer = bowl.GetComponentInChildren<Renderer>();
                    bowlRenderer.enabled = false;
                }
            }
        }

        // Every power-up is marked unused again and spawned in its slot with the 270 degree x
        // rotation that RotatePowerup and ResetPowerup also use.
        foreach (PowerUpData pwr in mLevelData[mLevelNum].mPowerups)
        {
            pwr.MUsed = false;
            GameObject power = Instantiate(Resources.Load("Objects/Lightning"),
                                           mPowerUpPos[(int)pwr.mPostiion],
                                           Quaternion.Euler(270.0f, 0.0f, 0.0f)) as GameObject;

            if (power)
            {
                pwr.MObj = power;
                power.GetComponent<ObjectScript>().mBaseType = BaseType.POWERUP;
                power.GetComponent<ObjectScript>().mPowerUpType = pwr.mPowerUp;
            }
        }

        // Shows only the launch arrow for the level's start side.
        ToggleLaunchTiles();
    }

    /// <summary>
    /// Spawns one dillo per DilloData at its cell, hides its TNT model and, outside scene 5, its
    /// bowl, and marks every dillo as not yet launched.
    /// </summary>
    void PlaceDillos()
    {
        foreach (DilloData data in mLevelData[mLevelNum].mDillos)
        {
            Vector3 pos = new Vector3();
            pos.x = 3.5f - ((int)data.mPosition / 8);
            pos.y = 0.0f;
            pos.z = -3.5f + ((int)data.mPosition % 8);
            // Cells 0 to 47 face the dillo at 0 degrees and any higher cell at 270 degrees; for
            // example, cell 48 gives x = -2.5, z = -3.5 and rotation 270.
            float rot = ((int)data.mPosition <= 47) ? 0.0f : 270.0f;
            data.MOnBoard = false;
            GameObject dillo = Instantiate(Resources.Load("dillo"), pos,
                                           Quaternion.Euler(0.0f, rot, 0.0f)) as GameObject;

            if (dillo)
            {
                data.MDillo = dillo;
                dillo.SendMessage("SetMaterial", (int)data.mDilloColor);
                Renderer tntRenderer = dillo.transform.Find("TNT").
                                             GetComponentInChildren<Renderer>();

                // The TNT model starts hidden on every dillo.
                if (tntRenderer != null)
                {
                    tntRenderer.enabled = false;
                }

                if (mUIMgr.GetSelectedScene() != 5)
                {
                    var bowl = dillo.transform.Find("D-Bowl");
                    Renderer bowlRenderer = bowl.GetComponentInChildren<Renderer>();

                    if (bowlRenderer != null)
                    {
                        bowlRenderer.enabled = false;
                    }
                }
            }
        }

        // Random.Range with int arguments excludes the upper bound, so this picks EMERGE_01 or one
        // of the two emerge sounds after it.
        mSoundScript.PlaySFX(SoundFX.EMERGE_01 + UnityEngine.Random.Range(0, 3));
    }

    /// <summary>
    /// Called when a launched dillo finishes rolling; WAIT_SPAWN and LEVEL_OVER both wait on this
    /// flag.
    /// </summary>
    public void RollFinished()
    {
        mRollFinished = true;
    }

    /// <summary>
    /// Called when the emerge animation ends; WAIT_EMERGE moves to LEVEL_PLAY on the next Update.
    /// </summary>
    public void EmergeFinished()
    {
        mEmergeFinished = true;
    }

    public bool IsInState(GameState state)
    {
        return mState == state;
    }

    /// <summary>
    /// Shows the arrow for mCurrentSide and hides the other one.
    /// </summary>
    void ToggleLaunchTiles()
    {
        // Arrows is activated with all its children first because FindGameObjectsWithTag only
        // returns active objects, so an arrow hidden earlier would otherwise not be found.
        GameObject arrows = GameObject.Find("Arrows");
        arrows.SetActiveRecursively(true);
        GameObject[] launchTiles = GameObject.FindGameObjectsWithTag("StartingTiles");

        // Tagged objects with other names are left as they are.
        foreach (GameObject arrow in launchTiles)
        {
            if (mCurrentSide == LeftRight.LEFT)
            {
                if (arrow.name == "arrow_right")
                {
                    arrow.active = false;
                }
                else if (arrow.name == "arrow_left")
                {
                    arrow.active = true;
                }
            }
            else
            {
                if (arrow.name == "arrow_left")
                {
                    arrow.active = false;
                }
                else if (arrow.name == "arrow_right")
                {
                    arrow.active = true;
                }
            }
        }
    }

    /// <summary>
    /// Ends the level once every dillo has been launched. Checked only in LEVEL_PLAY, so after the
    /// last launch it waits through WAIT_SPAWN and fires when that roll finishes, unless a callback
    /// has already ended the level.
    /// </summary>
    void CheckLoseCondition()
    {
        if (mState == GameState.LEVEL_PLAY && mNumOnBoard >= mLevelData[mLevelNum].mDillos.Length)
        {
            LevelOver();
        }
    }

    /// <summary>
    /// Flags the matching entry as launched; every entry referring to the object is flagged.
    /// </summary>
    void PlaceDillo(GameObject obj)
    {
        foreach (DilloData data in mLevelData[mLevelNum].mDillos)
        {
            if (data.MDillo == obj)
            {
                data.MOnBoard = true;
            }
        }
    }

    // Marks the powerup as used and destroys it
    void DestroyPowerup(GameObject obj)
    {
        // Only the first entry referring to obj is marked. SetMaterial is sent before Destroy
        // removes the object.
        mSoundScript.PlaySFX(SoundFX.LIGHTNING);

        foreach (PowerUpData pwr in mLevelData[mLevelNum].mPowerups)
        {
            if (pwr.MObj == obj)
            {
                pwr.MUsed = true;
                break;
            }
        }

        obj.SendMessage("SetMaterial", 1);
        Destroy(obj);
    }

    /// <summary>
    /// Spins the held power-up 4 degrees per frame, so its speed follows the frame rate; past 360
    /// the angle restarts at 0.
    /// </summary>
    void RotatePowerup()
    {
        if (mPowerUp != null)
        {
            // rotate on the Y axis
            mPuYrot += 4.0f;
            
            if (mPuYrot > 360.0f)
            {
                mPuYrot = 0.0f;
            }

            mPowerUp.transform.rotation = Quaternion.Euler(270.0f, mPuYrot, 0.0f);
        }
    }

    /// <summary>
    /// Restores the held power-up to its resting orientation. mPowerUp must be non-null; every call
    /// in Update sits inside the mPowerUp != null branch.
    /// </summary>
    void ResetPowerup()
    {
        mPowerUp.transform.rotation = Quaternion.Euler(270.0f, 0.0f, 0.0f);
        mPuYrot = 0.0f;
    }

    /// <summary>
    /// Advances the tapped tube one quarter turn, wrapping from 3 back to 0, and writes the new
    /// orientation to both the transform and its ObjectScript. An object not in the level data only
    /// gets the sound.
    /// </summary>
    void RotateTube(GameObject obj)
    {
        mSoundScript.PlaySFX(SoundFX.TUBE_TURN);

        foreach (ObjectData data in mLevelData[mLevelNum].mObjects)
        {
            if (data.MObj == obj)
            {
                data.MCurrentRot = (Orient)(((int)data.MCurrentRot + 1) % 4);
                float rot = (int)data.MCurrentRot * 90.0f;
                obj.transform.rotation = Quaternion.Euler(0.0f, rot, 0.0f);
                obj.GetComponent<ObjectScript>().mRotation = data.MCurrentRot;
                return;
            }
        }
    }

    /// <summary>
    /// True only when obj belongs to a power-up entry already marked used; objects not in the list
    /// count as unused.
    /// </summary>
    bool PowerUpUsed(GameObject obj)
    {
        foreach (PowerUpData pwr in mLevelData[mLevelNum].mPowerups)
        {
            if (pwr.MObj == obj && pwr.MUsed == true)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Runs the state machine once per frame. The lose check runs first, so a LevelOver it triggers
    /// is handled by the LEVEL_OVER case in the same frame.
    /// </summary>
    void Update()
    {
        CheckLoseCondition();

        switch (mState)
        {
        case GameState.LEVEL_START:
            // Dillos are placed only once the camera intro has stopped; clearing mEmergeFinished
            // here makes WAIT_EMERGE wait for this placement's emerge.
            if (!mMainCamera.animation.isPlaying)
            {
                PlaceDillos();
                mEmergeFinished = false;
                mState = GameState.WAIT_EMERGE;
            }

            // PopulateBoard runs on the first frame of LEVEL_START even while the camera animates;
            // mBoardSet stops it repeating and is cleared again by ClearLevel. If the camera is
            // already idle, dillos are placed before the board in that same frame.
            if (!mBoardSet)
            {
                mBoardSet = true;
                PopulateBoard();

                mSoundScript.StopMusic();
                // Level music is chosen by offsetting Level_1 by the zero-based scene index.
                mSoundScript.PlayMusic(Music.Level_1 + (mUIMgr.GetSelectedScene() - 1), true);
            }
            break;
        case GameState.WAIT_EMERGE:
            // Every TutorialScript on the Tutorials object, if present, is moved to its start
            // step; the same pattern follows each player action below.
            if (mEmergeFinished)
            {
                mState = GameState.LEVEL_PLAY;

                GameObject tuto = GameObject.Find("Tutorials");

                if (tuto != null)
                {
                    TutorialScript[] tuts = tuto.GetComponents<TutorialScript>();

                    foreach (TutorialScript tut in tuts)
                    {
                        tut.SetCurrentStep(TutorialScript.TutorialStep.TutorialStep_Start);
                    }
                }
            }
            break;
        case GameState.LEVEL_PLAY:
            RotatePowerup();

            // Actions happen on release of the primary button or touch, using a ray from the
            // pointer through the main camera.
            if (Input.GetMouseButtonUp(0))
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

                // With a power-up held, the tap chooses its target or drops it.
                if (mPowerUp != null)
                {
                    // allow to press a shock
                    // or change to (different) power up
                    RaycastHit info;
                    // Layer masks set one bit per layer; rays reach at most 100 units.
                    int obstacleLayerMask = 1 << LayerMask.NameToLayer("Objects");
                    bool obstacleSelected = Physics.Raycast(ray, out info, 100.0f, 
                                                          obstacleLayerMask);

                    if (obstacleSelected)
                    {
                        ObjectScript which = info.collider.gameObject.GetComponent<ObjectScript>();

                        // Tapping another power-up or a non-destructible object only drops the
                        // held one; the tapped power-up is not picked up by this tap.
                        if (which.mBaseType == BaseType.POWERUP ||
                            which.mDestructible == YesNo.NO)
                        {
                            // Selected a new power up
                            // put the old one back
                            ResetPowerup();
                            mPowerUp = null;
                        }
                        else
                        {
                            // shock the object
                            which.PlayElectrocuted();
                            // DestroyPowerup runs before mPowerUp is cleared because it needs the
                            // reference. A one-second lightning effect then plays at the object,
                            // and taps are ignored until it ends.
                            DestroyPowerup(mPowerUp);
                            mPowerUp = null;
                            
                            mLightning = Instantiate(Resources.Load("Particles/Lightning"),
                                                     info.collider.gameObject.transform.position,
                                                     Quaternion.Euler(0.0f, 0.0f, 0.0f)) as GameObject;
                            mTime = 1.0f;
                            mState = GameState.PLAY_LIGHTNING;

                            GameObject tuto = GameObject.Find("Tutorials");
                            
                            if (tuto != null)
                            {
                                TutorialScript[] tuts = tuto.GetComponents<TutorialScript>();
                                
                                foreach (TutorialScript tut in tuts)
                                {
                                    tut.SetCurrentStep(TutorialScript.TutorialStep.TutorialStep_PickObstacle);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Allow to press a dillo if already setup
                        // and pressing the dillo plays the shock
                        obstacleLayerMask = 1 << LayerMask.NameToLayer("Dillo");

                        // A ray that misses every object is tried again against the Dillo layer.
                        if (Physics.Raycast(ray, out info, 100.0f, obstacleLayerMask))
                        {
                            // Dillo hits are recognised by a name starting with dillo, which
                            // instances of the dillo prefab have.
                            if (info.collider.gameObject.name.StartsWith("dillo"))
                            {
                                // selected a dillo
                                PieceScript pc = info.collider.gameObject.
                                                       GetComponent<PieceScript>();

                                // Only launched dillos without NoShock can be shocked; otherwise
                                // the power-up is dropped.
                                if (!pc.mOnBoard || pc.NoShock)
                                {
                                    ResetPowerup();
                                    mPowerUp = null;
                                }
                                else
                                {
                                    mLightning = Instantiate(Resources.Load("Particles/Lightning"),
                                                             info.collider.gameObject.transform.position,
                                                             Quaternion.Euler(0.0f, 0.0f, 0.0f)) as GameObject;
                                    mTime = 1.0f;
                                    mState = GameState.PLAY_LIGHTNING;
                                    DestroyPowerup(mPowerUp);
                                    mPowerUp = null;

                                    pc.PlayElectrocuted();
                                    
                                    GameObject tuto = GameObject.Find("Tutorials");

                                    if (tuto != null)
                                    {
                                        TutorialScript[] tuts = tuto.GetComponents<TutorialScript>();

                                        foreach (TutorialScript tut in tuts)
                                        {
                                            tut.SetCurrentStep(TutorialScript.TutorialStep.TutorialStep_PickObstacle);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Selected an area where you can't place a power up
                            ResetPowerup();
                            mPowerUp = null;
                        }
                    }
                }
                else
                {
                    // With no power-up held, one ray tests the Objects and Triggers layers
                    // together.
                    RaycastHit info;
                    int selectLayerMask =  1 << LayerMask.NameToLayer("Objects");
                    selectLayerMask |= 1 << LayerMask.NameToLayer("Triggers");
                    bool somethingSelected = Physics.Raycast(ray, out info, 100.0f, selectLayerMask);

                    // A hit on an unused power-up picks it up, a hit on a play tube turns it, and
                    // any other hit does nothing.
                    if (somethingSelected)
                    {
                        // selected an object:
                        if (info.collider.gameObject.GetComponent<ObjectScript>().mBaseType == BaseType.POWERUP &&
                            !PowerUpUsed(info.collider.gameObject))
                        {
                            // power up
                            mPowerUp = info.collider.gameObject;
                            
                            GameObject tuto = GameObject.Find("Tutorials");
                            
                            if (tuto != null)
                            {
                                TutorialScript[] tuts = tuto.GetComponents<TutorialScript>();
                                
                                foreach (TutorialScript tut in tuts)
                                {
                                    tut.SetCurrentStep(TutorialScript.TutorialStep.TutorialStep_PickPowerup);
                                }
                            }
                        }
                        else if (info.collider.gameObject.GetComponent<ObjectScript>().mBaseType == BaseType.OBJECT &&
                                 info.collider.gameObject.GetComponent<ObjectScript>().mObjectType == ObjectType.PLAY_TUBE)
                        {
                            // tube
                            RotateTube(info.collider.gameObject);
                            
                            GameObject tuto = GameObject.Find("Tutorials");
                            
                            if (tuto != null)
                            {
                                TutorialScript[] tuts = tuto.GetComponents<TutorialScript>();
                                
                                foreach (TutorialScript tut in tuts)
                                {
                                    tut.SetCurrentStep(TutorialScript.TutorialStep.TutorialStep_PickTube);
                                }
                            }
                        }
                    }
                    else
                    {
                        // With nothing hit on those layers, the tap may pick a dillo that has not
                        // been launched; launched dillos ignore taps here.
                        int selectDilloLayerMask =  1 << LayerMask.NameToLayer("Dillo");

                        if (Physics.Raycast(ray, out info, 100.0f, selectDilloLayerMask))
                        {
                            if (info.collider.gameObject.name.StartsWith("dillo"))
                            {
                                if (!info.collider.gameObject.GetComponent<PieceScript>().mOnBoard)
                                {
                                    SoundFX[] sel = { SoundFX.DILLO_SELECT,
                                                      SoundFX.DILLO_SELECT2,
                                                      SoundFX.DILLO_SELECT3 };
                                    // Random.Range(0, 3) picks index 0, 1 or 2.
                                    mSoundScript.PlaySFX(sel[UnityEngine.Random.Range(0, 3)]);

                                    // unselect previous
                                    if (mActiveDillo != null)
                                    {
                                        // The previously picked dillo returns to bobbing before
                                        // the new one plays its selected animation.
                                        mActiveDillo.SendMessage("PlayBobbing");
                                    }

                                    // switch to a new dillo
                                    mActiveDillo = info.collider.gameObject;
                                    mActiveDillo.SendMessage("PlaySelected");
                                    
                                    GameObject tuto = GameObject.Find("Tutorials");
                                    
                                    if (tuto != null)
                                    {
                                        TutorialScript[] tuts = tuto.GetComponents<TutorialScript>();
                                        
                                        foreach (TutorialScript tut in tuts)
                                        {
                                            tut.SetCurrentStep(TutorialScript.TutorialStep.TutorialStep_PickDillo);
                                        }
                                    }
                                }
                            }
                        }
                        
                        // deal with deploying the dillo
                        if (mActiveDillo != null)
                        {
                            // The same ray is then tested against the launch arrows; with a dillo
                            // picked, a tap on an arrow launches it.
                            int tileLayerMask = 1 << LayerMask.NameToLayer("StartingTiles");
                            
                            if (Physics.Raycast(ray, out info, 100.0f, tileLayerMask))
                            {
                                // From the right arrow the dillo faces 90 degrees and rolls along
                                // its row to x -1.5, keeping the arrow's z.
                                if (info.collider.gameObject.name == "arrow_right")
                                {
                                    PlaceDillo(mActiveDillo);
                                    mActiveDillo.SendMessage("SetPosition", info.collider.gameObject.transform.position);
                                    mActiveDillo.SendMessage("SetRotation", new Vector3(0.0f, 90.0f, 0.0f));
                                    mActiveDillo.SendMessage("SetDestination",
                                                             new Vector3(-1.5f, 0.0f,
                                                                        info.collider.gameObject.transform.position.z));
                                    // After a launch the pick is cleared, mRollFinished is reset
                                    // so WAIT_SPAWN waits for this dillo, and the launch is
                                    // counted for scoring and the lose check.
                                    mActiveDillo = null;
                                    mRollFinished = false;
                                    mState = GameState.WAIT_SPAWN;
                                    mNumOnBoard++;
                                    
                                    GameObject tuto = GameObject.Find("Tutorials");
                                    
                                    if (tuto != null)
                                    {
                                        TutorialScript[] tuts = tuto.GetComponents<TutorialScript>();
                                        
                                        foreach (TutorialScript tut in tuts)
                                        {
                                            tut.SetCurrentStep(TutorialScript.TutorialStep.TutorialStep_PickPlacement);
                                        }
                                    }
                                }
                                else if (info.collider.gameObject.name == "arrow_left")
                                {
                                    // From the left arrow the dillo faces 180 degrees and rolls to
                                    // z 1.5, keeping the arrow's x.
                                    PlaceDillo(mActiveDillo);
                                    mActiveDillo.SendMessage("SetPosition", info.collider.gameObject.transform.position);
                                    mActiveDillo.SendMessage("SetRotation", new Vector3(0.0f, 180.0f, 0.0f));
                                    mActiveDillo.SendMessage("SetDestination",
                                                             new Vector3(info.collider.gameObject.transform.position.x,
                                                                         0.0f, 1.5f));
                                    mActiveDillo = null;
                                    mRollFinished = false;
                                    mState = GameState.WAIT_SPAWN;
                                    mNumOnBoard++;
                                    
                                    GameObject tuto = GameObject.Find("Tutorials");
                                    
                                    if (tuto != null)
                                    {
                                        TutorialScript[] tuts = tuto.GetComponents<TutorialScript>();
                                        
                                        foreach (TutorialScript tut in tuts)
                                        {
                                            tut.SetCurrentStep(
                                                TutorialScript.TutorialStep.TutorialStep_PickPlacement);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            break;
        case GameState.PLAY_LIGHTNING:
            // mTime was set to 1 second when the shock started; deltaTime is scaled by
            // Time.timeScale, so the count stops while paused.
            mTime -= Time.deltaTime;

            if (mTime < 0)
            {
                Destroy(mLightning);
                mLightning = null;
                mState = GameState.LEVEL_PLAY;
            }
            break;
        case GameState.WAIT_SPAWN:
            // After each roll the launch side flips and the arrows follow it, then play resumes.
            if (mRollFinished)
            {
                if (mCurrentSide == LeftRight.LEFT)
                    mCurrentSide = LeftRight.RIGHT;
                else
                    mCurrentSide = LeftRight.LEFT;

                ToggleLaunchTiles();
                mState = GameState.LEVEL_PLAY;
            }
            break;
        case GameState.LEVEL_OVER:
            // The delay only counts down after the last roll finishes. On a win the explosion
            // spawns once at mLastX, since mExplosion stays set until PopulateBoard destroys it.
            if (mRollFinished)
            {
                mTime -= Time.deltaTime;

                if (mExplosion == null && mNumTilesHit >= mLevelData[mLevelNum].mScoreTiles.Length)
                {
                    mExplosion = Instantiate(Resources.Load("Particles/Explosion"),
                                             mLastX,
                                             Quaternion.Euler(0.0f, 0.0f, 0.0f)) as GameObject;
                    mSoundScript.PlaySFX(SoundFX.EXPLODE);
                }
            }

            // ResetLevel sets mTime to 0, so this branch runs on the next frame without waiting
            // for a roll.
            if (mTime <= 0)
            {       
                // ClearLevel runs for both outcomes; LEVEL_START is set first and replaced by
                // LEVEL_RESULTS on a win.
                mState = GameState.LEVEL_START;
                ClearLevel();

                if (mNumTilesHit >= mLevelData[mLevelNum].mScoreTiles.Length)
                {
                    // show results scene
                    mState = GameState.LEVEL_RESULTS;

                    int dilloBonus = 0;
                    int powerBonus = 0;
                    int antBonus = 0;
                    int totalScore = 0;
                    bool perfect = true;
                    int powerUpsUsed = 0;

                    // Each unlaunched dillo is worth 50; for example, 5 dillos with 2 launched
                    // give (5 - 2) * 50 = 150.
                    dilloBonus = (mLevelData[mLevelNum].mDillos.Length - mNumOnBoard) * 50;

                    if (mNumOnBoard != mLevelData[mLevelNum].mMinDillosForPerfect)
                    {
                        perfect = false;
                    }

                    foreach (PowerUpData pwr in mLevelData[mLevelNum].mPowerups)
                    {
                        if (pwr.MUsed)
                        {
                            powerUpsUsed++;
                        }
                    }

                    if (powerUpsUsed != mLevelData[mLevelNum].mMinPowerUpsForPerfect)
                    {
                        perfect = false;
                    }

                    // Each unused power-up is worth 100; for example, 3 power-ups with 1 used give
                    // 200.
                    powerBonus = (mLevelData[mLevelNum].mPowerups.Length - powerUpsUsed) * 100;

                    // The ant bonus is 100, 300 or 500 for 1, 2 or 3 ants and 0 otherwise; a
                    // perfect result also needs all 3.
                    if (mAnts == 1)
                    {
                        antBonus = 100;
                    }
                    else if (mAnts == 2)
                    {
                        antBonus = 300;
                    }
                    else if (mAnts == 3)
                    {
                        antBonus = 500;
                    }

                    if (mAnts != 3)
                    {
                        perfect = false;
                    }

                    SaveData.LevelInfo info = new SaveData.LevelInfo();
                    // The ant count is stored as a char.
                    info.mAntsCollected = (char)mAnts;
                    info.mCompletion = perfect ? SaveData.LevelCompletion.PERFECT :
                                                 SaveData.LevelCompletion.WON;

                    // The save entry is addressed by zero-based scene and the selected level.
                    mUIMgr.UpdateLevelInfo(mUIMgr.GetSelectedScene() - 1,
                                           mUIMgr.GetSelectedLevel(),
                                           info);

                    // The total is the level's 1-based number times 100 plus every bonus. For
                    // example, level index 2 with 150, 200 and 500 gives 300 + 850 = 1150.
                    totalScore = (mLevelNum + 1) * 100
                                  + dilloBonus + powerBonus + antBonus;
                    mUIMgr.ShowResultsScreen(dilloBonus, powerBonus, antBonus, totalScore, 
                                             perfect, mAnts, 
                                             mLevelData[mLevelNum].mDillos.Length, 
                                             mLevelData[mLevelNum].mMinDillosForPerfect, 
                                             mNumOnBoard, 
                                             mLevelData[mLevelNum].mPowerups.Length,
                                             mLevelData[mLevelNum].mMinPowerUpsForPerfect, 
                                             powerUpsUsed, mLastX);
                    mSoundScript.PlayMusic(Music.RESULTS, true);
                    // The explosion's particle emitters stop emitting new particles while the
                    // results screen shows.
                    ParticleEmitter[] emitters = mExplosion.GetComponentsInChildren<ParticleEmitter>();
                    foreach (ParticleEmitter emitter in emitters)
                    {
                        emitter.emit = false;
                    }
                }
                else
                {
                    // On a loss, returning to LEVEL_START rebuilds the board and replays the
                    // level.
                    ReplayLevel();
                }
            }
            break;
        case GameState.LEVEL_PAUSE:
            break;
        case GameState.LEVEL_RESULTS:
            // do nothing here
            break;
        }
    }

    /// <summary>
    /// Destroys every object spawned for the current level and clears mBoardSet so the next
    /// LEVEL_START rebuilds the board. Data entries still refer to the destroyed objects until the
    /// next build.
    /// </summary>
    public void ClearLevel()
    {
        mLevelFailedText.hidden = true;
        mBoardSet = false;
        Destroy(mLightning);

        foreach (ScoreTileData tile in mLevelData[mLevelNum].mScoreTiles)
        {
            GameObject.Destroy(tile.MTile);
        }

        foreach (DilloData dat in mLevelData[mLevelNum].mDillos)
        {
            if (dat.MDillo)
            {
                // PieceScript.Cleanup runs before the dillo is destroyed.
                PieceScript piece = dat.MDillo.GetComponent<PieceScript>();

                if (piece)
                {
                    piece.Cleanup();
                }

                Destroy(dat.MDillo);
            }
        }

        foreach (ObjectData obj in mLevelData[mLevelNum].mObjects)
        {
            GameObject.Destroy(obj.MObj);
        }

        foreach (PowerUpData power in mLevelData[mLevelNum].mPowerups)
        {
            GameObject.Destroy(power.MObj);
        }
    }

    /// <summary>
    /// Called when an ant is collected; the count feeds the ant bonus and the perfect check.
    /// </summary>
    public void CollectedAnt()
    {
        mAnts++;
    }

    /// <summary>
    /// Each call counts one hit. Once the count reaches the score tile total the level is won: the
    /// buttons are hidden, the tile's position is kept for the explosion, and LevelOver starts the
    /// short win delay.
    /// </summary>
    public void HitScoreTile(GameObject tile)
    {
        mNumTilesHit++;

        if (mNumTilesHit >= mLevelData[mLevelNum].mScoreTiles.Length)
        {
            resetButton.hidden = true;
            pauseButton.hidden = true;

            mSoundScript.PlayMusic(Music.LEVEL_SUCCESS, false);
            mLastX = tile.transform.position;
            LevelOver();
        }
        else
        {
            // Otherwise the matching entry is marked used so HitWrongTile ignores later rolls over
            // it.
            foreach (ScoreTileData t in mLevelData[mLevelNum].mScoreTiles)
            {
                if (t.MTile == tile)
                {
                    t.MUsed = true;
                }
            }
        }
    }

    /// <summary>
    /// Ends the level when a dillo hits a wrong tile and no power-up is left unused; a level with
    /// no power-ups ends on the first such hit. Tiles already scored are not treated as wrong.
    /// </summary>
    public void HitWrongTile(GameObject tile)
    {
        bool allPowerUpsUsed = true;

        foreach (ScoreTileData scoreTile in mLevelData[mLevelNum].mScoreTiles)
        {
            if (scoreTile.MTile == tile && scoreTile.MUsed == true)
            {
                return; // already hit this tile
            }
        }

        // check if no powers are left
        foreach (PowerUpData pwr in mLevelData[mLevelNum].mPowerups)
        {
            if (pwr.MUsed == false)
            {
                allPowerUpsUsed = false;
                break;
            }
        }

        if (allPowerUpsUsed)
        {
            LevelOver();
        }
    }

    /// <summary>
    /// Starts LEVEL_OVER with a 0.5 second delay for a win, or 3 seconds plus failure music and
    /// text when not every score tile was hit. Update counts the delay down only after
    /// mRollFinished is set.
    /// </summary>
    public void LevelOver()
    {
        mTime = 0.5f;
        mState = GameState.LEVEL_OVER;

        if (mNumTilesHit < mLevelData[mLevelNum].mScoreTiles.Length)
        {
            mSoundScript.PlayMusic(Music.LEVEL_FAILED, false);

            // lose
            mTime = 3.0f;
            mLevelFailedText.hidden = false;
        }
    }

    /// <summary>
    /// True while the level is in LEVEL_OVER.
    /// </summary>
    public bool LastX()
    {
        return mState == HandleTouchScript.GameState.LEVEL_OVER;
    }

    /// <summary>
    /// Returns the partner pad of the given teleporter type, pairing 1A with 1B and so on, or null
    /// if the level has none. Only types at or after TELEPORTER_1A other than fromPad are compared,
    /// and the scan stops at the first match.
    /// </summary>
    public GameObject FindTeleporter(ObjectType fromPad)
    {
        GameObject pad = null;

        foreach (ObjectData data in mLevelData[mLevelNum].mObjects)
        {
            if (data.mObject >= ObjectType.TELEPORTER_1A && 
                data.mObject != fromPad)
            {
                switch(fromPad)
                {
                case ObjectType.TELEPORTER_1A:
                    if (data.mObject == ObjectType.TELEPORTER_1B)
                        pad = data.MObj;
                    break;
                case ObjectType.TELEPORTER_1B:
                    if (data.mObject == ObjectType.TELEPORTER_1A)
                        pad = data.MObj;
                    break;
                case ObjectType.TELEPORTER_2A:
                    if (data.mObject == ObjectType.TELEPORTER_2B)
                        pad = data.MObj;
                    break;
                case ObjectType.TELEPORTER_2B:
                    if (data.mObject == ObjectType.TELEPORTER_2A)
                        pad = data.MObj;
                    break;
                case ObjectType.TELEPORTER_3A:
                    if (data.mObject == ObjectType.TELEPORTER_3B)
                        pad = data.MObj;
                    break;
                case ObjectType.TELEPORTER_3B:
                    if (data.mObject == ObjectType.TELEPORTER_3A)
                        pad = data.MObj;
                    break;
                case ObjectType.TELEPORTER_4A:
                    if (data.mObject == ObjectType.TELEPORTER_4B)
                        pad = data.MObj;
                    break;
                case ObjectType.TELEPORTER_4B:
                    if (data.mObject == ObjectType.TELEPORTER_4A)
                        pad = data.MObj;
                    break;
                default: 
                    break;
                }
            }

            if (pad != null)
            {
                break;
            }
        }

        return pad;
    }

    /// <summary>
    /// While the camera intro plays, rewinds it and restarts the scene music; otherwise forces
    /// LEVEL_OVER with no delay, so the next Update clears the board and goes on as after a normal
    /// level end.
    /// </summary>
    public void ResetLevel(UIButton sender)
    {
        if (mMainCamera.animation.isPlaying)
        {
            mMainCamera.animation.Rewind();
            mSoundScript.StopMusic();
            mSoundScript.PlayMusic(Music.Level_1 + (mUIMgr.GetSelectedScene() - 1), true);
        }
        else
        {
            mTime = 0.0f;
            mState = GameState.LEVEL_OVER;
        }
    }

    /// <summary>
    /// Returns to LEVEL_START and shows the buttons again; it does not destroy spawned objects
    /// itself.
    /// </summary>
    public void ReplayLevel()
    {
        mState = GameState.LEVEL_START;
	    resetButton.hidden = false;
        pauseButton.hidden = false;
    }

    /// <summary>
    /// Switches the level index and restarts; objects of the previous level are only removed by
    /// ClearLevel, which reads mLevelNum.
    /// </summary>
    public void SetLevel(int levelNum)
    {
        mLevelNum = levelNum;
        ReplayLevel();
    }

    /// <summary>
    /// Destroys both buttons and the failure text, then all spawned level objects.
    /// </summary>
    public void CleanupTouchScript(UIButton sender)
    {
        resetButton.destroy();
        pauseButton.destroy();

        mLevelFailedText.clear();
        ClearLevel();
    }

    /// <summary>
    /// Saves the current state for ResumeGame, freezes time with a time scale of 0, pauses sound
    /// and hides the buttons.
    /// </summary>
    public void PauseGame(UIButton sender)
    {
        mLastState = mState;
        mState = GameState.LEVEL_PAUSE;

        Time.timeScale = 0.0f;
        mSoundScript.Pause();

        resetButton.hidden = true;
        pauseButton.hidden = true;
    }

    /// <summary>
    /// Acts only in LEVEL_PAUSE, so a call without a pause does nothing; restores the saved state
    /// and time scale and restarts the scene music.
    /// </summary>
    public void ResumeGame(UIButton sender)
    {
        if (mState == GameState.LEVEL_PAUSE)
        {
            mState = mLastState;
            Time.timeScale = 1.0f;
            mSoundScript.Resume();
            mSoundScript.PlayMusic(Music.Level_1 + (mUIMgr.GetSelectedScene() - 1), true);

            resetButton.hidden = false;
            pauseButton.hidden = false;
        }
    }
}
