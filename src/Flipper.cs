/*
 * Shakes a platform in place and then turns it over about the world z axis, turning it back on the
 * next cycle. While gameManager.loaded, FixedUpdate calls Flip whenever Time.time passes
 * frequencyTimer, and inTrans keeps animations from overlapping. AnimateCrumble jitters the
 * platform for shakeTime and then chains into AnimateFlip, which returns it to originPos,
 * schedules the next flip and toggles open. With noShakeOnReturn, the flip back skips the shake.
 * Once the player is past, the component disables itself.
 */
using UnityEngine;
using System.Collections;

public class Flipper : MonoBehaviour 
{
	public Transform myTrans;
	private Vector3 originPos;
	
	public GameManager gameManager;
	
	public float frequency;
	public bool noShakeOnReturn;
	public float shakeTime;
	private float shakeTimer;
	public bool inTrans;
	private bool open;
	private float frequencyTimer;   // wait for each flip
	
	void Start () 
	{	originPos = myTrans.position;	}

	void FixedUpdate () 
	{
		if (gameManager != null)
		{
			if (gameManager.isPlayerPast(myTrans.position.z))
			{
                enabled = false;
			}
			else if (Time.time > frequencyTimer)
			{
				Flip();
			}
		}
	}

	void Flip ()
	{
		if (!inTrans && gameManager.loaded)
		{
			if (open && noShakeOnReturn)
			{
				StartCoroutine(AnimateFlip());
			}
			else
			{	StartCoroutine (AnimateCrumble());	}
		}
	}
	
	public IEnumerator AnimateCrumble ()
	{
		inTrans = true;
		Vector3 startPos = Vector3.zero;
		Vector3 endPos = Vector3.zero;
		float time = 0.1f;
		shakeTimer = Time.time + shakeTime;
		
		// A jitter step that is under way always completes, so the shake can run a little past
		// shakeTime.
		while (shakeTimer > Time.time)
		{
			float timer = 0.035f;
        	startPos = myTrans.position;
        	// Shake targets stay within 0.05 of the origin on x/z at the origin's height, and each
        	// jitter step lasts about 0.1 s.
        	endPos = new Vector3(Random.Range(originPos.x - 0.05f, originPos.x + 0.05f), originPos.y, 
        						 Random.Range(originPos.z - 0.05f, originPos.z + 0.05f));

	        float fraction;
	        do
	        {
	            fraction = timer / time;
	            if (gameManager.isPlayerClose(myTrans.position.z, 0))
	            {
	            	myTrans.position = Vector3.Lerp(startPos, endPos, fraction); 
	            }
	            timer += Time.deltaTime;
	            yield return new WaitForEndOfFrame();
	        }
	        while (fraction < 1);
		}
		
		StartCoroutine (AnimateFlip());
	}
	
	private IEnumerator AnimateFlip ()
	{
		inTrans = true;
		Vector3 startPos = myTrans.position;
    	Vector3 endPos = originPos;

    	Quaternion startRot = myTrans.rotation;
    	// The end pose is a half turn about the world z axis from the current one, so each flip
    	// turns the platform over and the next turns it back.
    	Quaternion endRot = Quaternion.Euler(0f, 0f, 180f) * myTrans.rotation;

        float fraction = 0;
        float timer = 0.01f;
        float time = 0.35f;
        do
        {
            fraction = timer / time;
            if (gameManager.isPlayerClose(myTrans.position.z, 0))
            {
	            myTrans.position = Vector3.Lerp(startPos, endPos, fraction); 
	            myTrans.rotation = Quaternion.Slerp(startRot, endRot, fraction);
            }
            timer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        while (fraction < 1);
        
        // Snaps to the exact end pose because the loop moves the platform only while the player is
        // close.
        myTrans.position = endPos;
        myTrans.rotation = endRot;
		// Example: frequency 4 waits 2 s after turning over and 4 s after turning back. With
		// frequency 0 or less, frequencyTimer stays in the past, so a new cycle starts on the next
		// step after inTrans clears.
		if (frequency > 0)
		{
			if (!open) 
			{
				frequencyTimer = Time.time + frequency / 2;
			}
			else
			{	frequencyTimer = Time.time + frequency; }
		}
        open = !open;
		inTrans = false;
	}
}
