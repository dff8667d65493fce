/*
 * Plays sound effects and music through two audio sources it adds to its own object in Start: a
 * looping music source and a source for one-shot effects. Instance returns the last object that
 * ran Awake or, if there is none, instantiates a prefab from Resources and uses its component.
 * Clips are picked by casting SoundFX or Music values to indexes into the inspector arrays.
 */
using UnityEngine;

public class SoundScript : MonoBehaviour
{
    private static SoundScript instance = null;

    public AudioClip[] mAudioClips;
    public AudioClip[] mMusicClips;

    AudioSource mMusic;
    AudioSource mSFX;

    void Awake()
    {
        // Each Awake overwrites instance, so a later copy replaces the reference;
        // DontDestroyOnLoad keeps the object across scene loads.
        instance = this;

        DontDestroyOnLoad(transform.gameObject);
    }

    public static SoundScript Instance
    {
        get
        {
            if(instance == null)
            {
                GameObject temp = Instantiate(Resources.Load("Objects/SoundFX"), new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                instance = temp.GetComponent<SoundScript>();
            }

            return instance;
        }
    }

	// Use this for initialization
	void Start ()
    {
        // The sources exist only once Start has run, so playback calls made before then find them
        // unset.
        mMusic = gameObject.AddComponent("AudioSource") as AudioSource;
        mMusic.volume = 0.5f;
        mMusic.minDistance = 100;
        mMusic.maxDistance = 200;
        mMusic.loop = true;

        mSFX = gameObject.AddComponent("AudioSource") as AudioSource;
        mSFX.volume = 0.75f;
        mSFX.minDistance = 100;
        mSFX.maxDistance = 200;
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}

    public void Pause()
    {
        mMusic.Pause();
        mSFX.Pause();
    }

    public void Resume()
    {
        if (mMusic.isPlaying == false)
        {
            mMusic.Play();
        }
        if (mSFX.isPlaying == false)
        {
            mSFX.Play();
        }
    }

    public void PlaySFX(SoundFX clipID)
    {
        // An enum value past the end of the clip array plays nothing.
        if ((int)clipID >= mAudioClips.Length)
        {
            return;
        }

        mSFX.PlayOneShot(mAudioClips[(int)clipID]);
    }

    public void PlayMusic(Music clipID, bool loop)
    {
        if ((int)clipID >= mMusicClips.Length)
        {
            return;
        }

        // Asking for the clip already playing leaves it running without restarting it or changing
        // loop; a different clip is stopped so the next check starts the new one.
        if (mMusic.isPlaying == true && mMusic.clip != mMusicClips[(int)clipID])
        {
            mMusic.Stop();
        }

        if (mMusic.isPlaying == false)
        {
            mMusic.clip = mMusicClips[(int)clipID];
            mMusic.loop = loop;
            mMusic.Play();
        }
    }

    public void StopMusic()
    {
        if (mMusic.isPlaying == true)
        {
            mMusic.Stop();
        }
    }

    public void StopSFX()
    {
        mSFX.Stop();
    }

    public void SetSFXVolume(float value)
    {
        mSFX.volume = value;
    }

    public void SetMusicVolume(float value)
    {
        mMusic.volume = value;
    }
}
