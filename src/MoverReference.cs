/*
 * Passes DoMover and StopMover calls on to another object through SendMessage, and falls back to
 * the GameObject of myMover when no object is set.
 */
using UnityEngine;

public class MoverReference : MonoBehaviour {

    public Mover myMover;
    public GameObject myMoverObj;

    // Use this for initialization
    void Start() {
        if (myMoverObj == null) {
            myMoverObj = myMover.gameObject;
        }
    }

    public void DoMover(Unit user) {
        // DontRequireReceiver avoids an error when no component handles the message.
        myMoverObj.SendMessage("DoMover", user, SendMessageOptions.DontRequireReceiver);
    }

    public void StopMover(Unit user) {
        myMoverObj.SendMessage("DoMover", user, SendMessageOptions.DontRequireReceiver);
    }
}
