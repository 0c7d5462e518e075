/*
 * Drives one grid unit, either player or enemy depending on its tag. Each physics step FixedUpdate
 * probes below the unit through CheckPos, which applies hazard damage, attaches the unit to movers
 * or detaches it by reparenting and SendMessage, and lets the player win or collect pickups.
 * Damage goes through Hurt into DeathCheck, which picks a message and a death record number, runs
 * the matching PlayDeathAnimation branch and updates the GameManager's saved statistics.
 * AnimateMove and AnimateRot are public coroutines that interpolate the transform and hold
 * velocity at 1 while they run. CheckTile and CheckOther are the shared downward raycasts; both
 * write the hit field, and zoneRef[1] is the fallback object whenever no usable ground is found.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Unit : MonoBehaviour
{
    public GameManager gameManager;
    public Transform myTrans;
    public Rigidbody rigid;
    /// <summary>
    /// Start deactivates this object, so it stays off until other code turns it on.
    /// </summary>
    public GameObject myCol; //the stage with the collider and rigidbody
    public GameObject myModel;

    /// <summary>
    /// Start resets it to maxHP, and DeathCheck clamps it to 0 once it drops to zero or below.
    /// </summary>
    public int HP; //health
    public int maxHP; //max health
    /// <summary>
    /// Divides the travel distance in AnimateMove to give the move duration; for example, a 1-unit
    /// move at speed 4 takes 0.25 seconds.
    /// </summary>
    public int speed; //howw fast this object animates in
    /// <summary>
    /// Set to 1 while AnimateMove or AnimateRot runs, and back to 0 when they finish.
    /// </summary>
    public float velocity;
    /// <summary>
    /// Adds a sine arc to AnimateMove, and lets CheckTile accept ground colliders that sit above
    /// the unit's current height.
    /// </summary>
    public bool hopMove; //hops between tiles

    public GameObject hurtZone; //what gets hurt when attacking, if present
    public Collider baseCollision; //selfexp
    /// <summary>
    /// Mask used only by CheckTile.
    /// </summary>
    public LayerMask baseLayers; //for raycasts, for identifying the base layers (what u step on)
    /// <summary>
    /// Mask used only by CheckOther, which CheckPos and AnimateMove use to find hazards, movers,
    /// pickups and end zones.
    /// </summary>
    public LayerMask otherLayers; //for raycasts, for identifying other layers (what keeps you off the base layer)
    public LayerMask moveLayers;
    /// <summary>
    /// Set and cleared by CheckPos. A unit below base height is spared the fall kill while this is
    /// set, and death record 1 destroys this mover.
    /// </summary>
    public GameObject myMover; //if game object is currently riding a mover tile, this will be what it's riding
    /// <summary>
    /// AnimateMove always resets this to false when it ends, whether or not the unit survived.
    /// </summary>
    public bool goingToMover; //set while this unit is jumping to a conveyer belt

    public AudioClip[] moveSounds; //what the unit makes when it moves
    public AudioClip hurtSound; //what the unit makes when it's attacked
    public AudioClip[] atkSounds;
    public GameObject[] deathFX; //explosions and the like for when it dies
    public GameObject[] gibs; //animated pieces for when it dies
    /// <summary>
    /// Set by CheckPos when x leaves the ±3.6 strip. DeathCheck then picks the sea message and
    /// record 1 instead of 2.
    /// </summary>
    private bool outOfBounds;

    /// <summary>
    /// When true, Hurt ignores all damage, including the 999-point kills from CheckPos.
    /// </summary>
    public bool invincibility;
    private GameObject checkPosTileCollision;
    /// <summary>
    /// Shared by CheckTile and CheckOther; each raycast overwrites it, so read it right after the
    /// call that filled it.
    /// </summary>
    private RaycastHit hit;

    /// <summary>
    /// PlayDeathAnimation appends the rounded death position and treats entry 0 as the earliest
    /// recorded position. DumpMoveHistory clears it.
    /// </summary>
    public List<Vector3> moveHist = new List<Vector3>();
    /// <summary>
    /// Destroyed on death and by DumpMoveHistory.
    /// </summary>
    public List<GameObject> moveObjs = new List<GameObject>();
    /// <summary>
    /// Starts empty, but CheckTile, CheckPos and AnimateMove all read index 1. It must hold at
    /// least two entries before the unit is probed.
    /// </summary>
    public GameObject[] zoneRef = new GameObject[0];
    /// <summary>
    /// Four directional probe results filled by AnimateMove's belt rescue, in the order +x, -x, +z,
    /// -z.
    /// </summary>
    GameObject[] savers = new GameObject[4];

    void Start()
    {
        this.HP = this.maxHP;
        myCol.SetActive(false);

        // Enemies are grouped under the first holder. A later mover exit in CheckPos unparents
        // them to null instead.
        if (this.tag == "Enemy")
        {
            myTrans.SetParent(gameManager.holders[0].transform);
        }
    }
	
	//----CHECK FOR CORRECT POSITION---------------------
    void FixedUpdate()
    {
        // Nothing is probed until the manager exists and reports loaded.
        if (gameManager != null) if (gameManager.loaded)
        {
            // Enemies farther than maxDist from the player along z are not probed, so distant
            // units never take tile damage.
            if (this.tag == "Player" || Mathf.Abs(gameManager.player.myTrans.position.z - myTrans.position.z) < gameManager.maxDist)
            {
                // Probes at a fixed height of 0.2 under the current x and z. Dead units are
                // skipped so damage is not applied again.
                if (this.HP > 0) this.CheckPos(new Vector3(this.myTrans.position.x, 0.2f, this.myTrans.position.z), (this.tag == "Player"));
            }
        }
    }

    //-----HURT AND DETH---------------------------------------------------------
    public void Hurt(GameObject enemy, int dmg)
    {
        if (!this.invincibility)
        {
            // No lower clamp here; DeathCheck sets HP to 0 once it reaches zero or below.
            this.HP = this.HP - dmg;
            this.DeathCheck(enemy);
        }
    }

    public void DeathCheck(GameObject enemy)
    {
        // Deaths are ignored while the manager is not loaded.
        if (this.HP <= 0 && gameManager.loaded)
        {
            HP = 0;
            if (this.hurtZone != null) Destroy(this.hurtZone);
            if (moveObjs.Count > 0) foreach(GameObject g in moveObjs) Destroy(g);
            // Enemies must also carry an AIController, whose pending lastMove object is removed
            // with them.
            if(this.tag == "Enemy" && GetComponent<AIController>().lastMove != null) Destroy(GetComponent<AIController>().lastMove);

            // Defaults used when no cause matches. A record of -1 skips the death animation and
            // the deathScore increment.
            string frontText = "You died.";
            int deathRecord = -1;
            // Statistics are recorded only for the player, and only while no restart is pending
            // from Victory.
            if (!gameManager.rebootGame && this.tag == "Player")
            {
                gameManager.savedOptions.deaths++;
                // Stored on whole-tile coordinates at y 0; drowning causes overwrite y with -0.1
                // below.
                gameManager.savedOptions.lastDeathPos = new Vector3(Mathf.RoundToInt(myTrans.position.x), 0, Mathf.RoundToInt(myTrans.position.z));
                StartCoroutine(GetComponent<PlayerController>().DeathCam());
            }

            //------------------DEATH MESSAGE CHOICE-------------------
            if (enemy != null)
            {
                ////////////////////////DROWN & WATER DEATHS

                if (enemy.layer == 4 || enemy.tag == "ObstacleUnwalkable")
                {
                    if(this.tag == "Player") gameManager.savedOptions.lastDeathPos.y = -0.1f;

                    // Record 1 covers leaving the side bounds, record 2 an ordinary fall into
                    // layer 4, and record 3 the object named FlipperWater.
                    if (outOfBounds)
                    {
                        frontText = Random.Range(0, 2) == 0 ? "The sea is a dangerous place." : "Shark Attack!";
                        deathRecord = 1;
                    }
                    else if (enemy.name == "FlipperWater")
                    {
                        frontText = "You've been stabbed!";
                        deathRecord = 3;
                    }
                    else
                    {
                        frontText = Random.Range(0, 2) == 0 ? "You fell into the drink." : "Sadly paper cannot swim.";
                        deathRecord = 2;
                    }
                }

                /////////////////////////HAZARD DEATHS DICE / CEILING
                else if (enemy.layer == 13)
                {
                    // On layer 13 the Hazard tag gives record 4; any other tag gives record 5.
                    if (enemy.tag == "Hazard")
                    {
                        frontText = "You have been blasted.";
                        deathRecord = 4;
                    }
                    else
                    {
                        frontText = Random.Range(0, 2) == 0 ? "You've been diced." : "You've been sliced.";
                        deathRecord = 5;
                    }
                }
                /////////////////////////STAB
                else if (enemy.name == "FlipperBack")
                {
                    frontText = "You've been stabbed!";
                    deathRecord = 3;
                }
                /////////////////////////////////////////ENEMY DEATHS

                else if (enemy.transform.parent != null) if (enemy.transform.parent.tag == "Enemy")
                {
                    // The killer's parent must carry both Unit and AIController; a random attack
                    // sound from that parent is played first.
                    if (enemy.transform.parent.GetComponent<Unit>().atkSounds.Length > 0) gameManager.myAudio.PlayOneShot(enemy.transform.parent.GetComponent<Unit>().atkSounds[Random.Range(0, enemy.transform.parent.GetComponent<Unit>().atkSounds.Length)]);
                    
                    // Records 6, 7 and 8 map to the three AI types. Any other AI type leaves the
                    // record at -1 and the default message.
                    if (enemy.transform.parent.GetComponent<AIController>().myAItype == AIController.AItype.MoveCycle)
                    {
                        frontText = Random.Range(0, 2) == 0 ? "You were killed by Movey." : "Movey ran into you.";
                        deathRecord = 6;
                    }
                    else if (enemy.transform.parent.GetComponent<AIController>().myAItype == AIController.AItype.RandomMove)
                    {
                        frontText = Random.Range(0, 2) == 0 ? "You were killed by Randy." : "Randy found a way.";
                        deathRecord = 7;
                    }
                    else if (enemy.transform.parent.GetComponent<AIController>().myAItype == AIController.AItype.ChasePlayer)
                    {
                        frontText = Random.Range(0, 2) == 0 ? "You were killed by Chasey." : "Chasey killed you.";
                        deathRecord = 8;
                    }
                }
            }
            else if (gameManager.savedOptions.deathTimer)
            //////////////////////TIMER
            {
                frontText = Random.Range(0, 2) == 0 ? "You ran out of time!" : "You stopped moving too long.";
                deathRecord = 9;
            }

            if (deathRecord > -1)
            {
                PlayDeathAnimation(deathRecord, enemy);
            }

            //-----SHOW MESSAGE--------------------------------------------
            if (!gameManager.rebootGame && this.tag == "Player")
            {
                // The record number indexes deathScore directly and is cast to
                // GameManager.deathTypes for the high score coroutine.
                gameManager.GetComponent<LevelEditor>().SetCurLevel();

                if (deathRecord > -1) gameManager.savedOptions.deathScore[deathRecord]++;
                
                StartCoroutine(gameManager.DisplayMsg(frontText, 2f));
                gameManager.myAudio.PlayOneShot(gameManager.sounds[1]);
                StartCoroutine(gameManager.HighScore((GameManager.deathTypes)deathRecord));
            }
            //////////////////HEY THIS CRUSHER JUST KILLED THIS AI UNIT
            else if (Mathf.Abs(gameManager.player.myTrans.position.z - myTrans.position.z) < gameManager.maxDist - 4 && gameManager.player.HP > 0)
            {
                gameManager.achieves.AddPoint(7);
            }
        }
    }

    public void PlayDeathAnimation(int deathNum, GameObject enemy)
    {
        // Records 4 to 8 aim the knockback away from the killer, so those branches need a non-null
        // enemy.
        Vector3 knockDir = Vector3.zero;
        // DEATH WITH A RAY FLY
        if (deathNum == 1)
        {
            // Needs at least four deathFX entries because it uses indices 1 and 3.
            if (deathFX.Length > 3)
            {
                GameObject tileEnd = null;
                // Adds the death spot snapped to whole x and z at baseHeight. If the earliest
                // recorded spot also lies on layer 4, the effects are placed there instead of at
                // the final spot.
                moveHist.Add(new Vector3(Mathf.RoundToInt(this.myTrans.position.x), gameManager.baseHeight, Mathf.RoundToInt(this.myTrans.position.z)));
                if (moveHist.Count > 1) tileEnd = CheckTile(this.moveHist[0]);
                if (tileEnd != null) if (tileEnd.layer == 4)
                {
                    moveHist[moveHist.Count - 1] = moveHist[0];
                }

                // Each effect is offset by its prefab's own position, so prefabs carry their
                // height above the tile.
                Instantiate(deathFX[3], moveHist[moveHist.Count - 1] + deathFX[3].transform.position, Quaternion.identity);
                Instantiate(deathFX[1], moveHist[moveHist.Count - 1] + deathFX[1].transform.position, Quaternion.Euler(-90f, 0f, 0f));

                GetComponent<Death>().ApplyPhysics(myTrans.up, new Vector2(300f, 400f), true, false);
            }
            // A unit riding a mover also destroys the mover and flings two of its gibs one unit to
            // each side with random force 150 to 304. These use the last moveHist entry as their
            // centre.
            if (myMover != null)
            {
                // Integer Random.Range excludes its maximum, so this picks sounds[3] or sounds[4].
                gameManager.myAudio.PlayOneShot(gameManager.sounds[Random.Range(3, 5)]);
                // The mover may be reached through a MoverReference or found directly on the
                // object.
                Mover m = myMover.GetComponent<MoverReference>() != null ? myMover.GetComponent<MoverReference>().myMover : myMover.GetComponent<Mover>();
                GameObject[] bits = new GameObject[2];
                if (m.gibs.Length > 0)
                {
                    bits[0] = m.gibs[0];
                    bits[1] = m.gibs[1];
                }
                Destroy(m.gameObject);
                if (bits[0] != null)
                {
                    GameObject bit = Instantiate(bits[0], moveHist[moveHist.Count - 1] + new Vector3(-1f, 0f, 0f), Quaternion.Euler(-90f, 0f, 0f));
                    // Spawned pieces get the manager reference only if they have none.
                    if (bit.GetComponent<Death>().gameManager == null) bit.GetComponent<Death>().gameManager = gameManager;
                    bit.GetComponent<Rigidbody>().AddForceAtPosition(new Vector3(-1f, 1f, 0f) * (Random.Range(150, 305)), bit.transform.position + new Vector3(-1f, 0f, 0f));
                    bit = Instantiate(bits[1], moveHist[moveHist.Count - 1] + new Vector3(1f, 0f, 0f), Quaternion.Euler(-90f, 0f, 0f));
                    if (bit.GetComponent<Death>().gameManager == null) bit.GetComponent<Death>().gameManager = gameManager;
                    bit.GetComponent<Rigidbody>().AddForceAtPosition(new Vector3(1f, 1f, 0f) * (Random.Range(150, 305)), bit.transform.position + new Vector3(1f, 0f, 0f));
                }
            }
        }
        //DEATH WITH A SHOV EL OR WHEN A WATER CRETURE DRAGS YU
        else if (deathNum == 2)
        {
            // A weak downward push (50 to 100) makes the unit sink.
            GetComponent<Death>().ApplyPhysics(-myTrans.up, new Vector2(50, 100), true, false);
        }
        //DEATH WHEN YOU WALK INTO THE PROPELLER
        //Use this for flip knockback
        else if (deathNum == 3)
        {
            rigid.transform.GetComponent<Death>().ApplyPhysics(myTrans.up.normalized, new Vector2(150, 305), false, false);
            // The extra force is applied one unit in front of the centre, so the body tips over as
            // it is launched upward.
            rigid.AddForceAtPosition((myTrans.up + new Vector3(0f, .25f, 0f)) * 200, myTrans.position + myTrans.forward);
        }
        //HOT BEAM BLAST OR MOVING RAY BLAST
        else if (deathNum == 4)
        {
            // Needs at least three gibs. The model is hidden and the prepared gibs[2] is shown in
            // its place.
            if (this.gibs.Length > 2)
            {
                gameManager.myAudio.PlayOneShot(gameManager.sounds[Random.Range(3, 5)]);
                this.myModel.SetActive(false);
                this.gibs[2].SetActive(true);
                // The direction runs from this unit to the killer, so negating it pushes the unit
                // away.
                knockDir = enemy.transform.position - myTrans.position;
                rigid.transform.GetComponent<Death>().ApplyPhysics(-knockDir.normalized, new Vector2(125, 215), false, false);
                if(deathFX.Length > 2) 
                {
                    Instantiate(deathFX[2], myTrans.position + new Vector3(0.1f, 0.65f, 0f), Quaternion.Euler(0f, 90f, 0f));
                }
            }
        }
        //EVAPORATION / ELEMENTS - mostly visual cues
        else if (deathNum == 5)
        {
            // Needs at least two gibs. Both halves fly away from the killer, the second with the
            // stronger force range.
            if (this.gibs.Length > 1)
            {
                gameManager.myAudio.PlayOneShot(gameManager.sounds[Random.Range(3, 5)]);
                this.myModel.SetActive(false);
                knockDir = enemy.transform.position - myTrans.position;
                if (gibs[0].GetComponent<Death>().gameManager == null) gibs[0].GetComponent<Death>().gameManager = gameManager;
                if (gibs[1].GetComponent<Death>().gameManager == null) gibs[1].GetComponent<Death>().gameManager = gameManager;
                gibs[0].GetComponent<Death>().ApplyPhysics(-knockDir.normalized, new Vector2(125, 215), false, true);
                gibs[1].GetComponent<Death>().ApplyPhysics(-knockDir.normalized, new Vector2(250, 350), false, false);
            }
        }
        //ENEMY DEATHS
        else if (deathNum > 5 && deathNum < 9)
        {
            knockDir = enemy.transform.position - myTrans.position;
            rigid.transform.GetComponent<Death>().ApplyPhysics(-knockDir.normalized, new Vector2(125, 215), false, false);
        }
        //TIMER DEATH
        else if (deathNum == 9)
        {
            // Uses the same launch as record 3, plus the timer effect if deathFX has at least five
            // entries.
            rigid.transform.GetComponent<Death>().ApplyPhysics(myTrans.up.normalized, new Vector2(150, 305), false, false);
            rigid.AddForceAtPosition((myTrans.up + new Vector3(0f, .25f, 0f)) * 200, myTrans.position + myTrans.forward);
            if (deathFX.Length > 4)
            {
                Instantiate(deathFX[4], myTrans.position + new Vector3(0f, 0.5f, 0f), Quaternion.Euler(0f, 90f, 0f));
            }
        }
    }

    //-----------------------AI MOVEMENT----------------------
    public IEnumerator AnimateMove(Vector3 endPos, Quaternion endRot)
    {
        Vector3 startPos = myTrans.position;
        Quaternion startRot = myTrans.rotation;
        bool checkedDeathJump = false;

        velocity = 1f;
        if (moveSounds.Length > 0) gameManager.myAudio.PlayOneShot(moveSounds[Random.Range(0, moveSounds.Length)]);

        // Moves of 0.15 units or less skip interpolation and go straight to the landing check.
        if (Vector3.Distance(startPos, endPos) > .15f)
        {
            float timer = 0.01f;
            // The duration scales with distance; for example, a 2-unit jump at speed 8 lasts 0.25
            // seconds.
            float time = (endPos - startPos).magnitude / this.speed;
            if (time == 0) time = 0.25f;
            float hopHeight = 0f;
            bool savedByBell = false;
            float fraction;

            //MAIN ANIM LOOP
            do
            {
                fraction = timer / time;
                if (hopMove)
                {
                    // Peaks at fraction 0.5. Because the hop is added to the lerp target, its lift
                    // is also scaled by fraction. For example, with endPos.y 0 the target rises
                    // 0.25 but the unit lifts only 0.125 at the midpoint.
                    hopHeight = (Mathf.Sin(fraction * Mathf.PI)) * (0.25f + endPos.y);
                }
                //SAVE FROM A BELT
                if(!savedByBell && fraction >= 0.91f)
                {
                    GameObject checkedTile = CheckTile(myTrans.position);
                    if(checkedTile.layer == 4)
                    {
                        savers[0] = endPos.x >= startPos.x ? CheckOther(myTrans.position + new Vector3(0.25f, 0f, 0f)) : null;
                        savers[1] = endPos.x <= startPos.x ? CheckOther(myTrans.position + new Vector3(-0.25f, 0f, 0f)) : null;
                        savers[2] = endPos.z >= startPos.z ? CheckOther(myTrans.position + new Vector3(0f, 0f, 0.25f)) : null;
                        savers[3] = endPos.z <= startPos.z ? CheckOther(myTrans.position + new Vector3(0f, 0f, -0.25f)) : null;
                        // Accepts only Mover-tagged neighbours that are not on layer 4 themselves.
                        for (int s = 0; s < savers.Length; ++s) if (savers[s] != null) if (savers[s].layer != 4 && savers[s].tag == "Mover")
                        {
                            Mover newMover = savers[s].GetComponent<Mover>() != null ? savers[s].GetComponent<Mover>() : savers[s].GetComponent<MoverReference>() != null ? savers[s].GetComponent<MoverReference>().myMover : null ;
                            if (newMover != null)
                            {
                                // For a MoverReference this is the reference object's own
                                // transform, not the mover's.
                                Transform newMoverTrans = savers[s].GetComponent<Mover>() != null ? savers[s].GetComponent<Mover>().transform : savers[s].GetComponent<MoverReference>().transform;
                            
                                //if it's a belt thats adjacent and carrying toward this side, then it saves me
                                if(Vector3.Distance(myTrans.position, newMoverTrans.position) < 0.75f)
                                if ((newMover.myDir.x < 0 && myTrans.position.x < newMoverTrans.position.x) || (newMover.myDir.x > 0 && myTrans.position.x > newMoverTrans.position.x))
                                {
                                    // Redirects the landing to one step along the belt. myDir.y is
                                    // used as the z offset. Since fraction already exceeds 0.91,
                                    // the unit snaps most of the way to the new target.
                                    endPos = savers[s].transform.position + new Vector3(newMover.myDir.x, gameManager.baseHeight, newMover.myDir.y);
                                    savedByBell = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Lerp clamps fraction to 1, so the final frame lands exactly on the target even
                // if the timer overshoots.
                this.myTrans.position = Vector3.Lerp(startPos, endPos + new Vector3(0f, Mathf.Clamp(hopHeight, -.1f, 5), 0f), fraction);
                this.myTrans.rotation = Quaternion.Lerp(startRot, endRot, fraction);
                // Advanced after positioning, so the first frame uses the 0.01 head start.
                timer += Time.deltaTime;

                //this makes sure i jump off cliff without dying on first frame or jump off mover
                if (HP <= 0 && !checkedDeathJump)
                {
                    checkedDeathJump = true;
                    GameObject lastCheck = CheckTile(endPos);
                    if (lastCheck != zoneRef[1] || lastCheck.layer != 4) break;
                }
                // One step per rendered frame, paced by Time.deltaTime.
                yield return new WaitForEndOfFrame();
            } while (fraction < 1.0f);
        }
        if (this.tag == "Player" && myTrans.localScale != new Vector3(.9f, .9f, .9f)) myTrans.localScale = new Vector3(.9f, .9f, .9f);
        this.velocity = 0f;

        //ANIMATION STOPPED HERE************************************

        //use hit collider to check endPos
        //CHECK IF NOT DEAD
        if(HP > 0)
        {
            // Survivors snap to endPos, or to a mover's own position if they land on one. When
            // nothing is found below, the interpolated position stays.
            GameObject checkedTile = CheckOther(myTrans.position);
            if(checkedTile != null)
            {
                if (checkedTile.tag == "Mover") endPos = checkedTile.GetComponent<Mover>() != null ? checkedTile.GetComponent<Mover>().transform.position : checkedTile.GetComponent<MoverReference>() != null ? checkedTile.GetComponent<MoverReference>().transform.position : endPos;
                myTrans.position = endPos;
            }

        }
        // Cleared on every exit, including the early break after death.
        goingToMover = false;
    }

    public IEnumerator AnimateRot(Quaternion endRot)
    {
        Quaternion startRot = this.myTrans.rotation;
        this.velocity = 1f;
        float timer = 0.01f;
        // Rotations always take a fixed 0.25 seconds, regardless of speed.
        float time = .25f;
        float fraction;
        do
        {
            fraction = timer / time;
            this.myTrans.rotation = Quaternion.Lerp(startRot, endRot, fraction);
            timer += Time.deltaTime;

            yield return new WaitForEndOfFrame();
        } while (fraction < 1.0f);
        this.velocity = 0f;
    }


	//CHECKS FOR RAYCAST AT ^ moving and drowned
    public GameObject CheckTile(Vector3 pos)
    {
        // Casts 5 units down from 2.5 above pos, so only ground within 2.5 units above or below
        // pos is found.
        if (Physics.Raycast(new Vector3(pos.x, pos.y + 2.5f, pos.z), -Vector3.up, out hit, 5, this.baseLayers))
        {
            Debug.DrawLine(new Vector3(pos.x, pos.y + 2.5f, pos.z), hit.collider.transform.position, Color.green);
            if (hit.collider == null) return zoneRef[1];
            else if (hit.collider.transform.position.y > myTrans.position.y && !hopMove) return zoneRef[1];
            else return hit.collider.gameObject;
        }
        else if (pos.x < gameManager.levelBoundries.x || pos.x > gameManager.levelBoundries.y || pos.z < gameManager.levelBoundries.z) return zoneRef[1];

        // Every miss, in or out of the level boundaries, yields the same zoneRef[1] fallback, so
        // callers never get null.
        return zoneRef[1];
    }

    //same as fcheckTile but had to change exclusion to otherLayers
    public GameObject CheckOther(Vector3 pos)
    {
        // The unit's own base collider is switched off during the cast so the ray passes through
        // it. It is re-enabled on both exit paths.
        if (this.baseCollision != null) baseCollision.enabled = false;
        if (Physics.Raycast(new Vector3(pos.x, pos.y + 2.5f, pos.z), -Vector3.up, out hit, 5, this.otherLayers))
        {
            if (this.baseCollision != null) baseCollision.enabled = true;
            // Returns null on a miss, or if the ray hits this unit itself.
            if (hit.collider.gameObject != this.gameObject)
            {
                return hit.collider.gameObject;
            }
        }
        if (this.baseCollision != null) baseCollision.enabled = true;

        return null;
    }

    public void DumpMoveHistory()
    {
        // Objects are destroyed before the lists are cleared, so no spawned marker is left without
        // a reference.
        foreach (GameObject m in moveObjs)
        {
            Destroy(m);
        }
        moveHist.Clear();
        moveObjs.Clear();
    }

    /// <summary>
    /// checkTile must be non-null. The three unwalkable tags always fail; each true flag also
    /// rejects one more tag. For example, a Mover tile passes with mover false and fails with mover
    /// true.
    /// </summary>
    public bool CommonCheck(GameObject checkTile, bool enemyMove, bool hazard, bool mover, bool flipper)
    {
        string tagCheck = checkTile.tag;
        if (tagCheck != "UnWalkable" && tagCheck != "HazardUnwalkable" && tagCheck != "ObstacleUnwalkable")
        {
            if (((tagCheck != "EnemyMovement" || tagCheck == "Enemy") && enemyMove) || !enemyMove)
            {
                if ((tagCheck != "Mover" && mover) || !mover)
                {
                    if ((tagCheck != "Hazard" && hazard) || !hazard)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }


    //---PLAYER COLLISION AND OTHER STUFF--------------------------------
    public void CheckPos(Vector3 pos, bool isPlayer)
    {        
        // The probe result is cached in a field for this call only and cleared at the end.
        checkPosTileCollision = CheckOther(pos);
        // The playable strip is x strictly inside ±3.6, and the unit must be no more than 0.11
        // below baseHeight. For example, with baseHeight 0, y -0.1 is still inside.
        if (myTrans.position.x > -3.6f && myTrans.position.x < 3.6f && myTrans.position.y + 0.11f >= gameManager.baseHeight)
        {
            if (checkPosTileCollision != null)
            {
                ///////////////GLOBAL STUFF
                if (checkPosTileCollision.tag == "Hazard" || checkPosTileCollision.tag == "HazardUnwalkable" || checkPosTileCollision.tag == "ObstacleUnwalkable")
                {

                    if (checkPosTileCollision.layer == 4)
                    {
                        // Layer 4 objects hurt only when the unit is at or below base height, or
                        // the object itself is at or above it.
                        if (myTrans.position.y <= gameManager.baseHeight || checkPosTileCollision.transform.position.y >= gameManager.baseHeight)  Hurt(checkPosTileCollision, 1);
                    }
                    ////////////////HURT
                    else if (checkPosTileCollision.layer == 13)
                    {
                        Hurt(checkPosTileCollision, 1);
                        // The first hit enables the hazard's DestroyTimer. A later hit while it is
                        // enabled starts KillThis.
                        if (checkPosTileCollision.GetComponent<DestroyTimer>() != null)
                        {
                            if (checkPosTileCollision.GetComponent<DestroyTimer>().enabled)
                            {
                                StartCoroutine(checkPosTileCollision.GetComponent<DestroyTimer>().KillThis());
                            }
                            else checkPosTileCollision.GetComponent<DestroyTimer>().enabled = true;
                        }

                    }
                    else if (checkPosTileCollision.layer == 8)
                    {
                        // Layer 8 hazards spare enemies.
                        if (this.tag != "Enemy") Hurt(checkPosTileCollision, 1);
                    }
                    else if (checkPosTileCollision.layer != 4)
                    {
                        // Damage is 1 per physics step while the unit stays on a hazard, so HP
                        // sets how many steps it survives.
                        Hurt(checkPosTileCollision, 1);
                    }
                }
                ////////////////////MOVERS
                if (checkPosTileCollision.tag == "Mover")
                {
                    // Switching belts stops the old one before starting the new one. Staying on
                    // the same mover sends nothing.
                    if (myMover != null)
                    {
                        if (checkPosTileCollision != myMover)
                        {
                            // DontRequireReceiver lets objects without these handlers ignore the
                            // messages without errors.
                            myMover.SendMessage("StopMover", this, SendMessageOptions.DontRequireReceiver);
                            checkPosTileCollision.SendMessage("DoMover", this, SendMessageOptions.DontRequireReceiver);
                            myTrans.SetParent(checkPosTileCollision.transform);
                        }
                    }
                    else
                    {
                        checkPosTileCollision.SendMessage("DoMover", this, SendMessageOptions.DontRequireReceiver);
                        myTrans.SetParent(checkPosTileCollision.transform);
                    }
                    myMover = checkPosTileCollision;
                }
                else if (myMover != null)
                {
                    myMover.SendMessage("StopMover", this, SendMessageOptions.DontRequireReceiver);
                    // The player returns under the camera's parent; other units are left
                    // unparented.
                    if (this.tag == "Player") myTrans.SetParent(gameManager.myCamera.transform.parent);
                    else myTrans.SetParent(null);

                    myMover = null;
                }
                ///////////CHECK FOR AIRPORT FLAG
                if (isPlayer)
                {
                    if (checkPosTileCollision.tag == "EndZone")
                    {
                        Victory();
                    }
                    //////////CHECK FOR PICKUP
                    if (checkPosTileCollision.tag == "Pickup")
                    {
                        // Pickup turns off the touch collider at once, so later steps do not
                        // collect the same pickup again.
                        StartCoroutine(Pickup(checkPosTileCollision));
                    }
                }
            }
        }
        else
        {
            // Leaving the side bounds kills even a unit on a mover; falling below base height
            // kills only units not riding one. Both kills use zoneRef[1] as the source.
            if (myTrans.position.x <= -3.6f || myTrans.position.x >= 3.6f)
            {
                outOfBounds = true;
                Hurt(this.zoneRef[1], 999);
            }
            else if (myMover == null) Hurt(this.zoneRef[1], 999);
        }
        checkPosTileCollision = null;
    }
    /////////////DIRECTION INDICATOR
    public float AngleDir(Vector3 fwd, Vector3 myTargetDir, Vector3 up)
    {
        Vector3 perp = Vector3.Cross(fwd, myTargetDir);
        float dir = Vector3.Dot(perp, up);

        if (dir > 0f)
        {
            return 1f;
        }
        else if (dir < 0f)
        {
            return -1f;
        }
        else
        {
            return 1f;
        }
    }

    private void Victory()
    {
        // rebootGame makes this run once, and setting it also stops DeathCheck from recording
        // player statistics until the restart.
        if (!gameManager.rebootGame)
        {
            StartCoroutine(gameManager.DisplayMsg("YOU WON.", 2f));
            gameManager.myAudio.PlayOneShot(gameManager.sounds[0]);
            gameManager.rebootGame = true;

            StartCoroutine(gameManager.RestartGame(2f));
        }
    }

    public IEnumerator Pickup(GameObject touchZone)
    {
        // While the coin timer and death timer are both on, a player pickup pushes the timer
        // deadline to deathDelAdd seconds from now.
        if(this.tag == "Player" && gameManager.deathDelAdd > 0 && gameManager.savedOptions.coinTimerEnabled && gameManager.savedOptions.deathTimer) gameManager.deathDel = Time.time + gameManager.deathDelAdd;
        // The touch zone is a child of the coin, and the whole coin is moved and then destroyed.
        Transform coin = touchZone.transform.parent;
        touchZone.GetComponent<Collider>().enabled = false;
        if(coin.GetComponent<MySpin>() != null) coin.GetComponent<MySpin>().enabled = false;
        gameManager.myAudio.PlayOneShot(gameManager.sounds[2]);
        if (this.tag == "Player")
        {
            gameManager.scoreCoins++;
            gameManager.UpdateScore();
        }
        Vector3 endPos = coin.position + new Vector3(0f, 0.55f, 0f);
        float timer = 0.01f;
        // The rise is 0.55 units at 0.75 per second, so the animation lasts about 0.73 seconds.
        float time = (endPos - coin.position).magnitude / 0.75f;
        float fraction;
        do
        {
            fraction = timer / time;
            // Each frame lerps from the coin's current position, not a fixed start, so the rise
            // eases toward endPos.
            coin.position = Vector3.Lerp(coin.position, endPos, fraction);
            coin.Rotate(new Vector3(90, 0, 0) * 10 * Time.deltaTime);
            // The sine bump is added to the current y every frame, so the offsets build up over
            // the rise.
            coin.position = new Vector3(coin.position.x, Mathf.Sin(fraction * Mathf.PI) * 0.25f + coin.position.y, coin.position.z);
            timer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        } while (fraction < 1.0f);
        // Destroys the parent coin, which also removes the touch zone under it.
        Destroy(coin.gameObject);
    }
}
