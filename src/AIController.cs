/*
 * Drives an enemy unit on a timed turn loop. FixedUpdate removes the unit once the player is past
 * it. While the player is close and the level is loaded, it calls TakeTurn at most once every
 * timerDel seconds. TakeTurn adds up turns, and when maxTurn is reached it asks MoveCycle, MoveAt
 * or RandomMove for a grid step, chosen by myAItype, and passes that step to AImove. AImove places
 * marker objects, works out which way to face and starts the move and rotation coroutines on
 * myUnit. RandomMove keeps a two-step plan in moveDirs, so the step marked ahead is the one taken
 * on the next turn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AIController : MonoBehaviour
{
    public Unit myUnit;

    public AItype myAItype;

    /// <summary>
    /// Turn counter. Each TakeTurn call adds 1, and a move happens whenever it reaches maxTurn,
    /// which is then subtracted. With maxTurn 2 the unit moves every second tick; with maxTurn 0.5
    /// it moves twice per tick.
    /// </summary>
    public float turn;
    public float maxTurn;
    /// <summary>
    /// Index into moveDirs of the next MoveCycle step. It wraps to 0 once it passes the end, and
    /// AImove also uses it to choose the facing.
    /// </summary>
    public int turnMod;

    /// <summary>
    /// Grid steps as (x, z) offsets. For MoveCycle this is the cycle of steps. For RandomMove,
    /// index 0 holds the next planned step and index 1 the step to take now, so at least two
    /// entries are needed.
    /// </summary>
    public Vector2[] moveDirs;

    /// <summary>
    /// Markers spawned from enemyMovePrefab. lastMove sits at the step being taken, and nextMove
    /// (RandomMove only) one step beyond it. Both are destroyed and recreated on every AImove.
    /// </summary>
    public GameObject lastMove;
    public GameObject nextMove;

    private bool inMove;
    private Vector3 turnDir;

    /// <summary>
    /// Time.time after which the next turn may run. It is set to Time.time + timerDel each turn and
    /// pushed back again when a random move is re-rolled.
    /// </summary>
    private float timer = 1;
    public float timerDel = 1;

    public enum AItype
    {
        Stationary,
        MoveCycle,
        ChasePlayer,
        RandomMove
    }

    /// <summary>
    /// Candidate x and y offsets for RandomMove, refilled and narrowed by ResetValidPositions.
    /// </summary>
    List<int> validX = new List<int>();
    List<int> validY = new List<int>();

    private void FixedUpdate()
    {
        if(myUnit.gameManager != null)
        {
            if (myUnit.gameManager.isPlayerPast(myUnit.myTrans.position.z))
            {
                Destroy(gameObject);
            }
            else if (myUnit.gameManager.isPlayerClose(myUnit.myTrans.position.z, 0) && timer <= Time.time && !inMove && myUnit.gameManager.loaded)
            {
                timer = Time.time + timerDel;
                TakeTurn();
            }
        }
    }

    public void TakeTurn()
    {
        if (myUnit.HP > 0 && gameObject.activeSelf)
        {
            turn += 1;
            // Stationary units still count turns but never move.
            if (myAItype != AItype.Stationary && turn >= maxTurn)
            {
                if (myAItype == AItype.MoveCycle && moveDirs.Length > 0)
                {
                    AImove(MoveCycle());
                }
                else if (myAItype == AItype.ChasePlayer)
                {
                    AImove(MoveAt(myUnit.gameManager.player.myTrans));
                }
                else if (myAItype == AItype.RandomMove)
                {
                    // A new step is planned into slot 0 while the step planned on the previous
                    // turn, in slot 1, is carried out. AImove then copies slot 0 into slot 1.
                    moveDirs[0] = RandomMove();
                    AImove(moveDirs[1]);
                }
                // Subtracting rather than zeroing keeps the leftover. For example, turn 1 with
                // maxTurn 0.5 leaves 0.5, so the block below runs a second move in the same tick.
                // A maxTurn of 0 removes nothing, which is why that repeat requires maxTurn > 0.
                turn -= maxTurn;
                // The call below adds a turn of its own, so the one already counted is taken back.
                if (maxTurn > 0 && turn >= maxTurn)
                {
                    turn -= 1;
                    TakeTurn();
                }
            }
        }
    }

    /// <summary>
    /// Picks a random one-tile step, either (±1, 0) or (0, ±1). The step must pass CheckTile,
    /// CheckOther and CommonCheck at the square reached after the already planned step in
    /// moveDirs[1]. A rejected candidate is struck out for the next try, and after 20 failed tries
    /// the method returns Vector2.zero.
    /// </summary>
    public Vector2 RandomMove()
    {
        bool goodMove = false;
        int tries = 0;
        Vector2 tryMove = Vector2.zero;
        Vector2 rejectedMove = Vector2.zero;

        ResetValidPositions(Vector2.zero);

        while (!goodMove && tries < 20)
        {
            // Only the last rejected candidate is excluded. After rejecting (1, 0) and then (-1,
            // 0), validX is {0}, but rejecting (0, 1) next resets validX to {-1, 0, 1} and leaves
            // validY as {-1}.
            ResetValidPositions(rejectedMove);
            
            // y is only chosen when x is 0, so diagonal steps never occur.
            tryMove = new Vector2(validX[Random.Range(0, validX.Count)], 0);
            if (tryMove.x == 0)
            {
                tryMove.y = validY[Random.Range(0, validY.Count)];
            }
            rejectedMove = tryMove;

            GameObject myTile = myUnit.CheckTile(myUnit.myTrans.position + new Vector3(moveDirs[1].x, 0, moveDirs[1].y) + new Vector3(tryMove.x, 0, tryMove.y));
            GameObject myOther = myUnit.CheckOther(myUnit.myTrans.position + new Vector3(moveDirs[1].x, 0, moveDirs[1].y) +new Vector3(tryMove.x, 0, tryMove.y));

            // The last CommonCheck argument is true on roughly one try in three, since integer
            // Random.Range excludes its upper bound.
            if (myOther != null && myTile != null && myUnit.CommonCheck(myOther, true, true, true, Random.Range(0, 3) == 0))
            {
                goodMove = true;
            }
            tries++;
        }
        if(!goodMove)
        {
            return Vector2.zero;
        }
        return tryMove;
    }

    /// <summary>
    /// A zero component refills that axis with its full set (x: -1, 0, 1; y: -1, 1), while a
    /// nonzero component removes just that value. An emptied list gets 0. For example, rejecting
    /// (0, 1) and then (0, -1) leaves validY as {0}, making (0, 0) a possible result.
    /// </summary>
    public void ResetValidPositions(Vector2 exceptions)
    {
        if (exceptions.x == 0)
        {
            validX.Clear();
            validX.Add(-1);
            validX.Add(0);
            validX.Add(1);
        }
        else
        {
            validX.Remove(Mathf.RoundToInt(exceptions.x));
        }
        if (validX.Count == 0)
        {
            validX.Add(0);
        }
        if (exceptions.y == 0)
        {
            validY.Clear();
            validY.Add(-1);
            validY.Add(1);
        }
        else
        {
            validY.Remove(Mathf.RoundToInt(exceptions.y));
        }
        if (validY.Count == 0)
        {
            validY.Add(0);
        }
    }

    /// <summary>
    /// Chooses, among the moveDirs entries that pass the tile checks, the one whose destination is
    /// nearest the target. A candidate is only checked when it is closer than the best so far. If
    /// none passes, moveDirs[0] is returned without being checked.
    /// </summary>
    public Vector2 MoveAt(Transform target)
    {
        float dist = float.MaxValue;
        int curMove = 0;
        for (int x = 0; x < moveDirs.Length; x++)
        {
            float nDist = Vector3.Distance(target.position, myUnit.myTrans.position + new Vector3(moveDirs[x].x, 0, moveDirs[x].y));
            if (nDist < dist)
            {
                GameObject myTile = myUnit.CheckTile(myUnit.myTrans.position + new Vector3(moveDirs[x].x, 0, moveDirs[x].y));
                GameObject myOther = myUnit.CheckOther(myUnit.myTrans.position + new Vector3(moveDirs[x].x, 0, moveDirs[x].y));

                if (myOther != null && myTile != null && myUnit.CommonCheck(myOther, true, true, true, true))
                {
                    dist = nDist;
                    curMove = x;
                }
            }
        }
        return moveDirs[curMove];
    }

    /// <summary>
    /// Returns the current cycle step and advances turnMod only when the destination passes the
    /// checks. Otherwise it returns Vector2.zero, and the same step is tried again next turn.
    /// </summary>
    public Vector2 MoveCycle()
    {
        if(turnMod >= moveDirs.Length)
        {
            turnMod = 0;
        }
        GameObject myTile = myUnit.CheckTile(myUnit.myTrans.position + new Vector3(moveDirs[turnMod].x, 0.1f, moveDirs[turnMod].y));
        GameObject myOther = myUnit.CheckOther(myUnit.myTrans.position + new Vector3(moveDirs[turnMod].x, 0.1f, moveDirs[turnMod].y));

        if (myOther != null && myTile != null && myUnit.CommonCheck(myOther, true, true, true, true))
        {
            turnMod += 1;
            return moveDirs[turnMod - 1];
        }
        return Vector2.zero;
    }

    /// <summary>
    /// Carries out one step: it replaces the markers and works out a facing target. For RandomMove
    /// it also re-checks the destination, then either moves with a forward marker or stays put and
    /// re-rolls the plan.
    /// </summary>
    public void AImove(Vector2 move)
    {
        inMove = true;
        if (myUnit.HP > 0)
        {
            if (lastMove != null)
            {
                Destroy(lastMove);
            }
            if (nextMove != null)
            {
                Destroy(nextMove);
            }
            lastMove = Instantiate(myUnit.gameManager.enemyMovePrefab, new Vector3(myUnit.myTrans.position.x + move.x, 0.1f,
                myUnit.myTrans.position.z + move.y), myUnit.gameManager.enemyMovePrefab.transform.rotation);
            Vector3 targetPos = myUnit.myTrans.position;
            // For MoveCycle, MoveCycle has already advanced turnMod, so the unit faces the step
            // after this one. RandomMove always faces moveDirs[0], the freshly planned next step.
            int facedStep = turnMod;
            if (myAItype == AItype.MoveCycle || myAItype == AItype.RandomMove)
            {
                facedStep = facedStep >= moveDirs.Length || myAItype == AItype.RandomMove  ? 0 : turnMod;
                targetPos = new Vector3(myUnit.myTrans.position.x + moveDirs[facedStep].x, 0, myUnit.myTrans.position.z + moveDirs[facedStep].y);
            }
            else
            {
                // ChasePlayer and Stationary units face the destination marker itself.
                targetPos = new Vector3(lastMove.transform.position.x, 0, lastMove.transform.position.z);
            }
            turnDir = new Vector3(0, myUnit.myTrans.rotation.eulerAngles.y + .0001f, 0);

            if (myAItype == AItype.RandomMove)
            {
                lastMove.SetActive(false);
                if(nextMove != null)
                {
                    nextMove.SetActive(false);
                }
                GameObject myOther = myUnit.CheckOther(myUnit.myTrans.position + new Vector3(move.x, 0, move.y));
                if (myOther != null)
                {
                    if (myUnit.CommonCheck(myOther, true, true, true, false))
                    {
                        lastMove.SetActive(true);
                        if (nextMove != null)
                        {
                            nextMove.SetActive(true);
                        }
                        // Vector3.Angle is unsigned, so it is multiplied by AngleDir's result
                        // before being added to the current yaw.
                        turnDir.y += Vector3.Angle(myUnit.myTrans.forward, targetPos - myUnit.myTrans.position) * myUnit.AngleDir(myUnit.myTrans.forward, targetPos - myUnit.myTrans.position, myUnit.myTrans.up);
                        nextMove = Instantiate(myUnit.gameManager.enemyMovePrefab, new Vector3(myUnit.myTrans.position.x + move.x + moveDirs[0].x, 0.1f,
                        myUnit.myTrans.position.z + move.y + moveDirs[0].y), myUnit.gameManager.enemyMovePrefab.transform.rotation);

                        StartCoroutine(myUnit.AnimateMove(myUnit.myTrans.position + new Vector3(move.x, 0, move.y), myUnit.myTrans.rotation));
                        StartCoroutine(RotateUnit(Quaternion.Euler(turnDir)));
                    }
                    else
                    {
                        // Blocked by CommonCheck: the unit stays put, the next turn is delayed, a
                        // new plan is rolled and the unit turns to face it.
                        lastMove.SetActive(true);
                        timer = Time.time + timerDel;
                        moveDirs[0] = RandomMove();
                        targetPos = new Vector3(myUnit.myTrans.position.x + moveDirs[facedStep].x, 0, myUnit.myTrans.position.z + moveDirs[facedStep].y);
                        turnDir = new Vector3(0, myUnit.myTrans.rotation.eulerAngles.y + .0001f, 0);
                        turnDir.y += Vector3.Angle(myUnit.myTrans.forward, targetPos - myUnit.myTrans.position) * myUnit.AngleDir(myUnit.myTrans.forward, targetPos - myUnit.myTrans.position, myUnit.myTrans.up);
                        StartCoroutine(RotateUnit(Quaternion.Euler(turnDir)));
                    }
                }
                else
                {
                    // No object at the destination: the unit stays, the turn is delayed, the plan
                    // is re-rolled and the unit is rotated to its current heading.
                    timer = Time.time + timerDel;
                    moveDirs[0] = RandomMove();
                    StartCoroutine(RotateUnit(Quaternion.Euler(turnDir)));
                }
                // The plan just rolled becomes the step TakeTurn passes in next time.
                moveDirs[1] = moveDirs[0];
            }
            else
            {
                // Here the turn is kept as a relative angle and added to the current yaw in the
                // rotation given to AnimateMove.
                turnDir.y = Vector3.Angle(myUnit.myTrans.forward, targetPos - myUnit.myTrans.position) * myUnit.AngleDir(myUnit.myTrans.forward, targetPos - myUnit.myTrans.position, myUnit.myTrans.up);

                StartCoroutine(myUnit.AnimateMove(myUnit.myTrans.position + new Vector3(move.x, 0, move.y), Quaternion.Euler(0, myUnit.myTrans.rotation.eulerAngles.y + turnDir.y, 0) ));
            }
        }
        inMove = false;
    }

    /// <summary>
    /// Starts the rotation a third of the turn interval after the move begins.
    /// </summary>
    public IEnumerator RotateUnit(Quaternion rot)
    {
        yield return new WaitForSeconds(timerDel / 3);
        StartCoroutine(myUnit.AnimateRot(rot));
    }
}
