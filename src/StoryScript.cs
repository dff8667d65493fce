/*
 * Runs a story movie scene in which the main camera's animation is the movie and its soundtrack
 * plays as a sound effect. Update shows the continuation text late in movie 12, and ends the scene
 * when the animation stops or on a second click, since the first click only reveals the skip
 * prompt. Finish clears both texts, stops the soundtrack, loads the main menu, saves the movie as
 * watched, then acts on UIManager's next step.
 */
using UnityEngine;

public class StoryScript : MonoBehaviour {

	// Use this for initialization
    private UITextInstance mTouchAgainToSkip;
    private UITextInstance mTBC;
    
    void Start ()
    {        
        // Movie numbers are mapped to effect ids by offset, so movie 7 plays Level_1_Movie and
        // movie 8 plays Level_2_Movie.
        SoundScript.Instance.PlaySFX(SoundFX.Level_1_Movie + (UIManager.Instance.mSelectedMovie - 7));
        
        // The soundtrack plays on the effects source, so stopping music afterwards leaves it
        // running.
        SoundScript.Instance.StopMusic();
        
        mTouchAgainToSkip = UIManager.Instance.mText.addTextInstance("Click again to Skip", 0, 0, 1, 1, Color.white, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
        mTouchAgainToSkip.positionFromBottom(0.1f);
        // The prompt's hidden flag doubles as the click state that Update reads.
        mTouchAgainToSkip.hidden = true;
        
        // TBC logo!
        mTBC = UIManager.Instance.mText.addTextInstance("tO BE ConTInueD", 0, 0, 1, 1, Color.white, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
        mTBC.positionFromTop(0.5f);
        mTBC.hidden = true;
    }
	
	// Update is called once per frame
	void Update ()
    {     
        // End of the movie
        if (UIManager.Instance.mSelectedMovie == 12 && Camera.main.animation[Camera.main.animation.clip.name].time > 25)
        {
            // This shows only for movie 12, once the current clip passes 25 seconds, and it stays
            // shown until Finish.
            mTBC.hidden = false;
        }
        
		if (!Camera.main.animation.isPlaying)
        {
            Finish();
        }   
        
        if (Input.GetMouseButtonUp(0))
        {
            if (mTouchAgainToSkip.hidden == true)
            {
                mTouchAgainToSkip.hidden = false;
            }
            else
            {
                Finish();
            }
        }
	}
    
    private void Finish()
    {
        mTouchAgainToSkip.clear();
        mTBC.clear();
     
        SoundScript.Instance.StopSFX();

        Application.LoadLevel((int)Scenes.Main_Menu);
        
        Resources.UnloadUnusedAssets();
        
        // Mark this movie as been watched
        UIManager.Instance.mSaveData.mStoriesWatched |= 1 << (UIManager.Instance.mSelectedMovie & 31);
        SaveAndLoad.Save(UIManager.Instance.mSaveData);
        
        // Show_NextLevel loads the selected scene; the other two cases go back to the main menu
        // and open level select or credits, and any other value leaves the main menu.
        switch (UIManager.Instance.mMovieNextStep)
        {
            case UIManager.MovieNextStep.Show_NextLevel:
                UIManager.Instance.LoadLevel(UIManager.Instance.GetSelectedScene());
                break;
                
            case UIManager.MovieNextStep.Show_LevelSelect:
                UIManager.Instance.ReturnToMainMenu(null);
                UIManager.Instance.SetSceneSelect(null);
                UIManager.Instance.SetLevelSelect(null);
                break;
                
            case UIManager.MovieNextStep.Show_Credits:
                UIManager.Instance.ReturnToMainMenu(null);
                UIManager.Instance.SetCreditsState(null);
                break;
        }
    }
}
