/*
 * Destroys a physics-driven object once it has settled. Sinking more than 0.3 below
 * gameManager.baseHeight plays a random water sound, spawns the splash just under that height and
 * marks the object fallen. Resting under 0.1 speed for 3 seconds instead hides myCol, sets drag to
 * 10 and also marks it fallen. Five seconds after falling it is destroyed unless cantDestObj is
 * set. ApplyPhysics wakes the object and hands it to gravity and forces.
 */
using UnityEngine;

public class Death : MonoBehaviour 
{    
	public GameManager gameManager;
	
	public Transform myTrans;
	public Rigidbody rigid;
	public GameObject myCol;
	
	/// <summary>
	/// Zero means no countdown is running; otherwise it is a Time.time deadline, first 3 s for the
	/// rest check and then 5 s until removal.
	/// </summary>
	private float collisionTimer = 0;
	private bool fell = false;
	public bool cantDestObj = false;

	void Start () 
	{
		if (gameManager == null)   
		{	gameManager =  GameObject.Find("GameManager").GetComponent<GameManager>();	}
		if (myTrans == null)   
		{	myTrans = transform;	}
		if (rigid == null)   
		{	rigid = GetComponent<Rigidbody>();	}
	}
	
	void FixedUpdate ()
	{
		if (gameObject.activeSelf && enabled)
		{
			if (!fell)
			{
				if (myTrans.position.y < gameManager.baseHeight - 0.3)
				{
					gameManager.myAudio.PlayOneShot(gameManager.waterSounds[Random.Range(0, gameManager.waterSounds.Length)]);

					Vector3 tempPos = myTrans.position;
					tempPos.y = gameManager.baseHeight - 0.1f;
					Instantiate(gameManager.splash, tempPos, gameManager.splash.transform.rotation);

					fell = true;
					collisionTimer = Time.time + 5f;
				}
				else if (rigid != null && myCol.activeSelf)
				{
	                // Any faster step resets the rest countdown to zero, so the 3 s of rest must
	                // be unbroken.
	                if (rigid.velocity.magnitude < 0.1)
	                {
	                    if (collisionTimer == 0)
	                    {   collisionTimer = Time.time + 3f; }
	                    else if (Time.time > collisionTimer)
	                    {
	                    	myCol.SetActive(false);
	                    	rigid.drag = 10;
	                        fell = true;
                        	collisionTimer = Time.time + 5f;
                    	}
	                }
	                else
	                {   collisionTimer = 0; }
				}
			}
			else
			{
				if (Time.time > collisionTimer && !cantDestObj && collisionTimer > 0)
				{
					Destroy (gameObject);
				}
			}
		}
	}
	
	/// <summary>
	/// detachParent takes precedence; detachGameObject unparents this object's parent, so both
	/// leave together. A non-zero dir gets a force scaled by a random value between physRange.x and
	/// physRange.y.
	/// </summary>
	public void ApplyPhysics (Vector3 dir, Vector2 physRange, bool detachParent, bool detachGameObject)
	{
		enabled = true;
        gameObject.SetActive(true);
        myCol.SetActive(true);
        rigid.isKinematic = false;
        rigid.useGravity = true;
        if (detachParent)
        {   myTrans.SetParent(null); }
		else if (detachGameObject)
        {   myTrans.parent.SetParent(null);   }
		
		if (dir != Vector3.zero)
		{	rigid.AddForce(dir * Random.Range(physRange.x, physRange.y));	}
	}
}
