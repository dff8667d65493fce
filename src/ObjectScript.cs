/*
 * Drives one board object's visuals: random idle animations, a bump reaction, stretch clips,
 * score-tile material swaps, and an electrocution that ends with the object destroyed. A private
 * state machine advances in Update each frame. PlayBumped and PlayElectrocuted move it out of
 * NONE. BUMPED returns to NONE when its clip ends, while ELECTROCUTED fades the object and passes
 * through BURNED to destroy it. Sound comes from the shared SoundScript instance fetched in Start.
 */
using UnityEngine;
using System;

public class ObjectScript : MonoBehaviour {
	public BaseType mBaseType;
	public ObjectType mObjectType;
	public PowerUpType mPowerUpType;
	public YesNo mDestructible;
	public Material[] mScoreTileMaterials;
	public int mColor;
	public YesNo mOccupied;
	public Orient mRotation;
	public GameObject mCollider;
    /// <summary>
    /// Seconds since PlayElectrocuted was called; it drives the colour fade in the ELECTROCUTED
    /// case.
    /// </summary>
    private float mTime;
	
	private enum STATE
	{
		NONE,
        BUMPED,
		ELECTROCUTED,
		BURNED
	}
	
	private STATE mState;
	
    /// <summary>
    /// Random.Range with int bounds excludes the upper bound, so picks from these arrays use
    /// indices 0 to 6.
    /// </summary>
    private string[] antIdleAnimations = new string[7] { "Idle_1", "Idle_2", "Idle_3", "Idle_4", "Idle_5", "Idle_6", "Idle_7" };
    private string[] dogIdleAnimations = new string[7] { "Idle_000", "Idle_001", "Idle_002", "Idle_003", "Idle_004", "Idle_005", "Idle_006" };

    private SoundScript mSoundScript;
	
	private void Start()
	{
		// Start overwrites mCollider and mOccupied whatever the inspector held, so each object
		// begins unoccupied with no collider reference.
		mState = STATE.NONE;
		mCollider = null;
		mOccupied = YesNo.NO;
		
        if (mObjectType == ObjectType.ANT)
        {
            int random = UnityEngine.Random.Range(0, antIdleAnimations.Length);
            animation[antIdleAnimations[random]].normalizedTime = 0.0f;
            animation[antIdleAnimations[random]].speed = 1.0f;
            animation[antIdleAnimations[random]].wrapMode = WrapMode.Once;
            animation.Play(antIdleAnimations[random]);
        }
        else if (mObjectType == ObjectType.PIT_BULL || mObjectType == ObjectType.ALIEN || mObjectType == ObjectType.RICH_CAT)
        {
            PlayDogIdle();
        }

        mSoundScript = SoundScript.Instance;
    }
	
	private void Update()
	{
		switch (mState)
		{
		case STATE.NONE:
			
            // Each idle clip plays once, and when it stops a new one is picked at random, so idles
            // chain without looping one clip. Types other than ants and the three dog-like types
            // play no idle here.
            if (mObjectType == ObjectType.ANT)
            {
                if (animation && !animation.isPlaying)
                {
                    int random = UnityEngine.Random.Range(0, antIdleAnimations.Length);
                    animation[antIdleAnimations[random]].normalizedTime = 0.0f;
                    animation[antIdleAnimations[random]].speed = 1.0f;
                    animation[antIdleAnimations[random]].wrapMode = WrapMode.Once;
                    animation.Play(antIdleAnimations[random]);
                }
            }
            else if (mObjectType == ObjectType.PIT_BULL || mObjectType == ObjectType.ALIEN || mObjectType == ObjectType.RICH_CAT)
            {
                if (animation && !animation.isPlaying)
                {
                    PlayDogIdle();
                }
            }
            break;
        case STATE.BUMPED:
            // Reaching BUMPED always means PlayBumped found an Animation, so there is no null
            // check here, unlike in NONE; when "bumped" ends, only the dog types have a dog idle
            // clip to go back to.
            if (!animation.isPlaying)
            {
                if (mObjectType == ObjectType.PIT_BULL || mObjectType == ObjectType.ALIEN || mObjectType == ObjectType.RICH_CAT)
                {
                    PlayDogIdle();
                }
                mState = STATE.NONE;
            }
            break;
        case STATE.ELECTROCUTED:

			// Mathf.Lerp clamps its t to 0..1, so time is 0.8 times mTime, capped at 0.8. For
			// example, after 0.5 s time is 0.4, and the 0.7 threshold is reached once mTime hits
			// 0.875 s.
			mTime += Time.deltaTime;
			float time = Mathf.Lerp(0.0f, 0.8f, mTime);
			
			Renderer[] renderers;
			
			// Every renderer on the object and its children darkens together from white towards
			// black.
			renderers = transform.GetComponentsInChildren<Renderer>();
			foreach (Renderer renderer in renderers)
			{
				renderer.material.color=Color.Lerp(Color.white, Color.black, time);
			}
			
			if (time >= 0.7f)
			{
				
				// Types with no case here still fade and are destroyed, but spawn no particle
				// effect.
				switch (mObjectType)
				{
				case ObjectType.PIT_BULL:
					Instantiate(Resources.Load("Particles/electro_burn_pitbull"), this.transform.position, Quaternion.Euler(0.0f, 0.0f, 0.0f));
					break;
				case ObjectType.ALIEN:
					Instantiate(Resources.Load("Particles/electro_burn_alien"), this.transform.position, Quaternion.Euler(0.0f, 0.0f, 0.0f));
					break;
				case ObjectType.RICH_CAT:
					Instantiate(Resources.Load("Particles/electro_burn_cat"), this.transform.position, Quaternion.Euler(0.0f, 0.0f, 0.0f));
					break;
				case ObjectType.ANT:
					Instantiate(Resources.Load("Particles/electro_burn_ant"), this.transform.position, Quaternion.Euler(0.0f, 0.0f, 0.0f));
					break;
				case ObjectType.CACTUS:
					Instantiate(Resources.Load("Particles/electro_explosion_cactus"), this.transform.position, Quaternion.Euler(0.0f, 0.0f, 0.0f));
					break;
				case ObjectType.POTTED_PLANT:
					Instantiate(Resources.Load("Particles/electro_explosion_flower"), this.transform.position, Quaternion.Euler(0.0f, 0.0f, 0.0f));
					break;
				}				
				
				// Destruction waits for the next frame's BURNED case, so the particles appear one
				// frame before the object goes.
				mState = STATE.BURNED;
			}
			
			break;
		case STATE.BURNED:
			mState = STATE.NONE;
			Destroy(gameObject);
			break;
		}
	}
	
