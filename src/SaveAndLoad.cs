/*
 * Saves the player's progress and settings to one binary file with no header or count, and reads
 * them back. Each level is written scene by scene as a 4-byte completion followed by a char ant
 * count, then the two float volumes and the two int bit sets follow. Load must read the fields in
 * exactly the order that Save writes them.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// Keeps the save data in one file in the application's persistent data folder.
/// </summary>
public static class SaveAndLoad
{
    private static string FilePath
    {
        get { return Path.Combine(Application.persistentDataPath, "SaveData.dat"); }
    }

    public static void Save(SaveData data)
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        // File.Create truncates any earlier file, so each save rewrites it whole.
        using (BinaryWriter writer = new BinaryWriter(File.Create(FilePath)))
        {
            // A foreach over a 2D array runs the last index fastest, which is the same
            // scene-then-level order that Load reads.
            foreach (SaveData.LevelInfo info in data.mPlayerLevelInfo)
            {
                writer.Write((int)info.mCompletion);
                // The char is written UTF-8 encoded, taking one byte below 128, and ReadChar
                // decodes it back the same way.
                writer.Write(info.mAntsCollected);
            }
            writer.Write(data.mMusicVolume);
            writer.Write(data.mSFXVolume);
            writer.Write(data.mStoriesWatched);
            writer.Write(data.mTutorialsCompleted);
        }
    }

    /// <summary>
    /// A new game's data when nothing has been saved yet.
    /// </summary>
    public static SaveData Load()
    {
        SaveData data = new SaveData();
        if (!File.Exists(FilePath))
        {
            return data;
        }

        // A file shorter than this layout makes a read throw EndOfStreamException.
        using (BinaryReader reader = new BinaryReader(File.OpenRead(FilePath)))
        {
            for (int scene = 0; scene < UIManager.NUM_SCENES; scene++)
            {
                for (int level = 0; level < UIManager.NUM_LEVELS; level++)
                {
                    data.mPlayerLevelInfo[scene, level].mCompletion = (SaveData.LevelCompletion)reader.ReadInt32();
                    data.mPlayerLevelInfo[scene, level].mAntsCollected = reader.ReadChar();
                }
            }
            data.mMusicVolume = reader.ReadSingle();
            data.mSFXVolume = reader.ReadSingle();
            data.mStoriesWatched = reader.ReadInt32();
            data.mTutorialsCompleted = reader.ReadInt32();
        }
        return data;
    }
}
