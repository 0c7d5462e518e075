using UnityEngine;
using System.Collections;

///<summary>Hops the player one tile per key, scores forward progress and keeps the level loading ahead.</summary>
public class PlayerController : MonoBehaviour
{
	#region Variables
	public GameManager gameManager;
	public Unit unit;
	public bool inTurn = true;//Holds the player until the game starts; also set while a hop runs.
	public float moveDelay = 0.2f;//The time a hop takes.
	public float inputDelAdd = 0.1f;//The wait after a hop before the next one.
	public bool enemyHop;//Refuses hops onto enemy move markers.
	private bool keyHeld;
	private int startRow;
	#endregion

	private void Awake()
	{
		if (unit == null)
			unit = GetComponent<Unit>();
		if (gameManager == null)
			gameManager = unit.gameManager;
	}
	private void Start()
	{
		startRow = Mathf.RoundToInt(unit.myTrans.position.z);
	}
	/// <summary>Reads the keys, one hop for each press.</summary>
	private void Update()
	{
		float horizontal = Input.GetAxisRaw("Horizontal");
		float vertical = Input.GetAxisRaw("Vertical");
		if (horizontal == 0 && vertical == 0)
			keyHeld = false;
		else if (!keyHeld && gameManager.loaded && !gameManager.paused && !inTurn && unit.HP > 0)
		{
			keyHeld = true;
			//WASD: vertical is forward and back, horizontal is left and right; Arrows: horizontal is forward and back, vertical is left and right.
			Vector3 dir;
			if (gameManager.savedOptions.controlScheme)
				dir = vertical != 0 ? new Vector3(0, 0, vertical) : new Vector3(horizontal, 0, 0);
			else
				dir = horizontal != 0 ? new Vector3(0, 0, horizontal) : new Vector3(-vertical, 0, 0);
			Vector3 startPos = new Vector3(Mathf.Round(unit.myTrans.position.x), gameManager.baseHeight, Mathf.Round(unit.myTrans.position.z));
			//Rocks and walls refuse the hop; water, logs and hazards let the player hop to its fate.
			GameObject checkTile = unit.CheckOther(startPos+dir);
			if (checkTile != null && unit.CommonCheck(checkTile, enemyHop, false, false, false))
				StartCoroutine(Hop(startPos, dir));
		}
	}
	/// <summary>Hops one tile, then scores a new furthest row and loads the level ahead.</summary>
	private IEnumerator Hop(Vector3 startPos, Vector3 dir)
	{
		inTurn = true;
		unit.moveHist.Add(startPos);
		//AnimateMove takes distance/speed, so a one tile hop lasts about moveDelay.
		unit.speed = Mathf.CeilToInt(1/moveDelay);
		yield return StartCoroutine(unit.AnimateMove(startPos+dir, Quaternion.LookRotation(dir)));
		if (unit.HP > 0)
		{
			if (unit.myMover == null)
				unit.DumpMoveHistory();
			int rowsGained = Mathf.RoundToInt(unit.myTrans.position.z)-startRow;
			if (rowsGained > gameManager.scoreMove)
			{
				gameManager.scoreMove = rowsGained;
				if (gameManager.deathDelAdd > 0)
					gameManager.deathDel = Time.time+gameManager.deathDelAdd;
				gameManager.UpdateScore();
				StartCoroutine(gameManager.rotateSun(gameManager.scoreMove));
				gameManager.GetComponent<LevelEditor>().CheckLevelLoad();
			}
		}
		yield return new WaitForSeconds(inputDelAdd);
		inTurn = false;
	}
	/// <summary>Eases the camera toward the dead player over a second.</summary>
	public IEnumerator DeathCam()
	{
		Transform camTrans = gameManager.myCamera.transform;
		Vector3 startPos = camTrans.position;
		Vector3 endPos = Vector3.Lerp(startPos, unit.myTrans.position, 0.5f);
		float timer = 0.01f;
		float fraction;
		do
		{
			fraction = timer/1;
			camTrans.position = Vector3.Lerp(startPos, endPos, fraction);
			timer += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}while(fraction < 1);
		camTrans.position = endPos;
	}
	/// <summary>Replaces the player's model with a copy of the given skin.</summary>
	public void ChangeSkin(GameObject skin)
	{
		Destroy(unit.myModel);
		unit.myModel = Instantiate(skin, unit.myTrans.position, unit.myTrans.rotation);
		unit.myModel.transform.SetParent(unit.myTrans);
	}
}