	public void SetMaterial(int matNum)
	{
		// Only the first Renderer found on this object or its children gets the material, and
		// matNum must be a valid index into mScoreTileMaterials.
		Renderer renderer = GetComponentInChildren<Renderer>();

		renderer.material = mScoreTileMaterials[matNum];
		// mColor holds the material index just applied, not a Color value.
		mColor = matNum;
	}

    public void PlayDogIdle()
    {
        // Expects the Animation component to hold all seven dog idle clips. Once mode lets Update
        // start the next idle when this one ends.
        int random = UnityEngine.Random.Range(0, dogIdleAnimations.Length);
        animation[dogIdleAnimations[random]].normalizedTime = 0.0f;
        animation[dogIdleAnimations[random]].speed = 1.0f;
        animation[dogIdleAnimations[random]].wrapMode = WrapMode.Once;
        animation.Play(dogIdleAnimations[random]);
    }

	public void PlayElectrocuted()
	{
		// Resetting mTime restarts the fade from white, and setting the state replaces NONE or
		// BUMPED.
		mTime = 0.0f;
		mState = STATE.ELECTROCUTED;

        // Cactus and potted plant get no Electrocuted clip or sound; they only fade and then
        // explode in Update.
        if (mObjectType == ObjectType.PIT_BULL || mObjectType == ObjectType.ALIEN || mObjectType == ObjectType.RICH_CAT || mObjectType == ObjectType.ANT)
        {
            animation["Electrocuted"].normalizedTime = 0.0f;
            animation["Electrocuted"].speed = 1.0f;
            animation["Electrocuted"].wrapMode = WrapMode.Once;
            animation.Play("Electrocuted"); 

            if (mObjectType == ObjectType.ANT)
            {
                mSoundScript.PlaySFX(SoundFX.ANT_ZAPPED);
            }
            else if (mObjectType == ObjectType.PIT_BULL)
            {
                mSoundScript.PlaySFX(SoundFX.DOG_ZAPPED); 
            }
            else if (mObjectType == ObjectType.RICH_CAT)
            {
                mSoundScript.PlaySFX(SoundFX.CAT_ZAPPED); 
            }
            else if (mObjectType == ObjectType.ALIEN)
            {
                mSoundScript.PlaySFX(SoundFX.ALIEN_ZAPPED); 
            }
        }
	}
	
    public void PlayBumped()
    {
        // Without an Animation component the state stays unchanged, which is what lets the BUMPED
        // case skip its null check.
        if (animation)
        {
            mState = STATE.BUMPED;
            animation["bumped"].normalizedTime = 0.0f;
            animation["bumped"].speed = 1.0f;
            animation["bumped"].wrapMode = WrapMode.Once;
            animation.Play("bumped");
        }
    }

    public void PlaySwell(int which)
    {
        // Only 0 (forward stretch) and 1 (backward stretch) play a clip. Any other value does
        // nothing, and the state machine is never touched here.
        switch (which)
        {
            case 0:
                animation["Stretch_FW"].normalizedTime = 0.0f;
                animation["Stretch_FW"].speed = 1.0f;
                animation["Stretch_FW"].wrapMode = WrapMode.Once;
                animation.Play("Stretch_FW");
                break;
            case 1:
                animation["Stretch_BW"].normalizedTime = 0.0f;
                animation["Stretch_BW"].speed = 1.0f;
                animation["Stretch_BW"].wrapMode = WrapMode.Once;
                animation.Play("Stretch_BW");
                break;
        }
    }
}
