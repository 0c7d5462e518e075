/*
 * Moves a unit that steps on it in a straight line to this object's position plus blowDir, at a
 * set speed, after a 0.21 second delay. The unit counts as held while its myMover is this object.
 * DoMover starts the push, and the glide stops early when StopMover clears myBlowee or another
 * mover takes the unit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Blower : MonoBehaviour
{
    Transform myTrans;

    public GameManager gameManager;

    public float speed;

    public Unit myBlowee;

    public Vector3 blowDir;

    void Start()
    {
        myTrans = transform;
    }

    void Update()
    {

    }

    public IEnumerator BlowUnit()
    {
        yield return new WaitForSeconds(.21f);
        bool open = true;
        if (myBlowee != null && myBlowee.myMover != gameObject)
        {
            open = false;
        }
        if (myBlowee == null)
        {
            open = false;
        }
        if (open)
        {
            Vector3 startPos = myBlowee.myTrans.position;
            Vector3 endPos = myTrans.position + blowDir;
            
            float fraction = 0;

            float timer = 0.01f;
            // Duration comes from distance over speed: 2 units at speed 4 gives 0.5 seconds.
            float time = (endPos - startPos).magnitude / speed;

            while (fraction < 1)
            {
                fraction = timer / time;
                myBlowee.myTrans.position = Vector3.Lerp(startPos, endPos, fraction);
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
                if (myBlowee != null && myBlowee.myMover != gameObject)
                {
                    break;
                }
                if (myBlowee == null)
                {
                    break;
                }
            }
            
        }
        // Releasing the unit detaches the parent of its transform and clears myMover, but only if
        // this blower still holds it.
        if (myBlowee != null && myBlowee.myMover == gameObject)
        {
            myBlowee.myTrans.parent.SetParent(null);
            myBlowee.myMover = null;
        }
    }

    public void DoMover(Unit user)
    {
        myBlowee = user;
        StartCoroutine(BlowUnit());
    }

    public void StopMover(Unit user)
    {
        myBlowee = null;
    }
}
