/*
 * Drives one game piece from the moment it emerges until it scores, settles, burns or is removed.
 * Each frame, Update runs a state machine, and OnTriggerEnter changes the roll while the piece is
 * in ROLL. SetDestination is called from outside to start a roll. After the Rolling_start clip, a
 * separate RollingDillo ball object is spawned, and the piece's own renderers are hidden. The
 * piece and the ball are then kept in step through SendMessage calls that share mStartPos,
 * mDestPos, mDirection and mTime. Progress is reported to the HandleTouchScript found on the
 * GameController object: emerge finished, roll finished, ants collected, and right or wrong
 * scoring tiles.
 */
using UnityEngine;

public class PieceScript : MonoBehaviour
{
    /// <summary>
    /// The maximum degrees turned per frame in Quaternion.RotateTowards, so the speed depends on
    /// frame rate. For example, a 90° turn takes 30 frames.
    /// </summary>
    private const float mTurnSpeed = 3f;
    
    enum STATE
    {
        BEGIN,
        START_ROLL,
        ROLL,
        END_ROLL,
        STOPPED,
        STOPPED_IN_A_TUBE,
        IDLE,
        TURN,
        DYNAMITE,
        DIGGING,
        ELECTROCUTED,
        BURNING,
        TELEPORTING_OUT,
        TELEPORTING_NETHERSPACE,
        TELEPORTING_IN
    };

    /// <summary>
    /// True only while the piece rests inside a broken tube.
    /// </summary>
    public bool NoShock { get { return mState == STATE.STOPPED_IN_A_TUBE; } }

    public Material[] materials;

    /// <summary>
    /// Set to true once SetDestination first sends the piece rolling.
    /// </summary>
    public bool mOnBoard;

    /// <summary>
    /// Index into materials, set by SetMaterial. It is compared with the mColor of scoring tiles.
    /// </summary>
    private int mColor;
    private STATE mState;
    private Vector3 mStartPos;
    private Vector3 mDestPos;
    private Quaternion mDestRot;
    /// <summary>
    /// The heading of the current roll. It decides how tubes turn the piece and which way it leaves
    /// a teleporter. ZERO rolls toward z = 1.5 with yaw 180, NINETY toward x = 3.5 with yaw 270,
    /// ONE_EIGHTY toward z = -3.5 with yaw 0, and TWO_SEVENTY toward x = -1.5 with yaw 90.
    /// </summary>
    private Orient mDirection;
    /// <summary>
    /// The Lerp parameter for the roll. Because Vector3.Lerp clamps t at 1, every straight roll
    /// lasts one second whatever its length. ELECTROCUTED reuses it for the colour fade.
    /// </summary>
    private float mTime;
    /// <summary>
    /// The countdown for the three teleport phases: 2 s out, 1 s in netherspace and 2 s in.
    /// </summary>
    private float mTeleportTime;
    /// <summary>
    /// Only Start clears these two flags, so each check in STOPPED runs at most once per piece.
    /// </summary>
    private bool mScoreChecked;
    private bool mTeleportChecked;
    /// <summary>
    /// When set, mPad is the teleporter this piece stopped on, and OnDestroy uses it to release the
    /// pad pair.
    /// </summary>
    private bool mOnAPad;

    private GameObject mBall;
    private GameObject mPad;
    /// <summary>
    /// The partner pad chosen on entering a teleporter. It is read and cleared when TELEPORTING_OUT
    /// ends.
    /// </summary>
    private GameObject mToPad;
    /// <summary>
    /// The board tube the piece is passing through, or the broken tube it sits in. OnDestroy
    /// removes it only in the second case.
    /// </summary>
    private GameObject mTube;

    private int mNumAntGhosts;
    /// <summary>
    /// Three fixed slots of particle ghosts, each with its own remaining lifetime. A time of 0 or
    /// less marks the slot as free.
    /// </summary>
    private GameObject[] mAntGhosts = new GameObject[3];
    private float[] mGhostTimes = new float[3];

    private GameObject mDigEffect;
    private ParticleEmitter[] mDigEmitter;

    private HandleTouchScript mHts;

	/// <summary>
	/// Flags that report the result of a tube entry: stop ends the roll, and reset redirects it.
	/// </summary>
	bool stop;
	bool reset;

	/// <summary>
	/// Holds a count of quarter turns until it is multiplied by 90 into degrees.
	/// </summary>
	float yRot;
	Vector3 objPos;
	Vector3 destPos;

	private SoundScript mSoundScript;
    
