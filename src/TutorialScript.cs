using UnityEngine;

[System.Serializable]
public class TutorialScript : MonoBehaviour 
{
	/// <summary>
	/// Values are compared by order, so TutorialStep_Start must stay below every later step.
	/// </summary>
	public enum TutorialStep
	{
        TutorialStep_None = 0,
		TutorialStep_Start = 1,
       
		TutorialStep_PickDillo = 2,
       
		TutorialStep_PickPlacement = 3,
		TutorialStep_PickTube,
		TutorialStep_PickPowerup,
       
		TutorialStep_PickObstacle
	} 
   
	// The index of the tutorial
	public enum Tutorials
	{
		/// <summary>
		/// The values are bit positions in mTutorialsCompleted; reordering them changes which saved
		/// tutorials count as done.
		/// </summary>
		Tutorial_1_1 = 0,  // 1st try
		Tutorial_1_2,	 // 2nd try
		Tutorial_1_3,    // Stone tutorial, using the stones info.

		Tutorial_2_1,    // Multiple dillos
		Tutorial_3_1,    // Powerup
		Tutorial_4_1,    // Column addition
		Tutorial_5_1     // Row addition
	}

    // clear mark on the tutorial field that its done
    // this info is saved in the saved file.
	// Which tutorial is this...?
	public Tutorials TutorialLevel;

	// The image name for this tutorial
	public string TutorialImageName;

	//////////////////////////////////////////

	// Where to put this tutorial in the 8x8 tutorials
	public GridSpots Position;

	// if this is a powerup tutorial, put the powerup position in here
	public PowerUpSpots PowerupPosition;

	// How much time to show the tutorial for before going away
	public float ShowTime;

	// In what state of the game do we show the tutorials?
	public TutorialStep StartRequirement;
	public TutorialStep EndRequirement;

	// Step requirements we are waiting for
    private TutorialStep mCurrentStep;
    
    public void SetCurrentStep(TutorialStep step)
    {
        mCurrentStep = step;
    }
    
    // The tutorial state
    private enum TutorialState
    {
        Tutorial_Waiting,
        Tutorial_Running,
        Tutorial_Finished
    }
    // Our current state
    private TutorialState mState;
    
    // The image for this tutorial
    private UISprite mTutorialSprite;
   
    // Helper handle touch script that handles the logic of levels etc.
    private HandleTouchScript mHTS;
    
    // UI Manager
    private UIManager mUIMgr;
   
	// Initial wait before displaying tutorial image
	private float mInitialWait;
   
    // Initialize
	void Start () 
	{
		// Setup all state variables
		mCurrentStep = TutorialStep.TutorialStep_None;
		mState = TutorialState.Tutorial_Waiting;

		// The game controller that handles all game state.
        GameObject gc = GameObject.FindWithTag("GameController");
        mHTS = (HandleTouchScript)gc.GetComponent(typeof(HandleTouchScript));
        
		// The UI manager helps us with positions
        mUIMgr = UIManager.Instance;
        
        // Scale...
        Vector3 uiscale = new Vector3(mUIMgr.MUIScale.x * mUIMgr.MAspectScale.x, mUIMgr.MUIScale.y * mUIMgr.MAspectScale.y, 1);
        
        // If this tutorial was already completed, it's finished!
		if (GetTutorialCompleted())
        {
        	// A completed tutorial still builds its sprite but stays hidden, since the finished
        	// state never shows it.
        	mState = TutorialState.Tutorial_Finished;
        }
		
		// Find position for the element
		Vector3 arrowpos;
		
		// if it's a powerup, different lookup
		if (EndRequirement == TutorialStep.TutorialStep_PickPowerup)
		{
			// Powerup tutorials use the game controller's powerup positions instead of the grid.
			arrowpos = mHTS.mPowerUpPos[(int)PowerupPosition];
		}
		else if (EndRequirement == TutorialStep.TutorialStep_PickPlacement)
		{
			// Figure out if up or down
			int updown = ((int)Position % 8 == 0 ? 1 : 0);
			// In the first column the arrow shifts 1.5 down in z; elsewhere it shifts 1 along x.
			// Cell 8: x=2.5, z=-5.
			arrowpos.x = 3.5f - (int)Position / 8 + 1.0f * (1 - updown);
			arrowpos.y = 0;
			arrowpos.z = -3.5f + (int)Position % 8 - 1.5f * updown;
		}
		else
		{
			// Get the position from the grid positions
			arrowpos.x = 3.5f - (int)Position / 8;
			arrowpos.y = 0;
			arrowpos.z = -3.5f + (int)Position % 8;
		}
		
		// Screen y runs upward, so it is flipped to count from the top for addSprite.
		Vector3 spritepos = Camera.main.WorldToScreenPoint(arrowpos);
		spritepos.y = Screen.height - spritepos.y;

		// Add the sprite!
		mTutorialSprite = mUIMgr.UIButtons.addSprite(TutorialImageName, (int)spritepos.x, (int)spritepos.y, 0);
		mTutorialSprite.localScale = uiscale;
		spritepos.y = -spritepos.y;
		mTutorialSprite.position = spritepos;
		// Sprites without "hand" in their name are centred, moved 50 left and raised by their
		// height.
		if (!TutorialImageName.Contains("hand"))
		{
			mTutorialSprite.gameObjectOriginInCenter = true;
			spritepos = mTutorialSprite.position;
			spritepos.x -= 50;
			spritepos.y += mTutorialSprite.height;
			mTutorialSprite.position = spritepos;
		}
		mTutorialSprite.hidden = true;
		
		// Hard-coded 1 sec wait for now...
		mInitialWait = 1.0f;
	}

