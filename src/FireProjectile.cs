/*
 * Fires copies of proj on a timer once activated, moving each shot along a straight path itself.
 * Activate sets activate after Time.time passes initDelay, or after one frame if initDelay is not
 * positive. From then on, while gameManager.loaded, FixedUpdate fires whenever Time.time reaches
 * delay and draws the next delay from fireDelay. Fire spawns the shot with an optional flash,
 * animation and sound, gives gameManager to the shot's Mover and DestroyTimer, and slides it 10
 * units along dir. The turret destroys itself once the player is past it.
 */
using UnityEngine;
using System.Collections;

public class FireProjectile : MonoBehaviour {
	
	public Transform myTrans;
	
	public GameManager gameManager;
	public AudioSource myAudio;
	
	public GameObject proj;
	public GameObject flash;
	public Animation anim;
	
	public float projSpeed;
    public Vector2 fireDelay;
    
	/// <summary>
	/// Absolute Time.time of the next shot; starting at 0 fires the first shot on the first active
	/// step.
	/// </summary>
	private float delay = 0;
	public float initDelay;
	
	public Vector2 dir;
	public Vector3 offset;
    public Vector3 offsetFlash;

    public AudioClip [] sounds;
    public AudioClip [] chargeSounds;

    private bool charged = false, activate = false;

    private Vector3 startPos;
    private Vector3 endPos;
    private float fraction;
    private float timer;
    private float time;
	
	public IEnumerator Activate ()
	{
		if (initDelay > 0)
		{
			while (Time.time < initDelay) { yield return new WaitForEndOfFrame(); }
		}
		else
		{	yield return new WaitForEndOfFrame();	}
		
		activate = true;
	}

    void FixedUpdate () 
    {
        if (gameManager != null && proj != null)
        {
			if (gameManager.isPlayerPast(myTrans.position.z))
			{
				Destroy(gameObject);
			}
			else if (gameManager.loaded && activate)
			{
                // Plays the charge sound once in the last 0.5 s before a shot; the delay > 1.5
                // test skips the first shot. Example: fireDelay (2,2) and a shot at t 10 set delay
                // to 12, so the sound plays at about t 11.5.
                if (Time.time + 0.5f >= delay && delay > 1.5f)
                {
                    if (myAudio != null)
                    {
                        if (!charged)
                        {
                            myAudio.PlayOneShot(chargeSounds[Random.Range(0, chargeSounds.Length)]);
                            charged = true;
                        }
                    }
                }
                if (Time.time >= delay)
	            {
					delay = fireDelay.x == fireDelay.y ? 
						Time.time + fireDelay.x : 
						Time.time + Random.Range(fireDelay.x, fireDelay.y);
                    charged = false;

	                StartCoroutine(Fire());
	            }
			}
        }
    }

    public IEnumerator Fire ()
    {
        GameObject bullet = Instantiate(proj, myTrans.position + offset, 
       	Quaternion.Euler(proj.transform.rotation.eulerAngles.x, myTrans.rotation.eulerAngles.y, proj.transform.rotation.eulerAngles.z));
       	
    	if (flash != null)
       	{	Instantiate(flash, myTrans.position + offsetFlash, myTrans.rotation);	}
       	
       	if (anim != null)
       	{   anim.Play("GunFire");   }
       	if (myAudio != null)
       	{   myAudio.PlayOneShot(sounds[Random.Range(0, sounds.Length)]);   }

       	if (bullet.GetComponent<Mover>() != null)
       	{	bullet.GetComponent<Mover>().gameManager = gameManager;	}
       	if (bullet.GetComponent<DestroyTimer>() != null)
       	{	bullet.GetComponent<DestroyTimer>().gameManager = gameManager;	}

        Vector3 startPos = bullet.transform.position;
        // dir.x maps to world x and dir.y to world z. Example: dir (0,1) with projSpeed 20 moves
        // 10 units along +z in 0.5 s.
        Vector3 endPos = bullet.transform.position + new Vector3 (dir.x * 10, 0, dir.y * 10);

        float fraction = 0;   // percentage completed
        float timer = 0.01f;
        float time = (endPos - startPos).magnitude / projSpeed;
		
		if (dir != Vector2.zero)
		{
	        do
	        {
	            if (bullet != null)
	            {
	                fraction = timer / time;
					// timer keeps advancing while the player is far away, so the flight still ends
					// on time and the shot is destroyed wherever it stands.
					if (gameManager.isPlayerClose(myTrans.position.z, 0))
					{
	                	bullet.transform.position = Vector3.Lerp(startPos, endPos, fraction); 
	            	}
	                
	                timer += Time.deltaTime;
	                yield return new WaitForEndOfFrame();
	            }
	            else
	            {   break;  }
	        }
	        while (fraction < 1);
	    
	        Destroy(bullet);
		}
    }
}