    void Start()
    {
        mOnBoard = false;
        mTime = mTeleportTime = 0f;
        mState = STATE.BEGIN;
        
        mScoreChecked = false;
		mTeleportChecked = false;
		mOnAPad = false;
		mToPad = null;

        mTube = null;

        mSoundScript = SoundScript.Instance;
        
        // Euler y of -45 reads back as 315, which is the yaw that STOPPED and TURN compare
        // against.
        mDestRot = Quaternion.Euler(0f, -45f, 0f);
        
        // BEGIN waits for this clip to finish before it turns the dig particles off.
        animation.Play("Emerge");
        
        // The dig particles start at the spawn point and play during the emerge. They are reused
        // later for digging.
        mDigEffect = Instantiate(Resources.Load("Particles/Gas_Digging"), transform.position, Quaternion.Euler(0f, 0f, 0f)) as GameObject;
        mDigEmitter = mDigEffect.GetComponentsInChildren<ParticleEmitter>();
        
        mNumAntGhosts = 0;
        
        for (int i = 0; i < 3; i++)
        {
            mAntGhosts[i] = null;
            mGhostTimes[i] = 0f;
        }
        
        // A GameController-tagged object carrying HandleTouchScript must exist, because every
        // state change reports to it.
        GameObject gameController = GameObject.FindWithTag("GameController");
        mHts = gameController.GetComponent<HandleTouchScript>();
    }
    
    public void OnDestroy()
    {
        // The pad pair is freed only when the partner pad holds no other piece. Otherwise both
        // stay marked occupied for that piece.
        if (mOnAPad)
        {
            ObjectScript os = mPad.GetComponent<ObjectScript>();
            os.mCollider = null;
            GameObject goToPad = mHts.FindTeleporter(os.mObjectType);
            ObjectScript osTo = goToPad.GetComponent<ObjectScript>();
            if (osTo.mCollider == null)
            {
                os.mOccupied = YesNo.NO;
                osTo.mOccupied = YesNo.NO;
            }
        }

		Destroy(mDigEffect);

		for (int i = 0; i < 3; i++)
		{
			Destroy(mAntGhosts[i]);
		}

        Destroy(mBall);
        
        // While the piece is only passing through, mTube points at a live board tube, which must
        // not be destroyed.
        if (mState == STATE.STOPPED_IN_A_TUBE)
        {
            Destroy(mTube);
        }
    }
    
