/*
 * Destroys its object, spawning deathFX at its position first if one is set. Without
 * collisionDestroy and with a positive delay, Start removes the object after that delay. With
 * collisionDestroy, a collision more than half a second after Start removes it, after delay if
 * that is positive. While DestroyOnPlayerDist is set, the object is removed once a living player
 * is more than maxDist plus distanceOffset ahead on z, and KillThis does nothing.
 */
using UnityEngine;
using System.Collections;

public class DestroyTimer : MonoBehaviour {
    public GameManager gameManager;
    private Transform myTrans;
    public float delay;
    public bool collisionDestroy;
    public GameObject deathFX;

    public bool DestroyOnPlayerDist;
	public int distanceOffset;
	
	private bool startYield;

    private IEnumerator Start () 
    {
        myTrans = transform;
        if (!collisionDestroy)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
                
                PlayDeathFX();
                
                Destroy(gameObject);
            }
        }
        yield return new WaitForSeconds(0.5f);

        startYield = true;   
    }

    private IEnumerator OnCollisionEnter (Collision col)
    {
        if (collisionDestroy)
        {
	        if (enabled && startYield)
	        {
	            if (delay > 0)
	            {   
	            	yield return new WaitForSeconds(delay);
	            }
                
                PlayDeathFX();
	            
	            Destroy(gameObject);
	        }
    	}
    }
    
    public IEnumerator KillThis ()
    {
        if (enabled && !DestroyOnPlayerDist)
        {
        	if (delay > 0)
            {   
            	yield return new WaitForSeconds(delay);
    		}
                
            PlayDeathFX();
            
            Destroy(gameObject);
        }   
    }

	private void PlayDeathFX ()
	{
        if (deathFX != null)
		{	Instantiate(deathFX, myTrans.position, deathFX.transform.rotation);		}
	}
	
	private void FixedUpdate ()
	{
		DestroyFarAway();
	}
	
	private void DestroyFarAway ()
	{
		if (DestroyOnPlayerDist && gameManager != null && enabled && gameManager.player.HP > 0)
		{
			// Example: with maxDist 20, distanceOffset 5 and the object at z 100, it is removed
			// once the player passes z 125.
			if (gameManager.player.myTrans.position.z > myTrans.position.z + gameManager.maxDist + distanceOffset)
			{
				Destroy (gameObject);
			}
		}
    }
}
