using System;

/// <summary>
/// The player's progress and settings, kept by SaveAndLoad between runs.
/// </summary>
[Serializable]
public class SaveData
{
    /// <summary>
    /// Ordered: a level can be played from UNLOCKED up, and counts as done from INCOMPLETE up.
    /// </summary>
    public enum LevelCompletion
    {
        LOCKED,
        UNLOCKED,
        INCOMPLETE,
        WON,
        PERFECT,
    }

    [Serializable]
    public struct LevelInfo
    {
        public LevelCompletion mCompletion;
        public char mAntsCollected;
    }

    public LevelInfo[,] mPlayerLevelInfo = new LevelInfo[UIManager.NUM_SCENES, UIManager.NUM_LEVELS];
    public float mMusicVolume = 0.5f;
    public float mSFXVolume = 0.75f;
    // Bit sets: a story by its movie's scene number, a tutorial by its TutorialScript.Tutorials
    // value.
    public int mStoriesWatched;
    public int mTutorialsCompleted;

    public SaveData()
    {
        ResetProgress();
    }

    public bool GetIsSceneUnlocked(int sceneIndex)
    {
        return mPlayerLevelInfo[sceneIndex, 0].mCompletion >= LevelCompletion.UNLOCKED;
    }

    /// <summary>
    /// Opens the level after this one, or the first level of the next scene after the last level;
    /// nothing follows the last level of the last scene.
    /// </summary>
    public void UnlockNextLevel(int sceneIndex, int levelIndex)
    {
        if (++levelIndex == UIManager.NUM_LEVELS)
        {
            levelIndex = 0;
            sceneIndex++;
        }

        if (sceneIndex < UIManager.NUM_SCENES && mPlayerLevelInfo[sceneIndex, levelIndex].mCompletion == LevelCompletion.LOCKED)
        {
            mPlayerLevelInfo[sceneIndex, levelIndex].mCompletion = LevelCompletion.UNLOCKED;
        }
    }

    /// <summary>
    /// Clears the levels, stories and tutorials back to a new game's and saves; the volumes stay.
    /// </summary>
    public void ResetSaveData(UIButton sender)
    {
        ResetProgress();
        SaveAndLoad.Save(this);
    }

    private void ResetProgress()
    {
        mPlayerLevelInfo = new LevelInfo[UIManager.NUM_SCENES, UIManager.NUM_LEVELS];
        mPlayerLevelInfo[0, 0].mCompletion = LevelCompletion.UNLOCKED;
        mStoriesWatched = 0;
        mTutorialsCompleted = 0;
    }
}