    void OnTriggerEnter(Collider collider)
    {
		// Triggers count only while the piece is in ROLL. This covers teleporting, stopping and
		// idle pieces.
		if(mState != STATE.ROLL) return;

        ObjectScript os = collider.collider.gameObject.GetComponent<ObjectScript>();
		objPos = collider.collider.gameObject.transform.position;
		// The centre of the entered object, flattened to y = 0. It becomes the new start point,
		// and destPos becomes the new target when the roll is redirected.
		objPos = destPos = new Vector3(objPos.x, 0f, objPos.z);

        stop = reset = false;

        if (os.mObjectType == ObjectType.PLAY_TUBE)
        {
            mSoundScript.PlaySFX(SoundFX.ENTER_TUBE);

            os.PlaySwell(0);
            mBall.SendMessage("SetRender", false);

            mTube = collider.collider.gameObject;
            
            // A tube blocks two of the four headings and turns the other two. For example, heading
            // ZERO into a tube rotated ZERO snaps to its centre and continues toward x = 3.5 as
            // NINETY with yaw 270.
            switch (mDirection)
            {
            case Orient.ZERO:
                if (os.mRotation == Orient.ONE_EIGHTY || os.mRotation == Orient.TWO_SEVENTY)
                {
                    stop = true;
                }
                else
                {
                    reset = true;
                    if (os.mRotation == Orient.ZERO)
                    {
                        destPos.x = 3.5f;
                        mDirection = Orient.NINETY;
                        yRot = 3f;
                    } 
                    else
                    {
                        destPos.x = -1.5f;
                        mDirection = Orient.TWO_SEVENTY;
                        yRot = 1f;
                    }
                }
                break;
            case Orient.NINETY:
                if (os.mRotation == Orient.ZERO || os.mRotation == Orient.TWO_SEVENTY)
                {
                    stop = true;
                }
                else
                {
                    reset = true;
                    if (os.mRotation == Orient.NINETY)
                    {
                        destPos.z = -3.5f;
                        mDirection = Orient.ONE_EIGHTY;
                        yRot = 0f;
                    }
                    else
                    {
                        destPos.z = 1.5f;
                        mDirection = Orient.ZERO;
                        yRot = 2f;
                    }
                }
                break;
            case Orient.ONE_EIGHTY:
                if (os.mRotation == Orient.ZERO || os.mRotation == Orient.NINETY)
                {
                    stop = true;
                }
                else
                {
                    reset = true;
                    if (os.mRotation == Orient.ONE_EIGHTY)
                    {
                        destPos.x = -1.5f;
                        mDirection = Orient.TWO_SEVENTY;
                        yRot = 1f;
                    } 
                    else
                    {
                        destPos.x = 3.5f;
                        mDirection = Orient.NINETY;
                        yRot = 3f;
                    }
                }
                break;
            case Orient.TWO_SEVENTY:
                if (os.mRotation == Orient.NINETY || os.mRotation == Orient.ONE_EIGHTY)
                {
                    stop = true;
                }
                else
                {
                    reset = true;
                    if (os.mRotation == Orient.ZERO)
                    {
                        destPos.z = -3.5f;
                        mDirection = Orient.ONE_EIGHTY;
                        yRot = 0f;
                    }
                    else
                    {
                        destPos.z = 1.5f;
                        mDirection = Orient.ZERO;
                        yRot = 2f;
                    }
                }
                break;
            }
            
            if (stop)
            {
                // Snaps to the centre of the cell the piece occupies now. For example, x = 2.73
                // becomes 2.5.
                float x = Mathf.Floor(transform.position.x);
                float z = Mathf.Floor(transform.position.z);
                transform.position = new Vector3(x + .5f, 0f, z + .5f);
                mDestPos = transform.position;
                mState = STATE.END_ROLL;
                animation.Play("Rolling_end");
            }
            if (reset)
            {
                // Restarting at the tube centre with mTime = 0 begins a fresh one-second Lerp
                // along the new heading.
                transform.position = mStartPos = objPos;
                mDestPos = destPos;
                mTime = 0f;

                // For example, 3 quarter turns become 270°.
                yRot *= 90f;
                transform.rotation = Quaternion.Euler(0f, yRot, 0f);
                mBall.SendMessage("SetRotation", transform.rotation);
                mBall.SendMessage("SetPosition", objPos);
                mBall.SendMessage("SetDestination", mDestPos);
            }
        }
        else if (os.mObjectType == ObjectType.SINK_HOLE && os.mOccupied == YesNo.NO)
        {
            mSoundScript.PlaySFX(SoundFX.SINK_HOLE);
            // The hole becomes occupied, so later pieces only grunt at it. Dropping to y = -1 and
            // disabling the collider stop any further triggers for this piece.
            os.mOccupied = YesNo.YES;
            objPos.y = -1f;
            transform.position = objPos;
            mDestPos = transform.position;
            mState = STATE.END_ROLL;
            gameObject.collider.enabled = false;
            animation.Play("Rolling_end");
        }
        else if (os.mObjectType == ObjectType.SINK_HOLE && os.mOccupied == YesNo.YES)
        {
            mSoundScript.PlaySFX(SoundFX.DILLO_GRUNT);
        }
        else if (os.mObjectType >= ObjectType.COLOR_CHANGE_B && os.mObjectType <= ObjectType.COLOR_CHANGE_Y)
        {
            mSoundScript.PlaySFX(SoundFX.EMERGE_01);
            // COLOR_CHANGE_B..COLOR_CHANGE_Y map to materials 0..3. For example, COLOR_CHANGE_R
            // gives 2. mColor is later compared with scoring tile colours.
            SetMaterial((int)os.mObjectType - (int)ObjectType.COLOR_CHANGE_B);
            mBall.SendMessage("SetMaterial", mColor);
        }
        else if (os.mObjectType >= ObjectType.ARROW_N && os.mObjectType <= ObjectType.ARROW_W)
        {
			mSoundScript.PlaySFX(SoundFX.NEW_ARROW);
            // Snapping to the arrow centre means that only one axis of mDestPos changes. The piece
            // then leaves in a straight line in the arrow's direction.
            mStartPos = mDestPos = transform.position = objPos;
            
            mTime = 0f;
            
            switch (os.mObjectType)
            {
            case ObjectType.ARROW_N:
                mDestPos.z = 1.5f;
                mDirection = Orient.ZERO;
                yRot = 2f;
                break;
            case ObjectType.ARROW_E:
                mDestPos.x = 3.5f;
                mDirection = Orient.NINETY;
                yRot = 3f;
                break;
            case ObjectType.ARROW_S:
                mDestPos.z = -3.5f;
                mDirection = Orient.ONE_EIGHTY;
                yRot = 0f;
                break;
            case ObjectType.ARROW_W:
                mDestPos.x = -1.5f;
                mDirection = Orient.TWO_SEVENTY;
                yRot = 1f;
                break;
            }
            yRot *= 90f;
            transform.rotation = Quaternion.Euler(0f, yRot, 0f);
            
            mBall.SendMessage("SetRotation", transform.rotation);
            mBall.SendMessage("SetPosition", mStartPos);
            mBall.SendMessage("SetDestination", mDestPos);
        }
		else if (os.mObjectType >= ObjectType.TELEPORTER_1A && os.mOccupied == YesNo.NO)
		{
            mSoundScript.PlaySFX(SoundFX.TELEPORT);
			GameObject goToPad = mHts.FindTeleporter(os.mObjectType);
			if (goToPad != null)
			{
				mTime = 0f;
				mTeleportTime = 2f;
				mBall.SendMessage("SetHoldTime", mTeleportTime);
				mBall.SendMessage("SetPosition", os.transform.position);
				mBall.SendMessage("PlayEffect", "Particles/Teleporter_effect");
				// Leaving ROLL freezes the Lerp where it is. Update then counts down the
				// two-second hold.
				mState = STATE.TELEPORTING_OUT;
				mToPad = goToPad;
			}
		}
    }
    
