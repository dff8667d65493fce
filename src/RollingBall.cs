/*
 * Moves a ball in a straight line to a point given to SetDestination while looping its roll
 * animation and carrying a particle effect parented to it. Update waits out any hold time before
 * advancing. SetRender uses the emitter array that PlayEffect fills, which Start does first.
 */
using UnityEngine;

public class RollingBall : MonoBehaviour {

    public Material[] materials;

    private Vector3 mStartPos;
    private Vector3 mDestPos;

    private float mTime;
    private float mHoldTime;

    private GameObject mRollEffect;
    private ParticleEmitter[] mRollEmitters;

    // Use this for initialization
    void Start() {
        mTime = 0;
        PlayEffect("Particles/Rolling_Gas");
    }

    // Update is called once per frame
    void Update() {
        if (mHoldTime > 0) {
            mHoldTime -= Time.deltaTime;
        }

        // Movement resumes in the same frame the hold reaches zero.
        if (mHoldTime <= 0) {
            mTime += Time.deltaTime;
            // Lerp clamps mTime to 0..1, so each move takes one second whatever its length: after
            // 0.5 s the ball is halfway, and after 1 s it rests at the destination.
            transform.position = Vector3.Lerp(mStartPos, mDestPos, mTime);
        }
    }

    public void SetDestination(Vector3 dest) {
        mDestPos = dest;
        // A new destination set mid-roll starts from the current position.
        mStartPos = transform.position;
        mTime = 0;

        animation["Ball_roll"].normalizedTime = 0;
        animation["Ball_roll"].speed = 1;
        animation["Ball_roll"].wrapMode = WrapMode.Loop;
        animation.Play("Ball_roll");
    }

    public void SetPosition(Vector3 pos) {
        transform.position = pos;
    }

    public void SetRotation(Quaternion rotation) {
        transform.rotation = rotation;
    }

    public void SetMaterial(int matNum) {
        Renderer child = this.gameObject.GetComponentInChildren<Renderer>();
        child.material = materials[matNum];
    }

    public void SetRender(bool enable) {
        Renderer renderer = this.GetComponentInChildren<Renderer>();
        renderer.enabled = enable;

        // Emission stops whichever value enable has.
        foreach(ParticleEmitter emit in mRollEmitters) {
            emit.emit = false;
        }
    }

    public void SetHoldTime(float time) {
        mHoldTime = time;
    }


    public void PlayEffect(string effectName) {
        // Replaces the previous effect.
        Destroy(mRollEffect);
        mRollEffect = Instantiate(Resources.Load(effectName), transform.position, Quaternion.Euler(0, 0, 0)) as GameObject;
        // Parenting makes the effect follow the ball.
        mRollEffect.transform.parent = this.transform;
        mRollEffect.transform.position = transform.position;

        mRollEmitters = mRollEffect.GetComponentsInChildren<ParticleEmitter>();

    }
}