    public void OnDestroy()
    {
    }

	// Update is called once per frame
	void Update () 
	{	
        // go through tutorial state logic
        switch (mState)
        {
            case TutorialState.Tutorial_Waiting:
                // We're waiting for the game to start
			if (IsCorrectLevel() && mHTS.IsInState(HandleTouchScript.GameState.LEVEL_PLAY))
                {
					// Wait for a second, then start showing Tutorials
					mInitialWait -= Time.deltaTime;
					// Do we have the correct step? yeah
					if ((StartRequirement == mCurrentStep) && (mInitialWait <= 0))
					{
						// Show the tutorial!
						mState = TutorialState.Tutorial_Running;
						mTutorialSprite.hidden = false;
						mTutorialSprite.alphaFromTo(0.25f, 0, 1, Easing.Linear.easeInOut);
					}
                }
            break;
                
            case TutorialState.Tutorial_Running:
				// Have we finished the required steps already?
				if (mHTS.IsInState(HandleTouchScript.GameState.LEVEL_PLAY) ||
					mHTS.IsInState(HandleTouchScript.GameState.PLAY_LIGHTNING) ||
					mHTS.IsInState(HandleTouchScript.GameState.WAIT_SPAWN))
				{
					// Check if we're in a correct state..
					ShowTime -= Time.deltaTime;
				
					// Hide the text if the requirement is fulfilled
                	if (ShowTime <= 0 || 
						(EndRequirement != TutorialStep.TutorialStep_None && mCurrentStep == EndRequirement) ||
						(EndRequirement == TutorialStep.TutorialStep_None && mCurrentStep > TutorialStep.TutorialStep_Start))
                	{
                    	mState = TutorialState.Tutorial_Finished;
						// Completion is saved at once, so the hint is never shown again, even if
						// it closed only by timeout.
						SetTutorialCompleted();
						
						// Hide it nicely
						mTutorialSprite.alphaFromTo(0.25f, 1, 0, Easing.Linear.easeInOut);
                	}
					else
					{
						mTutorialSprite.hidden = false;
					}
				}
				else
				{
					mTutorialSprite.hidden = true;
				}
            break;
         
            case TutorialState.Tutorial_Finished:
            break;
        }
	}
    
    
    ///////////////
    // HELPERS
    
    // Is this tutorial flag set on?
	private bool GetTutorialCompleted()
    {           
		// No mask here, unlike the setter; both agree only while the enum stays under 32 values.
		return (mUIMgr.mSaveData.mTutorialsCompleted & (1 << (int)TutorialLevel)) != 0;
    }
    
	private void SetTutorialCompleted()
	{
	    // Save tutorial flag        
		mUIMgr.mSaveData.mTutorialsCompleted |= (1 << ((int)TutorialLevel & 31));

        SaveAndLoad.Save(mUIMgr.mSaveData); 
	}
    
	private bool IsCorrectLevel()
	{
		// Get the level to set the right state
		bool retval = false;

		int sceneID = mUIMgr.GetSelectedScene();
		int levelIndex = mUIMgr.GetSelectedLevel() ;
		// Each tutorial belongs to one scene and level index; values outside the enum never match.
		switch (TutorialLevel)
		{
		case TutorialScript.Tutorials.Tutorial_1_1:
			retval = sceneID == 1 && levelIndex == 0;
			break;
		case TutorialScript.Tutorials.Tutorial_1_2:
			retval = sceneID == 1 && levelIndex == 1;
			break;
		case TutorialScript.Tutorials.Tutorial_1_3:
			retval = sceneID == 1 && levelIndex == 2;
			break;
            
		case TutorialScript.Tutorials.Tutorial_2_1:
			retval = sceneID == 2 && levelIndex == 0;
			break;
		case TutorialScript.Tutorials.Tutorial_3_1:
			retval = sceneID == 3 && levelIndex == 0;
			break;
		case TutorialScript.Tutorials.Tutorial_4_1:
			retval = sceneID == 4 && levelIndex == 0;
			break;
		case TutorialScript.Tutorials.Tutorial_5_1:
			retval = sceneID == 5 && levelIndex == 0;
			break;
		}

		return retval;
	}
}