    void OnTriggerExit(Collider collider)
    {
        ObjectScript os = collider.collider.gameObject.GetComponent<ObjectScript>();
        if (os.mObjectType == ObjectType.PLAY_TUBE)
        {
            mSoundScript.PlaySFX(SoundFX.EXIT_TUBE);

            os.PlaySwell(1);
            // The ball may already be destroyed when the piece leaves a tube, so it is checked
            // before use.
            if (mBall)
            {
                mBall.SendMessage("SetRender", true);
            }
        }
    }
    
    void Update()
    {
        // Ghost lifetimes tick down here, and each expired ghost is destroyed and its slot freed.
        if (mNumAntGhosts != 0)
        {
            for (int i = 0; i < 3; i++)
            {
                if (mGhostTimes[i] > 0f)
                {
                    mGhostTimes[i] -= Time.deltaTime;
                    if (mGhostTimes[i] <= 0f)
                    {
                        Destroy(mAntGhosts[i]);
                        mAntGhosts[i] = null;
                        mNumAntGhosts--;
                    }
                }
            }
        }
        
        switch (mState)
        {
        case STATE.BEGIN:
            if (!animation.isPlaying)
            {
				foreach (ParticleEmitter pe in mDigEmitter)
				{
					pe.emit = false;
				}
                // Random.Range(0, 100) returns an integer from 0 to 99, so each bobbing clip has
                // an even chance.
                if (Random.Range(0, 100) % 2 == 0)
                {
                    animation["HeadBobbingMusic1"].normalizedTime = 0f;
                    animation["HeadBobbingMusic1"].speed = 1f;
                    animation["HeadBobbingMusic1"].wrapMode = WrapMode.Loop;
                    animation.Play("HeadBobbingMusic1");
                } 
                else
                {
                    animation["HeadBobbingMusic2"].normalizedTime = 0f;
                    animation["HeadBobbingMusic2"].speed = 1f;
                    animation["HeadBobbingMusic2"].wrapMode = WrapMode.Loop;
                    animation.Play("HeadBobbingMusic2");
                }
                // The looping clip keeps animation.isPlaying true, so this block runs once. The
                // state stays BEGIN until SetDestination.
                mHts.EmergeFinished();
            }
            break;
        case STATE.START_ROLL:
            if (!animation.isPlaying)
            {
                mState = STATE.ROLL;
                // The ball is spawned only after Rolling_start ends. From then on it shows the
                // roll while the piece moves unseen.
                mBall = Instantiate(Resources.Load("RollingDillo"), transform.position, transform.rotation) as GameObject;
                mBall.SendMessage("SetMaterial", mColor);
                mBall.SendMessage("SetDestination", mDestPos);

                // Remove the dillo's visible components, as they're redundant when rolling.
                Renderer[] renderers = transform.GetComponentsInChildren<Renderer>();
                foreach (Renderer r in renderers)
                {
                    r.enabled = false;
                }
            }
            break;
        case STATE.ROLL:
            mTime += Time.deltaTime;
            // Lerp returns mDestPos exactly once mTime reaches 1, so the equality test below does
            // end the roll.
            transform.position = Vector3.Lerp(mStartPos, mDestPos, mTime);
            if (transform.position == mDestPos)
            {
                mState = STATE.END_ROLL;
                animation.Play("Rolling_end");
            }
            {
                // This runs even on the frame the roll ends.
                int layermask = 1 << LayerMask.NameToLayer("Dillo");
                layermask |= 1 << LayerMask.NameToLayer("Objects");
                // Yaws are set so that -forward points along the heading. For example, heading
                // ZERO uses yaw 180, so forward is -z and the ray looks 0.55 units ahead toward
                // +z.
                RaycastHit[] hits = Physics.RaycastAll ( new Vector3(transform.position.x, 0.5f, transform.position.z), -transform.forward, .55f, layermask);
                foreach (RaycastHit rayHit in hits)
                {
                    ObjectScript os = rayHit.collider.gameObject.GetComponent<ObjectScript>();
                    if (os != null)
                    {
						if (os.mObjectType == ObjectType.ANT)
						{
							mSoundScript.PlaySFX(SoundFX.GET_ANT);
							// A ghost takes the first slot whose time has run out, so at most three
							// are alive at once and a fourth ant within 2.9 s leaves none. Each
							// slot lives 2.9 s, counted down at the top of Update.
							for (int i = 0; i < 3; i++)
							{
								if (mGhostTimes[i] <= 0f)
								{
									mAntGhosts[i] = Instantiate(Resources.Load("Particles/Ant_ghost"), rayHit.collider.gameObject.transform.position, Quaternion.Euler(0f, 0f, 0f)) as GameObject;
									mGhostTimes[i] = 2.9f;
									mNumAntGhosts++;
									break;
								}
							}
							
							Destroy(rayHit.collider.gameObject);
							mHts.CollectedAnt();
						}
						else
						{
							// Any non-ant object ahead bumps and stops the piece at its current
							// cell centre.
							os.PlayBumped();
							transform.position = new Vector3(Mathf.Floor(transform.position.x) + 0.5f, 0f, Mathf.Floor(transform.position.z) + 0.5f);
							mDestPos = transform.position;
							mState = STATE.END_ROLL;
							animation.Play("Rolling_end");
						}
                    }
                    else
                    {
                        // A hit without an ObjectScript also stops the piece, for example another
                        // piece on the Dillo layer.
                        transform.position = new Vector3(Mathf.Floor(transform.position.x) + 0.5f, 0f, Mathf.Floor(transform.position.z) + 0.5f);
                        mDestPos = transform.position;
                        mState = STATE.END_ROLL;
                        animation.Play("Rolling_end");
                    }
                }
            }
            break;
        case STATE.END_ROLL:
            bool foundTube = false;

            Vector3 pos = transform.position;
            // Casting down from 100 units above finds whichever trigger lies under the piece.
            pos.y += 100f;
            int triggerMask = 1 << LayerMask.NameToLayer("Triggers");
            RaycastHit hit;
            if (Physics.Raycast(pos, -Vector3.up, out hit, Mathf.Infinity, triggerMask))
            {
                // Test if the game object name starts with PlayTube to avoid having
                // to create new layers.
                if (hit.collider.gameObject.name.StartsWith("PlayTube"))
                {
                    mTube = hit.collider.gameObject;
                    foundTube = true;
                }
            }

            // The ball is destroyed on every END_ROLL frame until the state changes.
            Destroy(mBall);
      
            if (!foundTube)
            {
                Renderer[] renderers = transform.GetComponentsInChildren<Renderer>();
                foreach (Renderer r in renderers)
                {
                    r.enabled = true;
                    // && binds tighter than ||, so TNT is hidden in every scene, and D-Bowl is
                    // hidden unless scene 5 is selected.
                    if ((UIManager.Instance.GetSelectedScene() != 5)&& r.gameObject.name.Equals("D-Bowl") || r.gameObject.name.Equals("TNT"))
                    {
                        r.enabled = false;
                    }
                }

                // The renderers come back at once, but STOPPED waits for Rolling_end to finish.
                if (!animation.isPlaying)
                {
                    mState = STATE.STOPPED;
                    mTime = 0f;
                    mDestRot = Quaternion.Euler(0f, -45f, 0f);
                }
            }
            else
            {
                mHts.RollFinished();

                int color = mTube.GetComponent<ObjectScript>().mColor;
                Quaternion quat = mTube.transform.rotation;
                Destroy(mTube);
                // The broken tube is placed at the piece's position and keeps the old tube's
                // rotation and colour. Marking it not destructible makes it different from a board
                // tube.
                mTube = Instantiate(Resources.Load("Objects/PlayTubeBroken"), transform.position, quat) as GameObject;
                mTube.SendMessage("SetMaterial", color);
                mTube.GetComponent<ObjectScript>().mDestructible = YesNo.NO;
                mState = STATE.STOPPED_IN_A_TUBE;

                mSoundScript.PlaySFX(SoundFX.BROKEN_TUBE);
            }
            break;
        case STATE.STOPPED_IN_A_TUBE:
            break;
        case STATE.STOPPED:
            if (!mScoreChecked)
            {
                Vector3 origin = transform.position;
                origin.y += 100f;
                mScoreChecked = true;
                int scoringMask = 1 << LayerMask.NameToLayer("ScoringTile");
                // Only a tile whose colour matches mColor scores. The tile is then set to material
                // 4, and the piece goes to TURN, where the returned frame skips the checks below.
                if (Physics.Raycast(origin, -Vector3.up, out hit, Mathf.Infinity, scoringMask))
                {
					int color = hit.collider.gameObject.GetComponent<ObjectScript>().mColor;
                    if (color == mColor)
                    {
                        hit.collider.gameObject.SendMessage("SetMaterial", 4);
                        mHts.HitScoreTile(hit.collider.gameObject);
                        mState = STATE.TURN;
                        animation["Jump"].wrapMode = WrapMode.Loop;
                        animation.Play("Jump");
                        return;
                    }
                    mHts.HitWrongTile(hit.collider.gameObject);
                }
            }

            if (!mTeleportChecked)
            {
                mTeleportChecked = true;
                Vector3 origin = transform.position;
                origin.y += 100f;
                triggerMask = 1 << LayerMask.NameToLayer("Triggers");
                if (Physics.Raycast(origin, -Vector3.up, out hit, Mathf.Infinity, triggerMask))
                {
                    ObjectScript os = hit.collider.gameObject.GetComponent<ObjectScript>();
                    // Stopping on a teleporter marks it and its partner occupied, so other pieces
                    // skip them. OnDestroy later frees both through mPad.
                    if (os && os.mObjectType >= ObjectType.TELEPORTER_1A)
                    {
                        os.mOccupied = YesNo.YES;
                        os.mCollider = gameObject;
                        GameObject goTo = mHts.FindTeleporter(os.mObjectType);
                        ObjectScript osTo = goTo.GetComponent<ObjectScript>();
                        osTo.mOccupied = YesNo.YES;
                        mOnAPad = true;
                        mPad = os.gameObject;
                    }
                }
            }

            Vector3 startOrigin = transform.position;
            startOrigin.y += 100f;
            int startMask = 1 << LayerMask.NameToLayer("StartingTiles");
            if (Physics.Raycast(startOrigin, -Vector3.up, out hit, Mathf.Infinity, startMask))
            {
                // Destroy takes effect after this frame, so the rest of this case still runs once.
                Destroy(gameObject);
                mSoundScript.PlaySFX(SoundFX.NO_ENTRY);
                mHts.RollFinished();
            }

            Vector3 eRot = transform.rotation.eulerAngles;
            // The piece turns 3° per frame toward yaw 315, hopping once per Jump cycle. Within
            // 0.1° of 315 it goes to IDLE and reports that the roll is finished.
            if (Mathf.Abs(eRot.y - 315) > .1f)
            {
                if (animation["Jump"].time <= 0f)
                {
                    animation["Jump"].wrapMode = WrapMode.Once;
                    animation.Play("Jump");
                }
                transform.rotation = Quaternion.RotateTowards(transform.rotation, mDestRot, mTurnSpeed);
            }
            else
            {
                mState = STATE.IDLE;
                mHts.RollFinished();
            }
            break;
        case STATE.IDLE:
            if (!animation.isPlaying)
            {
                // The integer Random.Range excludes its upper bound, so any of the 14 clips can be
                // picked.
                int ran = Random.Range(0, idleAnimations.Length);
                animation[idleAnimations[ran]].wrapMode = WrapMode.Once;
                animation.Play(idleAnimations[ran]);
            }
            break;
        case STATE.TURN:
            transform.rotation = Quaternion.RotateTowards(transform.rotation, mDestRot, mTurnSpeed);
            Vector3 angles = transform.rotation.eulerAngles;
            // After a score, the piece faces yaw 315 before it places the dynamite.
            if (Mathf.Abs(angles.y - 315) < .1f)
            {
                PlaceDynamite();
            }
            break;
        case STATE.DYNAMITE:
            if (!animation.isPlaying)
            {
                StartDigging();
            }
            break;
        case STATE.DIGGING:
            if (!animation.isPlaying)
            {
                // An inactive object gets no Update calls, so this block runs once.
                gameObject.active = false;
                foreach (ParticleEmitter pe in mDigEmitter)
                {
					pe.emit = false;
                }
                mHts.RollFinished();
            }
            else if (animation["Digging"].time > 1.2f)
            {
                mDigEffect.transform.position = transform.position;
                foreach (ParticleEmitter pe in mDigEmitter)
                {
                    pe.emit = true;
                }
            }
            break;
        case STATE.ELECTROCUTED:
            mTime += Time.deltaTime;
            // This equals mTime clamped to 0..1, so the fade from white to black reaches 0.9 after
            // about 0.9 s. The burn effect is then spawned and the piece is destroyed on the next
            // frame.
            float lerp = Mathf.Lerp(0f, 1f, mTime);
            Renderer[] childRenderers = transform.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in childRenderers)
            {
                r.material.color = Color.Lerp(Color.white, Color.black, lerp);
            }
            if (lerp >= 0.9f)
            {
                Instantiate(Resources.Load("Particles/electro_burn_dillo"), transform.position, Quaternion.Euler(0f, 0f, 0f));
                mState = STATE.BURNING;
            }
            break;
        case STATE.BURNING:
            Destroy(gameObject);
            break;
        case STATE.TELEPORTING_OUT:
            mTeleportTime -= Time.deltaTime;
            if (mTeleportTime <= 0f)
            {
                // The piece leaves the partner pad in the direction opposite to its arrival. For
                // example, arriving as ZERO, it rolls toward z = -3.5 as ONE_EIGHTY.
                transform.position = mStartPos = mDestPos = mToPad.transform.position;

                switch (mDirection)
                {
                case Orient.ZERO:
                    mDestPos.z = -3.5f;
                    mDirection = Orient.ONE_EIGHTY;
                    yRot = 0f;
                    break;
                case Orient.NINETY:
                    mDestPos.x = -1.5f;
                    mDirection = Orient.TWO_SEVENTY;
                    yRot = 1f;
                    break;
                case Orient.ONE_EIGHTY:
                    mDestPos.z = 1.5f;
                    mDirection = Orient.ZERO;
                    yRot = 2f;
                    break;
                case Orient.TWO_SEVENTY:
                    mDestPos.x = 3.5f;
                    mDirection = Orient.NINETY;
                    yRot = 3f;
                    break;
                }

                // The ball is hidden for this 1 s netherspace hold.
                mTeleportTime = 1f;

                yRot *= 90f;
                
                mBall.SendMessage("SetRender", false);
                transform.rotation = Quaternion.Euler(0f, yRot, 0f);
                mBall.SendMessage("SetRotation", transform.rotation);
                mBall.SendMessage("SetHoldTime", mTeleportTime);
                mBall.SendMessage("SetPosition", mStartPos);
                mBall.SendMessage("SetDestination", mDestPos);

                mToPad = null;
                mState = STATE.TELEPORTING_NETHERSPACE; 
            }
            break;
        case STATE.TELEPORTING_NETHERSPACE:
            mTeleportTime -= Time.deltaTime;
            if (mTeleportTime <= 0f)
            {
                mSoundScript.PlaySFX(SoundFX.TELEPORT);
                mTeleportTime = 2f;
                mBall.SendMessage("SetHoldTime", mTeleportTime);
                mBall.SendMessage("PlayEffect", "Particles/Teleporter_effect");
                mBall.SendMessage("SetRender", true);
                mState = STATE.TELEPORTING_IN;
            }
            break;
        case STATE.TELEPORTING_IN:
            mTeleportTime -= Time.deltaTime;
            if (mTeleportTime <= 0f)
            {
                // mStartPos is still the partner pad, so resetting mTime restarts the Lerp from
                // there.
                mState = STATE.ROLL;
                mTime = 0f;

				mBall.SendMessage("PlayEffect", "Particles/Rolling_Gas");
            }
            break;
        default:
            break;
        }
    }
    
    /// <summary>
    /// Starts a roll from outside. START_ROLL waits for Rolling_start before it spawns the ball.
    /// </summary>
    public void SetDestination(Vector3 dest)
    {
        mOnBoard = true;
        mDestPos = dest;
        mStartPos = transform.position;
        mTime = 0f;
        mState = STATE.START_ROLL;
        animation["Rolling_start"].normalizedTime = 0f;
        animation["Rolling_start"].speed = 1f;
        animation.Play("Rolling_start");
        
        // Only two headings are inferred: TWO_SEVENTY when rolling to x = -1.5 from x ≥ 4.5, and
        // ZERO otherwise.
        if (dest.x == -1.5f && mStartPos.x >= 4.5f)
        {
            mDirection = Orient.TWO_SEVENTY;
        }
        else
        {
    
            mDirection = Orient.ZERO;
        }
        
    }
    
    public void SetRotation(Vector3 rot)
    {
        transform.eulerAngles = rot;
    }
    
    /// <summary>
    /// matNum must be a valid index into materials. The value is also kept as mColor for scoring.
    /// </summary>
    public void SetMaterial(int matNum)
    {
        Renderer r = transform.Find("Body").GetComponentInChildren<Renderer>();
        r.material = materials[matNum];
        mColor = matNum;
    }
    
    public void SetPosition(Vector3 newPos)
    {
        transform.position = newPos;
    }

    public void PlaceDynamite()
    {
		mState = STATE.DYNAMITE;
		animation["TNT"].normalizedTime = 0f;
		animation["TNT"].speed = 1f;
		animation.Play("TNT");

		// The piece is put back to y = 0 before the TNT clip plays.
		transform.position = new Vector3(transform.position.x, 0f, transform.position.z);

		mSoundScript.PlaySFX(SoundFX.DILLO_SNICKER);

		// The TNT part, hidden when the roll ended, is shown again for this clip.
		Renderer[] renderers = transform.GetComponentsInChildren<Renderer>();
		foreach (Renderer r in renderers)
		{
			if (r.gameObject.name.Equals("TNT"))
			{
				r.enabled = true;
			}
		}
    }
    
    public void StartDigging()
    {
        mState = STATE.DIGGING;
        animation["Digging"].normalizedTime = 0f;
        animation["Digging"].speed = 1f;
        animation.Play("Digging");
    
        mSoundScript.PlaySFX(SoundFX.DIGGING_01);
    }
    
    /// <summary>
    /// Each name must be a clip in this object's Animation component.
    /// </summary>
    private string[] idleAnimations = {
        "Idle1", "Idle2", "Idle3", "Idle4", "Idle5", "Idle6", "Idle7", "Idle8", "Idle9", "LookAround1", "LookAround2", "LookAround3", "Stretching1", "Stretching2" };

    public void PlayBobbing()
    {
        // The integer Random.Range(0, 2) returns 0 or 1, and neither branch changes mState.
        if (Random.Range(0,2) == 0)
        {
            animation["HeadBobbingMusic1"].normalizedTime = 0f;
            animation["HeadBobbingMusic1"].speed = 1f;
            animation["HeadBobbingMusic1"].wrapMode = WrapMode.Loop;
            animation.Play("HeadBobbingMusic1");
        } 
        else
        {
            animation["HeadBobbingMusic2"].normalizedTime = 0f;
            animation["HeadBobbingMusic2"].speed = 1f;
            animation["HeadBobbingMusic2"].wrapMode = WrapMode.Loop;
            animation.Play("HeadBobbingMusic2");
        }
    }
    
    public void PlaySelected()
    {
        animation["Selected"].normalizedTime = 0f;
        animation["Selected"].speed = 1f;
        animation["Selected"].wrapMode = WrapMode.Loop;
        animation.Play("Selected");
    }
    
    public void PlayElectrocuted()
    {
        // mTime is reset because ELECTROCUTED reuses it for the one-second fade.
        mTime = 0f;
        mState = STATE.ELECTROCUTED;
        animation["Electrocuted"].normalizedTime = 0f;
        animation["Electrocuted"].speed = 1f;
        animation["Electrocuted"].wrapMode = WrapMode.Once;
        animation.Play("Electrocuted");
        
        mSoundScript.PlaySFX(SoundFX.DILLO_ZAPPED);
    }

	public void Cleanup()
	{
		// Destroyed Unity objects test as false, so objects already gone are skipped.
		if (mDigEffect)
		{
			Destroy(mDigEffect);
		}
		if (mBall)
		{
			Destroy(mBall);
		}
	}
}
