/*
 * Moves an object along a path of x–z offsets in moveDirs, one step at a time, each step animated
 * by the AnimateMove coroutine. FixedUpdate starts the next step unless moveOnContact is set, in
 * which case DoMover advances it. After the last step the object returns to originPos and repeats,
 * or is destroyed if once is set. It is also destroyed once the player passes its z position.
 */
using UnityEngine;
using System.Collections;

public class Mover : MonoBehaviour {

    public enum MoverType {
        Linear = 0,
    };
    public Transform myTrans;
    public Animation myAnim;
    public GameManager gameManager;

    public MoverType myMoverType = 0;
    public float speed = 1f;
    public bool once = false;
    public bool interpLastMove = true;
    public bool moveOnContact = false;
    public float yieldBetween = 0f;

    public Vector2[] moveDirs;
    public GameObject[] FXTrails;
    public AudioClip[] sounds;
    public Vector3 originPos;
    public int curPos = 0;
    public Vector2 NextPos;
    public GameObject[] gibs;
    public Vector2 myDir;

    private Vector2 lastDir = Vector2.zero;

    // Use this for initialization
    void Start() {
        originPos = myTrans.position;
        NextPos = new Vector2(myTrans.position.x, myTrans.position.z);
    }

    void FixedUpdate() {
        if (gameManager != null) {

            if (gameManager.isPlayerPast(myTrans.position.z)) {
                Destroy(this.gameObject);
            } else if (!moveOnContact && gameManager.loaded) {
                if (moveDirs.Length > 0) {
                    Movetile();
                }
            }
        }
    }

    public void Movetile() {
        // A new step starts only when the object sits exactly on NextPos, which the closing
        // assignment in AnimateMove provides, so this check fails while a step is still moving.
        if (Vector2.Distance(new Vector2(myTrans.position.x, myTrans.position.z), NextPos) == 0f) {
            if (curPos == moveDirs.Length) {
                if (!once) {
                    curPos = 0;
                    NextPos = new Vector2(originPos.x, originPos.z);
                    if (interpLastMove) {
                        StartCoroutine(AnimateMove(originPos));
                    } else {
                        // The last step's move is stopped, or its closing snap would put the
                        // object back at the end of the path.
                        StopAllCoroutines();
                        myTrans.position = originPos;
                    }
                } else {
                    Destroy(this.gameObject);
                }
            } else {
                // For example, from (0,0) with moveDirs[0] = (2,0), NextPos becomes (2,0) and the
                // target becomes (2, y, 0).
                NextPos = new Vector2(myTrans.position.x, myTrans.position.z) + moveDirs[curPos];
                StartCoroutine(AnimateMove(myTrans.position + new Vector3(moveDirs[curPos].x, 0f, moveDirs[curPos].y)));
                curPos += 1;
            }
        }
    }

    public IEnumerator AnimateMove(Vector3 endPos) {
        Vector3 startPos = myTrans.position;
        float timer = 0.01f;
        // Duration in seconds is distance divided by speed; a 4-unit step at speed 2 takes 2
        // seconds.
        float time = (endPos - startPos).magnitude / speed;

        //fx
        myDir = Vector2.zero;
        // Each axis gets plus or minus speed/4 in the direction of travel, or 0; moving toward
        // negative x at speed 2 gives (-0.5, 0).
        myDir.x = startPos.x == endPos.x ? 0f : startPos.x > endPos.x ? -(speed / 4f) : (speed / 4f);
        myDir.y = startPos.z == endPos.z ? 0f : startPos.z > endPos.z ? -(speed / 4f) : (speed / 4f);

        // Trails switch only when the direction changes, and at least two entries are needed:
        // index 1 for positive x, index 0 otherwise.
        if ((myDir != lastDir) & FXTrails.Length > 0) {
            lastDir = myDir;
            FXTrails[0].SetActive(false);
            FXTrails[1].SetActive(false);

            if (myDir.x > 0f) {
                FXTrails[1].SetActive(true);
            } else {
                FXTrails[0].SetActive(true);
            }
        }

        float fraction;
        do {
            fraction = timer / time;
            // The position is moved only while the player is close, but the timer still advances,
            // so it jumps ahead once the player is near.
            if (gameManager.isPlayerClose(myTrans.position.z,10)){
                myTrans.position = Vector3.Lerp(startPos, endPos, fraction);
            }
            timer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        } while (fraction < 1f);
        if (yieldBetween > 0f) {
            yield return new WaitForSeconds(yieldBetween);
        }
        // The final snap sets the exact end position so that the equality check in Movetile
        // passes.
        myTrans.position = endPos;
    }

    public void DoMover(Unit user) {
        myAnim.Play();
        // sounds must not be empty; the integer Random.Range excludes its upper bound.
        gameManager.myAudio.PlayOneShot(sounds[Random.Range(0, sounds.Length)]);
        if (moveOnContact) {
            Movetile();
        }
    }

    public void StopMover(Unit user) {

    }
}
