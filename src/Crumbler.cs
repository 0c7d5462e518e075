/*
 * Makes a platform shake and then sink once a unit steps on it, and can raise it back later.
 * DoMover starts AnimateCrumble, which jitters the platform around its start point for crumbleTime
 * seconds. It then runs AnimateSink to lower the platform one unit over 4 seconds, while used
 * keeps it from being triggered twice.
 */
using UnityEngine;
using System.Collections;

public class Crumbler : MonoBehaviour
{
    Transform myTrans;

    public AudioSource myAudio;

    public GameManager gameManager;
    Vector3 originPos;

    public GameObject dunkFX;

    public AudioClip[] sounds;

    public float crumbleTime;
    public float resetTime;
    private float crumbleTimer;

    bool used;
    bool dunked;

    void Start()
    {
        myTrans = transform;
        originPos = myTrans.position;
    }

    void StartCrumble()
    {
        if (!used && gameManager != null)
        {
            StartCoroutine(AnimateCrumble());
        }
    }

    public IEnumerator AnimateCrumble()
    {
        used = true;
        Vector3 startPos = Vector3.zero;
        Vector3 endPos = Vector3.zero;

        float time = 0.1f;
        crumbleTimer = Time.time + crumbleTime;
        while(crumbleTimer > Time.time)
        {
            float timer = 0.01f;

            startPos = myTrans.position;
            // Shake targets stay within 0.05 of the start point in x and z and have a y of 0.
            endPos = new Vector3(Random.Range(originPos.x - 0.05f, originPos.x + 0.05f), 0, Random.Range(originPos.z - 0.05f, originPos.z + 0.05f));
            float fraction;
            // The do-while moves for at least one frame per target, and each target is reached in
            // 0.1 seconds.
            do
            {
                fraction = timer / time;
                myTrans.position = Vector3.Lerp(startPos, endPos, fraction);
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            while (fraction < 1);
            yield return new WaitForEndOfFrame();
        }

        StartCoroutine(AnimateSink(myTrans.position - Vector3.up, 4));
    }

    public IEnumerator AnimateSink(Vector3 endPos, float time)
    {
        Vector3 startPos = myTrans.position;
        float timer = 0.01f;
        dunked = false;
        float fraction;
        do
        {
            fraction = timer / time;
            myTrans.position = Vector3.Lerp(startPos, endPos, fraction);
            timer += Time.deltaTime;

            // The splash effect and sound play once, when the platform first drops to baseHeight.
            if (myTrans.position.y <= gameManager.baseHeight && !dunked && dunkFX != null)
            {
                dunked = true;
                Instantiate(dunkFX, myTrans.position + new Vector3(0, dunkFX.transform.position.y, 0), dunkFX.transform.rotation);
                if (myAudio != null)
                {
                    myAudio.PlayOneShot(sounds[Random.Range(0, sounds.Length)]);
                }
            }
            // When the player dies, sinking stops, the collider is turned off and the platform is
            // snapped one unit below where it is.
            if (gameManager.player.HP <= 0)
            {
                endPos = myTrans.position - Vector3.up;
                GetComponent<Collider>().enabled = false;
                break;
            }
            yield return new WaitForEndOfFrame();
        }
        while (fraction < 1);
        myTrans.position = endPos;
        // After resetTime the platform rises back over 1 second. used is cleared only after the
        // rising call starts, so when that call ends at originPos it normally finds used false and
        // does not repeat.
        if (resetTime > 0 && used)
        {
            yield return new WaitForSeconds(resetTime);
            StartCoroutine(AnimateSink(originPos, 1));
            if (endPos != originPos)
            {
                used = false;
            }
        }
    }

    public void DoMover(Unit user)
    {
        if (!used)
        {
            StartCoroutine(AnimateCrumble());
        }
    }

    public void StopMover(Unit user)
    {

    }
}
