/*
 * Builds a scrolling grid course along the z axis from comma-separated tile strings. Each token
 * becomes a prefab at grid position (row, col) plus offset, seven tokens per row, and col keeps
 * growing so each new level is appended after the previous one. The level text is read at start,
 * and levels are drawn in difficulty-ramped bags; GenerateLevel can also create a random level row
 * by row, with traps. CheckLevelLoad queues the next bag level as the player nears the last built
 * row. LoadLevel places tiles and turns mover paths into move lists, then AddBG raycasts the
 * finished rows to add edges, scenery, coins and rock meshes. Ground, water and doodad clones are
 * kept in lists and moved forward once the player is far enough past them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class LevelEditor : MonoBehaviour 
{ 
    /// <summary>
    /// One mover shared by all tokens with the same "-N" suffix: FindTile fills it while parsing
    /// and SetSpecialMovers turns its waypoints into step lists before LoadLevel clears the list at
    /// the end of the frame.
    /// </summary>
    [System.Serializable]
    public class SpecialMover
    {
		/// <summary>
		/// The spawned object for this identity; stays null if only path tokens carried the
		/// identity.
		/// </summary>
		public GameObject mover;
        /// <summary>
        /// The number after "-" in the mover or path token that links the object to its waypoints.
        /// </summary>
        public int identity;
        public bool rewind;
        /// <summary>
        /// Waypoints in grid coordinates (row, col) without offset, indexed by the number after "-"
        /// in "@" or "#" path tokens; gaps are padded with zero vectors.
        /// </summary>
        public List<Vector2> moves = new List<Vector2>(0);
	}
    
    [System.Serializable]
    public class Level
    {
        /// <summary>
        /// Shown in the welcome message after "Welcome to Level N".
        /// </summary>
        public string name;
        /// <summary>
        /// GenerateLevel sets this to the level's index in savedOptions.levels, and the bag logic
        /// compares it to bag entries, so it must equal that index.
        /// </summary>
        public int pos;
        /// <summary>
        /// Compared against the CreateBag window; the window floor is clamped to 0..9 and its top
        /// to 0..10.
        /// </summary>
        public int difficulty;
        /// <summary>
        /// Rows of seven comma-terminated tokens separated by newlines, the format ConstructLevel
        /// parses.
        /// </summary>
        public string level;
    }
    
	public TextAsset levelAsset;
    /// <summary>
    /// Recycle pools, oldest first: RecycleObject moves index 0 to the new spot and appends it, so
    /// the list stays ordered by placement.
    /// </summary>
    public List<GameObject> recGround = new List<GameObject>();
    public List<GameObject> recDarkGround = new List<GameObject>();
    private List<GameObject> recWater = new List<GameObject>();
    private List<GameObject> recSpinner = new List<GameObject>();
	private List<GameObject> recSpinnerSingle = new List<GameObject>(); 
    private List<GameObject> recBG = new List<GameObject>();
    private List<GameObject> recDoodads = new List<GameObject>(); 
    /// <summary>
    /// Filled by FindTile during ConstructLevel and cleared by LoadLevel one frame later, so
    /// identities only need to be unique within one level.
    /// </summary>
    public List<SpecialMover> specialMovers = new List<SpecialMover>(0);
    /// <summary>
    /// Columns holding a continuous mover spawner ("mr" token); AddBG reads it to choose edge
    /// scenery on those rows.
    /// </summary>
    public List<int> contMovers = new List<int>(0);
    private bool[] checkDir = new bool[4];
    private List<GameObject> childList = new List<GameObject>();
    private bool[] rockDir = new bool[4];
	public GameManager gameManager;
	public SaveOptions savedOptions;
	/// <summary>
	/// Matched by index against prefabs in FindTile: a token equal to keys[i] spawns prefabs[i],
	/// except index 0, which gives the staggered grass.
	/// </summary>
	public string[] keys;
	public GameObject[] prefabs;
    public GameObject[] logs;
    public GameObject[] enemies;
	public GameObject[] launchers;
    public GameObject[] BGEnv;
    public GameObject[] groundSides;
	public GameObject[] doodads;
	public GameObject[] gameplayMarkers;
    public Mesh[] rocks;
    public LayerMask detectLayers;
    public LayerMask groundLayer;
    public bool randomCoins;
    private bool coinCol;
    /// <summary>
    /// Current build cursor: col is the next z row to fill and row the next of the seven x slots.
    /// ConstructLevel advances both and never resets col, so later levels continue after earlier
    /// ones.
    /// </summary>
    public int col = 0;
    public int row = 0;
    /// <summary>
    /// Reused by SetSpecialMovers as scratch space for one mover's steps; it is copied out with
    /// ToArray before the next mover clears it.
    /// </summary>
    private List<Vector2> moverList = new List<Vector2>(0);
    public Vector3 offset;
    /// <summary>
    /// Last scenery index chosen for an edge cell, carried between cells so AddBG can avoid picking
    /// the same small prop twice in a row.
    /// </summary>
    private int lastBG;
    private int lastDoodad;
    private int nextComma = 1;
    private int startCol;
    private int lastCoinCol;
    private int oldCol;
    private Mesh rockMesh;
    private bool setNewLevel;
    /// <summary>
    /// True once a water object exists for the current row. A single water object at x = 3 covers
    /// the row, and the flag is cleared each time col advances.
    /// </summary>
    private bool placedWater;
    private GameObject spawnedTile;
    private GameObject tempSpawn;
    private GameObject prefabTile;
    private GameObject returnObj;
    private RaycastHit checkBG;
    private RaycastHit checkSpaceHit;
    private RaycastHit checkRockHit;
    int firstIndex;
    int myIdentity;
    int myNum;
    bool foundMover;
    bool isMover;
    bool isPath;
    bool recycled;
    SpecialMover newMover;
    string myRange;
    /// <summary>
    /// Index 0 is the water chance per row; indexes 1 and up are trap weights, where -100 marks a
    /// disabled trap and ChooseTrap takes the lowest remaining weight from index 2 on.
    /// </summary>
    public int[] spawnChances;
    /// <summary>
    /// Trap cooldown in rows: CheckValidity adds to it when placing a trap and subtracts one per
    /// mixed row, and only allows a new trap while it is below 1.
    /// </summary>
    private int useTrap;
    private Vector2 curPos;
    private bool breakFree;
    private FireProjectile myLauncher;
    private int eachChar;
    private int endChar;

	public void Start()
	{
		if(levelAsset == null)
		{
			savedOptions.levelString = File.ReadAllText(Application.dataPath + "/Levels.txt");
		}
		else
		{
		    savedOptions.levelString = levelAsset.text;
		}

        // The total is read from character 3 of the first line. The length is the newline index
        // minus 2, so it reaches the newline itself: with the newline at index 5 it takes
        // characters 3 to 5, and int.Parse accepts the trailing newline as whitespace.
        savedOptions.totalLevels = int.Parse(savedOptions.levelString.Substring(3, savedOptions.levelString.IndexOf("\n") - 2));
    }

	public void BeginGame()
	{
        // Equal first and last bag entries are treated as a bag that has not been filled yet, so a
        // fresh one is drawn before choosing the current level.
        if(savedOptions.levelBag[0] == savedOptions.levelBag[savedOptions.levelBag.Length - 1])
        {
            CreateBag();
        }

        // A pos of -2 marks that no level is selected yet, so play starts with the first level in
        // the bag.
        if(savedOptions.curLevel.pos == -2)
        {
            savedOptions.curLevel = savedOptions.levels[savedOptions.levelBag[0]];
        }

        // A coroutine runs up to its first yield inside StartCoroutine, so ConstructLevel has
        // already advanced col before AddBG starts. With delay false, AddBG then decorates every
        // built row during this call.
        StartCoroutine(LoadLevel());
        StartCoroutine(AddBG(0, false));

        if(savedOptions.lastDeathPos != Vector3.zero)
        {
            // The death marker is pulled back along z by deathOffset, which CheckLevelLoad sets to
            // the starting column of the level just reached; the offset is then cleared so it
            // applies only once.
            Instantiate(gameplayMarkers[0], savedOptions.lastDeathPos - new Vector3(0, 0, savedOptions.deathOffset), Quaternion.identity);
            savedOptions.deathOffset = 0;
        }

        gameManager.loaded = true;
        WelcomeToLevel();
    }

    /// <summary>
    /// Draws a new bag of levels with rising difficulty. Each slot is filled from the levels whose
    /// difficulty lies in a window from x to x + 2. After a pick, the floor moves to the picked
    /// level's difficulty plus rampDifficulty. Example: base 3 gives the window 3..5; if a
    /// difficulty-4 level is picked and the ramp is 1, the next window is 5..7.
    /// </summary>
    public void CreateBag()
    {
        //Save the last bag in case the player wants to play back to back difficult levels
        for(int i = 0; i < savedOptions.levelBag.Length;i++)
        {
            // oldBag must be at least as long as levelBag. The copy lets SetCurLevel restore the
            // previous bag and its last level.
            savedOptions.oldBag[i] = savedOptions.levelBag[i];
        }

        //If the player was able to play back to back hard levels, the base difficulty goes up to give them slightly
        //easier levels to play
        if(savedOptions.oldBag[0] != savedOptions.oldBag[savedOptions.oldBag.Length - 1])
        {
            savedOptions.prevDifficulty = savedOptions.baseDifficulty;
            savedOptions.baseDifficulty = Mathf.Clamp(savedOptions.baseDifficulty + 2, 0, 5);
        }
        
        Vector2 curDifficulty = new Vector2(savedOptions.baseDifficulty, 0);
        List<int> possibleLevels = new List<int>();
        int creep = 0;
        for(int i = 0; i < savedOptions.levelBag.Length;i++)
        {
            possibleLevels.Clear();
            curDifficulty.y = Mathf.Clamp(curDifficulty.x + 2, 0, 10);

            //Loading Bag of possible levels
            for(int j = 0;j < savedOptions.levels.Count;j++)
            {
                if(savedOptions.levels[j].difficulty <= curDifficulty.y && savedOptions.levels[j].difficulty >= curDifficulty.x)
                {
                    if(i > 0)
                    {
                        // The level picked for the previous slot is left out so no level repeats
                        // back to back, unless ten passes in a row have failed. Any accepted
                        // candidate resets that failure count.
                        if(j != savedOptions.levelBag[i - 1] || creep >= 10)
                        {
                            possibleLevels.Add(j);
                            creep = 0;
                        }
                    }
                    else
                    {
                        possibleLevels.Add(j);
                    }
                }
            }

            if(possibleLevels.Count > 0)
            { 
                savedOptions.levelBag[i] = possibleLevels[Random.Range(0, possibleLevels.Count)];
                // rampDifficulty is added to the chosen level's own difficulty rather than to the
                // old floor, so one easy pick pulls the next window down.
                curDifficulty.x = savedOptions.levels[savedOptions.levelBag[i]].difficulty + savedOptions.rampDifficulty;
            }
            else
            {
                // No level fits this window: the floor rises by one (capped at 9) and the same
                // slot is retried by stepping i back. Once ten passes in a row have failed, even
                // with repeats allowed, it falls by one instead, so a set with no hard levels
                // still fills the slot.
                curDifficulty.x = Mathf.Clamp(curDifficulty.x + (creep >= 10 ? -1 : 1), 0, 9);
                i--;
                creep++;
            }
        }
    }

    /// <summary>
    /// Realigns curLevel with the bag. While a next level is queued (setNewLevel), it steps back to
    /// the bag entry before the current one. From the first slot, it either stays there or restores
    /// the previous bag, its last level and the previous base difficulty, depending on whether
    /// oldBag was ever filled. Otherwise it reloads curLevel from the levels list by pos, or moves
    /// from the old bag's last level to the new bag's first.
    /// </summary>
    public void SetCurLevel()
    {
        bool foundPos = false;
        if(setNewLevel)
        {
            Debug.Log("Entered");
            for(int i = 0;i < savedOptions.levelBag.Length;i++)
            {
                if(savedOptions.levelBag[i] == savedOptions.curLevel.pos)
                {
                    if(i == 0)
                    {
                        // Equal ends mean oldBag was never filled, so there is no earlier level to
                        // return to and the first bag level is kept.
                        if(savedOptions.oldBag[savedOptions.oldBag.Length - 1] == savedOptions.oldBag[0])
                        {
                            savedOptions.curLevel = savedOptions.levels[savedOptions.levelBag[0]];
                        }
                        else
                        {
                            savedOptions.curLevel = savedOptions.levels[savedOptions.oldBag[savedOptions.oldBag.Length - 1]];
                            savedOptions.baseDifficulty = savedOptions.prevDifficulty;
                            for(int j = 0;j < savedOptions.levelBag.Length;j++)
                            {
                                savedOptions.levelBag[j] = savedOptions.oldBag[j];
                            }
                        }
                    }
                    else
                    {
                        savedOptions.curLevel = savedOptions.levels[savedOptions.levelBag[i - 1]];
                    }

                    setNewLevel = false;
                    foundPos = true;
                    break;
                }
            }
        }
        else
        {
            for(int i = 0;i < savedOptions.levelBag.Length;i++)
            {
                if(savedOptions.levelBag[i] == savedOptions.curLevel.pos)
                {
                    savedOptions.curLevel = savedOptions.levels[savedOptions.levelBag[i]];
                    foundPos = true;
                    setNewLevel = false;
                }
            }

            if(!foundPos)
            {
                // curLevel is the old bag's last level while a new bag already exists, so play
                // moves on to the new bag's first level.
                if(savedOptions.oldBag[savedOptions.oldBag.Length - 1] == savedOptions.curLevel.pos)
                {
                    savedOptions.curLevel = savedOptions.levels[savedOptions.levelBag[0]];
                    setNewLevel = false;
                }
            }
        }
    }

    /// <summary>
    /// Returns the levels index that follows curLevel in the bag. When curLevel sits in the last
    /// slot, a new bag is drawn first and its first entry is returned, so curLevel must already be
    /// in the bag for the lookup to match.
    /// </summary>
    public int NextBagLevel()
    {
        for(int i = 0;i < savedOptions.levelBag.Length;i++)
        {
            if(savedOptions.levelBag[i] == savedOptions.curLevel.pos)
            {
                if(i + 1 >= savedOptions.levelBag.Length)
                {
                    CreateBag();
                    return savedOptions.levelBag[0];
                }
                else
                {
                    return savedOptions.levelBag[i + 1];
                }
            }
        }

        //This won't ever be reached
        return 0;
    }

    public void CheckLevelLoad()
    {
		// Loading starts once the player's progress comes within 20 rows of the last built row.
		// Example: with col 57, the next level is queued once scoreMove reaches 37. Because
		// LoadLevel advances col right away, this does not fire again on the next call.
		if(col - 20 <= gameManager.scoreMove)
		{    
            // oldCol is the z of the first row of the level being appended; AddBG starts there,
            // and the second block waits for the player to reach it.
            oldCol = col;
            setNewLevel = true;
            gameManager.UpdateLevel();
            savedOptions.curLevel = savedOptions.levels[NextBagLevel()];
			StartCoroutine(LoadLevel());
            StartCoroutine(AddBG(oldCol, true));
        }
        
		// This compares the player's exact z with oldCol, so it only fires when the player stands
		// on the new level's first row. That works because the player moves between whole grid
		// rows.
		if(gameManager.player.myTrans.position.z == oldCol && setNewLevel)
		{
            savedOptions.updatedLevel = false;
            setNewLevel = false;
			savedOptions.beatenLevels++;
			savedOptions.lifetimeBeatenLevels++;
			// The best level is stored as a level number (beaten count + 1), matching the number
			// WelcomeToLevel shows.
			savedOptions.highScoreLevel = Mathf.Max(savedOptions.highScoreLevel, savedOptions.beatenLevels + 1);
			WelcomeToLevel();

            Instantiate(gameplayMarkers[1], new Vector3(gameManager.player.myTrans.position.x, 0, gameManager.player.myTrans.position.z), Quaternion.identity);

            // Toggle 3 becomes usable once level 4 has been reached at least once.
            if(savedOptions.highScoreLevel >= 4)
            {
			    gameManager.otherToggles[3].GetComponent<Toggle>().interactable = true;
            }

			gameManager.myAudio.PlayOneShot(gameManager.sounds[5]);

			//Place the marker of the player's last death
			savedOptions.deathOffset = oldCol;
		}

		// This runs on every call while the GameJolt API is enabled, not only when a level is
		// beaten. The callback ignores the result.
		if(gameManager.useGameJoltAPI)
        {
			GameJolt.API.DataStore.Set("lifetimeBeatenLevels", savedOptions.lifetimeBeatenLevels + string.Empty, false, 
			delegate(bool success) 
			{
			    return;
			});
		}
	}

	public void WelcomeToLevel()
	{
        StartCoroutine(gameManager.DisplayMsg("Welcome to Level " + (savedOptions.beatenLevels + 1) + " " + savedOptions.curLevel.name, 4f));
	}

	/// <summary>
	/// ConstructLevel fills specialMovers, SetSpecialMovers turns them into step lists, and the
	/// list is cleared after the frame ends so the next level's identities start fresh.
	/// </summary>
	public IEnumerator LoadLevel()
	{
        ConstructLevel(savedOptions.curLevel.level);

        SetSpecialMovers();
		yield return new WaitForEndOfFrame();
		specialMovers.Clear();
	}

	/// <summary>
	/// Raycasts 5 units down on the ground layer from above a grid cell. quickCheck only reports
	/// whether any ground is there. Otherwise, &amp;&amp; binds tighter than ||, so with
	/// checkWalkable true the hit must not be tagged ObstacleUnwalkable or UnWalkable, and with
	/// checkWalkable false any hit counts.
	/// </summary>
	public bool CheckSpace(Vector3 spot, bool checkWalkable, bool quickCheck)
	{
		if(quickCheck)
		{
			if(Physics.Raycast(spot, -Vector3.up, 5f, groundLayer))
			{
                return true;
			}
            else
            {
				return false;
			}
		}
		else
		{
			if(Physics.Raycast(spot, -Vector3.up, out checkSpaceHit, 5f, groundLayer))
			{
				if(checkSpaceHit.collider.tag != "ObstacleUnwalkable" && checkSpaceHit.collider.tag != "UnWalkable" && checkWalkable || !checkWalkable)
				{
					return true;
				}
                else
                {
					return false;
				}
			}
			else
			{
				return false;
			}
		}
	}

    /// <summary>
    /// Reports whether the ground under the spot is tagged ObstacleUnwalkable; FixRock uses this to
    /// count neighbouring rocks.
    /// </summary>
    public bool CheckRock(Vector3 spot)
    {
        if(Physics.Raycast(spot, -Vector3.up, out checkRockHit, 5f, groundLayer))
        {
            if(checkRockHit.collider.tag == "ObstacleUnwalkable")
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    #region Level Construction
	/// <summary>
	/// Reuses the oldest object in a pool once the player is more than maxDist ahead of it along z.
	/// The object is moved to spawnPos, its Spin animation is rewound, and it goes to the back of
	/// the list. Returns false when the pool is empty or the oldest object is still near, and the
	/// caller then instantiates a new one.
	/// </summary>
	public bool RecycleObject(List<GameObject> myList, Vector3 spawnPos)
	{
        if(myList.Count > 0)
        {
			if(gameManager.player.myTrans.position.z > myList[0].transform.position.z + gameManager.maxDist)
			{
				tempSpawn = myList[0];
				myList.RemoveAt(0);
				tempSpawn.transform.position = spawnPos;

				if(tempSpawn.GetComponentInChildren<Animation>() != null)
				{
					tempSpawn.GetComponentInChildren<Animation>()["Spin"].time = 0;
				}

				myList.Add(tempSpawn);

                // Recycling a water object counts as placing this row's water, so ConstructLevel
                // does not add another one.
                if(myList == recWater)
                {
                    placedWater = true;
                }

                return true;
			}
        }

        return false;
	}

	/// <summary>
	/// Builds a random level of 50 generated rows between an all-grass start row and end row, and
	/// appends it to savedOptions.levels. Its pos is the list index, so the bag logic can find it.
	/// </summary>
	public void GenerateLevel()
	{
		Level tempLevel = new Level();
		tempLevel.name = "TestLevel" + savedOptions.levels.Count;
		tempLevel.difficulty = 1;
		tempLevel.pos = savedOptions.levels.Count;
        tempLevel.level = "G,G,G,G,G,G,G,";//Level start
		string nextTile = string.Empty;
        
        //Traps
        //F - Falling
        //S - Spinners
        string[] lastRow = new string[7];
        string[] curRow = new string[7];
        int lastSafeRoute = 0;
        spawnChances[0] = 0;
        int minTrapCreep = 0;

        // Each trap gets a weight from -2 to 26 (the int maximum is exclusive). The first three
        // weights that roll 20 or more disable their trap with -100; once three are disabled, the
        // rest roll -2 to 19.
        for(int i = 1;i < spawnChances.Length;i++)
        {
            if(minTrapCreep < 3)
            {
                spawnChances[i] = Random.Range(-2, 27);

                if(spawnChances[i] >= 20)
                {
                    spawnChances[i] = -100;
                    minTrapCreep++;
                }
            }
            else
            {
                spawnChances[i] = Random.Range(-2, 20);
            }
        }
        
		for(int i = 0; i < 50;i++)
		{
            // lastSafeRoute counts water tiles placed. At 20 it drops to -7, and since -7/5 is -1
            // in integer division, the water chance returns to its most watery setting for several
            // more rows.
            if(lastSafeRoute >= 20)
            {
                lastSafeRoute = -7;
            }

            // Random.Range(-2, n) returns -2 in 1 of n + 2 cases. So a chance value of 0 makes
            // half the tiles water, and 10 makes 1 in 12 water: the more water has been placed,
            // the rarer it gets.
            spawnChances[0] = Mathf.Clamp(lastSafeRoute/5, 0, 10);//Probability for a water tile
			for(int j = 0;j < 7;j++)
			{
                nextTile = Random.Range(-2, spawnChances[0]) == -2 ? "W" : "G";
                if(nextTile == "W")
                {
                    lastSafeRoute++;
                }
                
                curRow[j] = nextTile;
			}
            
            // CheckValidity edits curRow in place and returns it. lastRow is filled by copying
            // values, because curRow is the same array on every pass.
            curRow = CheckValidity(curRow, lastRow);

            for(int j = 0;j < 7;j++)
            {
                lastRow[j] = curRow[j];
            }

			// Each row is written as seven tokens, each followed by a comma, and ends with a
			// newline. ConstructLevel drops the newlines and splits on the commas.
			tempLevel.level += curRow[0] + "," + curRow[1] + "," + curRow[2] + "," + curRow[3] + "," + curRow[4] + "," + curRow[5] + "," + curRow[6] + ",\n";
		}

		tempLevel.level += "G,G,G,G,G,G,G,\n";
		savedOptions.levels.Add(tempLevel); 
	}

    /// <summary>
    /// Reshapes a random W/G row against the previous row. Rows with four or more water tiles
    /// become a full water row with a log spawner at one edge. The row after such a spawner gets a
    /// three-wide grass gap. Other rows have lone water and single grass tiles smoothed out, are
    /// forced to share a grass column with the previous row, and may receive a trap, gated by
    /// useTrap.
    /// </summary>
    string[] CheckValidity(string[] curRow, string[] lastRow)
    {
		// Counting starts at 1, so water > 4 means at least four of the seven tiles are water.
		int water = 1;
		for(int i = 0;i < curRow.Length;i++)
		{
            if(curRow[i] == "W")
            {
                water++;
            }
		}

        if(water > 4)
        {
            int contiguous = Random.Range(0, 3);
            
            if(contiguous < 3)
            {
                for(int i = 0;i < curRow.Length;i++)
                {
                    curRow[i] = "W";
                }
				
                // The spawner token is "MR", then contiguous + 1, "-", contiguous + 2, and a digit
                // from contiguous + 2 to contiguous + 4. Example: contiguous 1 gives "MR2-3" plus
                // a digit from 3 to 5, such as "MR2-34". FindTile reads the third character as the
                // log type and the two characters after the dash as the fire delay range.
                curRow[Random.Range(0, 2) == 0 ? 0 : 6] = "MR" + (contiguous + 1) + "-" + (contiguous + 2) + string.Empty +
                Random.Range(contiguous + 2, contiguous + 5);
                
            }
        }
        else
        {
			bool replaceWaterWithGrass = false;

			// lastRow starts full of nulls on the first row of a level, so the spawner check is
			// skipped there.
			if(lastRow[0] != string.Empty && lastRow[0] != null)
			{
				for(int i = 0;i < lastRow.Length;i++)
				{
					if(lastRow[i].Contains("M"))
					{
						replaceWaterWithGrass  = true;
						// The spawner entry in lastRow is turned into water so the shared-grass
						// check below treats that row as water.
						lastRow[i] = "W";
					}
				}
			}

			//If Contiguous Log was spawned last time around
			if(replaceWaterWithGrass)
			{
				// gap runs from 0 to 5. The grass block covers columns gap to gap + 2, and at gap
				// 5 only columns 5 and 6 exist, so the block is two wide at the right edge.
				int gap = Random.Range(0, 6);

				for(int i = 0; i < curRow.Length;i++)
				{
					if(i >= gap && i <= gap + 2)
					{
						curRow[i] = "G";
					}
					else
					{
						curRow[i] = Random.Range(0, 3) == 0 ? "W" : "G";
					}
				}
			}
			else
			{
				//Cross check for any lone water tiles
				for(int i = 0;i < 7;i++)
				{
					if(curRow[i] == "W")
					{
						//As long as it ISN'T water on last row, and this current tile ISN'T on the side and a neighbouring tile IS water, then this
						//column becomes grass
						if(lastRow[i] != "W" && i > 0 && i < 6)
						{
							if(curRow[i - 1] == "W" || curRow[i + 1] == "W" || lastRow[i - 1] == "W" || lastRow[i + 1] == "W")
							{
								curRow[i] = "G";
							}
						}

					}
					else if(i <= 1)
					{
                        // At column 0, a grass tile takes the value of its right neighbours when
                        // columns 1 and 2 match. Example: G,W,W,... becomes W,W,W,.... At column
                        // 1, column 0 must also match column 2.
                        if(curRow[i + 1] == curRow[i + 2])
                        {
                            if(i >= 1)
                            {
                                if(curRow[i - 1] == curRow[i + 1])
                                {
                                    curRow[i] = curRow[i + 1];
                                }
                            }
                            else
                            {
                                curRow[i] = curRow[i + 1];
                            }
                        }
					}
					else if(i >= 5)
                    {
                        // At column 6, the tile copies column 5 when columns 4 and 5 match, so
                        // ...,W,W,G becomes ...,W,W,W. Column 5 also needs columns 4 and 6 to
                        // agree.
                        if(curRow[i - 1] == curRow[i - 2])
                        {
                            if(i <= 5)
                            {
                                if(curRow[i - 1] == curRow[i + 1])
                                {
                                    curRow[i] = curRow[i - 1];
                                }
                            }
                            else
                            {
                                curRow[i] = curRow[i - 1];
                            }
                        }
					}
					else
					{
						//This checks if there's a single grass tile in between two of the same tile. There's always a chance
						//the tile will be the same as its neighbors
						if(curRow[i - 1] == curRow[i - 2] || curRow[i + 1] == curRow[i + 2] && curRow[i - 1] == curRow[i + 1])
						{
							curRow[i] = curRow[i - 1];
						}
					}
				}

				//If there are more than 3 water tiles, get rid of any extra water tiles from last row or replace with grass
				water = 1;
				for(int i = 0;i < 7;i++)
				{
					if(curRow[i] == "W")
					{
						water++;
					}

					if(lastRow[i] == "W")
					{
						water++;
					}
				}

				if(water <= 5)
				{
					for(int i = 0;i < 7;i++)
					{
						if(curRow[i] == "W")
						{
							//This will replace unnecessary previous row water tiles if the current water tile and grass tile next to it
							//are surrounded by grass
							if(i == 0 && curRow[i + 1] == lastRow[i] && lastRow[i] == lastRow[i + 1])
							{
								curRow[i] = "G";
							}

							if(i == 6 && curRow[i - 1] == lastRow[i] && lastRow[i] == lastRow[i - 1])
							{
								curRow[i] = "G";
							}
						}
					}
				}
			}



            //Check that cross section of lastRow and curRow and check for isolated grass tiles
            //Can't just copy onto curRow as curRow is needed for further processing
            List<int> needToClear = new List<int>();
			// Stops at the first column with grass in both rows and clears the list. If no such
			// column exists, every column that was grass in the last row is collected and forced
			// to grass, so the player always has a straight step forward.
			for(int i = 0;i < 7;i++)
			{
                if(lastRow[i] == "G")
                {
                    if(curRow[i] == "G") //Both tiles are Grass
                    {
                        needToClear.Clear();
                        break;
                    }
                    else
                    {
                        //Bottom tile is grass, but current tile is water
                        needToClear.Add(i);
                    }
                }
			}

            //Force common grass tiles on if needToClear Exists
            if(needToClear.Count > 0)
            {
                for(int i = 0;i < needToClear.Count;i++)
                {
                    curRow[needToClear[i]] = "G";
                    Debug.LogError("Saved the world.");
                }
            }

            if(!replaceWaterWithGrass && useTrap < 1)
			{
                int trapPerpetrated = ChooseTrap();

				if(trapPerpetrated > 0)
				{
					// The cooldown grows by 1 (the int maximum 2 is exclusive) plus 0 or 1.
					// Spinners add 2 more and enemies 3. Example: a spinner from a cooldown of 0
					// gives 3, which the decrement below turns into 2, blocking traps for the next
					// two mixed rows.
					useTrap += Random.Range(1, 2);
					useTrap += Random.Range(0, 2);
					int spinNum = 0;
					List<int> escapePosition = new List<int>();
					List<int> obstaclePosition = new List<int>();
					for(int i = 0;i < curRow.Length;i++)
					{
						if(curRow[i] == "W")
						{
							obstaclePosition.Add(i);
						}
						else
						{
							escapePosition.Add(i);
						}
					}

                    if(trapPerpetrated == 2)
					{
						spinNum = Random.Range(1, 3);
						
						int curSpin = Random.Range(0, 7);

						curRow[curSpin] = Random.Range(0, 4) == 0 ? "S" : "S2";//Prefabs[13] == "S" and Prefabs[14] == "S2"

						if(spinNum == 2)
						{
							// A second spinner is mirrored across the row: column c pairs with
							// column 6 - c, and the middle column 3 maps onto itself.
							curRow[7 - curSpin - 1] = Random.Range(0, 4) == 0 ? "S" : "S2";
						}

						useTrap += 2;
					}
					else if(trapPerpetrated == 3)
					{
						for(int i = 0;i < 7;i++)
						{
					        // Each grass column independently has a one-in-two chance of becoming
					        // a falling tile.
					        if(escapePosition.Contains(i) && Random.Range(0, 2) == 0)
                            {
                                curRow[i] = "F";
							}
						}
					}
					else if(trapPerpetrated == 4)
					{
						// Launcher tokens are "L-" plus a digit from 2 to 4. FindTile reads the
						// single digit after the dash as both bounds of the fire delay.
						curRow[Random.Range(0, 2) == 0 ? 0 : 6] = "L-" + Random.Range(2, 5);
					}
					else if(trapPerpetrated == 5)
                    {
                        // The enemy stands on one of the listed escape (non-water) columns.
                        curRow[escapePosition[Random.Range(0, escapePosition.Count)]] = Random.Range(0, 2) == 0 ? "E3" : "E2";
                        useTrap += 3;
                    }
				}
			}

			useTrap--;
        }

        return curRow;
    }

    /// <summary>
    /// Picks the enabled trap with the lowest weight from index 2 on, taking the earliest index on
    /// a tie. Weights of 20 or more are reset to 0 during the scan. The chosen weight then changes
    /// by -2 to 4, so a trap that was just used is likely to lose its place to another. Example:
    /// weights 5, 3, 12, 8 at indexes 2 to 5 choose 3, the falling tiles.
    /// </summary>
    int ChooseTrap()
    {
        int chosenTrap = 0;
        int lowestChance = 100;
		for(int i = 2;i < spawnChances.Length;i++)
		{
            //SpawnChances[0] == Water Chance, so exclude it
			if(spawnChances[i] > -100)
			{
                if(spawnChances[i] < lowestChance)
                {
                    lowestChance = spawnChances[i];
                    chosenTrap = i;
                }
                
                if(spawnChances[i] >= 20)
				{
					spawnChances[i] = 0;
				}
			}
		}
        
        // If every trap from index 2 on is disabled, chosenTrap stays 0, the water chance slot
        // receives this change, and 0 means no trap.
        spawnChances[chosenTrap] += Random.Range(-2, 5);

        return chosenTrap;
    }

	/// <summary>
	/// Scans the comma-separated tokens in order and places one tile per token. Water is placed
	/// once per row as a single object at x = 3, ground and spinner tiles come from their pools,
	/// and anything else is instantiated. row wraps every seven tokens, which advances col. A token
	/// that FindTile cannot resolve gets the prefabs[10] placeholder but still uses up its cell.
	/// </summary>
	public void ConstructLevel(string level)
	{
        level = level.Replace("\n", string.Empty);//Makes the code ignore the end of line character

        eachChar = 0;
		while(eachChar < level.Length)
		{
			endChar = 0;
			nextComma = 1;

			// The comma is searched for within the next nine characters, so a token can be at most
			// nine characters long. If no comma is found, endChar stays 0 and the scan moves on by
			// one character without placing anything.
			while(nextComma < 10)
			{
				if(eachChar + nextComma < level.Length)
				{
					if(level[eachChar + nextComma].ToString() == ",")
					{
						endChar = eachChar + nextComma;
						break;
					}
				}

				nextComma++;
			}

			if(endChar > 0)
			{
                // Tokens are lowercased, so every FindTile and keys comparison works on lowercase
                // text.
                prefabTile = FindTile(level.Substring(eachChar, endChar - eachChar).ToLower());

				spawnedTile = null;

				//Only swimmable tile currently implemented is "W"
				if(prefabTile != null)
				{
					if(prefabTile == prefabs[2] && !placedWater)
					{
						if(!RecycleObject(recWater, new Vector3(3, prefabs[2].transform.position.y, col) + offset))
						{
                            SpawnParentObj(prefabTile, new Vector3(3, prefabs[2].transform.position.y, col) + offset, prefabs[2].transform.rotation, 
                                           gameManager.holders[1].transform);
							placedWater = true;
						}
					}
					else if(prefabTile != prefabs[2])
					{
						if(prefabTile == prefabs[0])
						{
                            if(!RecycleObject(recGround, new Vector3(row, prefabTile.transform.position.y, col) + offset))
                            {
                                spawnedTile = Instantiate(prefabTile, new Vector3(row, prefabTile.transform.position.y, col) + offset, prefabTile.transform.rotation);
                                recGround.Add(spawnedTile);
                            }
						}
                        else if(prefabTile == prefabs[1])
                        {
                            if(!RecycleObject(recDarkGround, new Vector3(row, prefabTile.transform.position.y, col) + offset))
                            {
                                spawnedTile = Instantiate(prefabTile, new Vector3(row, prefabTile.transform.position.y, col) + offset, prefabTile.transform.rotation);
                                recDarkGround.Add(spawnedTile);
                            }
                        }
						else if(prefabTile == prefabs[4])
						{
                            if(!RecycleObject(recSpinner, new Vector3(row, prefabTile.transform.position.y, col) + offset))
                            {
                                spawnedTile = Instantiate(prefabTile, new Vector3(row, prefabTile.transform.position.y, col) + offset, prefabTile.transform.rotation);
                                recSpinner.Add(spawnedTile);
                            }
						}
						else if(prefabTile == prefabs[5])
						{
                            if(!RecycleObject(recSpinnerSingle, new Vector3(row, prefabTile.transform.position.y, col) + offset))
                            {
                                spawnedTile = Instantiate(prefabTile, new Vector3(row, prefabTile.transform.position.y, col) + offset, prefabTile.transform.rotation);
                                recSpinnerSingle.Add(spawnedTile);
                            }
						}
						else
						{
							spawnedTile = Instantiate(prefabTile, new Vector3(row, prefabTile.transform.position.y, col) + offset, prefabTile.transform.rotation);
						}

						if(spawnedTile != null)
						{
							//Fix up the DestroyTimer Manager to work for each level
							if(spawnedTile.tag == "Hazard" && spawnedTile.name.Contains("Flip"))
							{
								if(spawnedTile.transform.GetComponentInChildren<Flipper>() != null)
								{
									spawnedTile.transform.GetComponentInChildren<Flipper>().gameManager = gameManager;
								}
							}
							else if(spawnedTile.transform.GetComponentInChildren<DestroyTimer>() != null)
							{
								spawnedTile.transform.GetComponentInChildren<DestroyTimer>().gameManager = gameManager;
							}
							else if(spawnedTile.transform.GetComponentInChildren<Crumbler>() != null)
							{
								spawnedTile.transform.GetComponentInChildren<Crumbler>().gameManager = gameManager;	
							}

							// Layer 4 is Unity's built-in Water layer. Objects on it go into the
							// hazard holder, and a row water object is added under them if this
							// row has none yet.
							if(spawnedTile.layer == 4)
							{
								spawnedTile.transform.SetParent(gameManager.holders[2].transform);

								if(!placedWater)
								{
                                    SpawnParentObj(prefabs[2], new Vector3(3, prefabs[2].transform.position.y, col) + offset, prefabs[2].transform.rotation, 
                                                   gameManager.holders[2].transform);
									placedWater = true;
								}
							}
							else//"Level" Obstacles
							{
								spawnedTile.transform.SetParent(gameManager.holders[1].transform);
							}
						}
					}

					eachChar = endChar;
					row++;

					if(row % 7 == 0)
					{
						row = 0;
						col++;

                        placedWater = false;
					}
				}
				else//If something goes wrong in construction or just a placeholder replacement
				{
                    Instantiate(prefabs[10], new Vector3(row, prefabs[10].transform.position.y, col) + offset, prefabs[10].transform.rotation);

					eachChar = endChar;
					row++;

					if(row % 7 == 0)
					{
						row = 0;
						col++;

                        placedWater = false;
					}
				}
			}

			eachChar++;
		}
	}

	/// <summary>
	/// Turns one lowercase token into the ground prefab to place, and spawns any extra object the
	/// token carries. The checks run in this order: path waypoints ("@" or "#"), "p" (adds a
	/// prefabs[9] object over ground), launchers ("l"), movers ("-", "e" or "m"), plain water
	/// ("w"), and finally a keys lookup. Because of this order, a token such as "l-3" is read as a
	/// launcher before its dash can mark it as a mover.
	/// </summary>
	public GameObject FindTile(string tile)
	{
        //Reset checks
        isMover = false;
        isPath = false;

        int i = 0;
		returnObj = null;

		//Identify if the tile has a path with it
        if(tile.Contains("@") || tile.Contains("#"))
        {
            isPath = true;
        }
		else if(tile.Contains("p"))
		{
            SpawnParentObj(prefabs[9], new Vector3(row, prefabs[9].transform.position.y, col) + offset, prefabs[9].transform.rotation, gameManager.holders[4].transform);

			return tile.Contains("w") ? prefabs[0] : ReturnStaggerGrass(col);
		}
		else if(tile.Contains("l"))
		{
			// Columns 0 to 2 take the first launcher variant and columns 3 to 6 the second, so the
			// launcher faces into the course.
			returnObj = row < 3 ? launchers[0] : launchers[1];
            spawnedTile = Instantiate(returnObj, new Vector3(row, returnObj.transform.position.y, col) + offset, returnObj.transform.rotation);
            myLauncher = spawnedTile.GetComponent<FireProjectile>();
            
			if(tile.Length > 1)//This tile must have a "firing range", using a format of LX-Y not LX
			{
				// Everything after the first two characters is the range. Example: "l-3" gives
				// "3", so both fire delay bounds are 3 and initDelay is 3 / 9 × 10 ≈ 3.33; "l-35"
				// would give 3 and 5.
				myRange = tile.Substring(2, tile.Length - 2);

                myLauncher.fireDelay.x = int.Parse(myRange[0].ToString());
                myLauncher.fireDelay.y = myRange.Length > 1 ? int.Parse(myRange[1].ToString()) : int.Parse(myRange[0].ToString());//Check for single digits
			}

            //Stagger when they start firing
			myLauncher.initDelay = myLauncher.fireDelay.x / 9f * 10;
            spawnedTile.transform.SetParent(gameManager.holders[1].transform);
			myLauncher.gameManager = gameManager;
			StartCoroutine(myLauncher.Activate());
			return ReturnStaggerGrass(col);
		}
        //Checks
		else if(tile.Contains("-") || tile.Contains("e") || tile.Contains("m"))
        {
            isMover = true;
        }
		else if(tile.Contains("w") || tile == "\n" || tile == null)
		{
			return tile.Contains("w") ? prefabs[2] : null;
		}
            
		//Non Mover Tiles
		if(!isMover && !isPath)
		{
			for(i = 0;i < keys.Length;i++)
			{
				if(tile == keys[i])
				{
					return i == 0 ? ReturnStaggerGrass(col) : prefabs[i];
				}
			}
		}
		else
		{
			//Level Movers
			if(isMover)
			{
				if(tile.Contains("e"))
				{
					// The digit after "e" picks the enemy, counting from 1: "e3" spawns
					// enemies[2].
					returnObj = enemies[int.Parse(tile[1].ToString()) - 1];
				}
				else if(tile.Contains("mr"))
				{
					returnObj = row < 3 ? launchers[2] : launchers[3];
                    contMovers.Add(col);
				}
				else if(tile.Contains("m"))
				{
					// The digit after "m" is offset by 5 into logs: "m2" spawns logs[7].
					returnObj = logs[int.Parse(tile[1].ToString()) + 5];
				}
				
                if(returnObj != null)
                {
                    foundMover = false; 
                    spawnedTile = Instantiate(returnObj, new Vector3(row, returnObj.transform.position.y, col) + offset, returnObj.transform.rotation);
                    
                    if(spawnedTile.tag == "Enemy")
                    {
                        spawnedTile.GetComponent<Unit>().gameManager = gameManager;
                        spawnedTile.GetComponent<Unit>().enabled = true;
                        spawnedTile.GetComponent<Death>().gameManager = gameManager;
                    }

                    if(tile.Contains("mr"))
                    {
                        // For "mr2-34", characters from index 4 give "34", so the fire delay runs
                        // from 3 to 4, and the digit at index 2 picks the projectile log: logs[1]
                        // on the left side, logs[4] on the right.
                        myRange = tile.Substring(4, tile.Length - 4);

                        myLauncher = spawnedTile.GetComponent<FireProjectile>();
                        myLauncher.fireDelay.x = int.Parse(myRange[0].ToString());
                        myLauncher.fireDelay.y = myRange.Length > 1 ? int.Parse(myRange[1].ToString()) : int.Parse(myRange[0].ToString());//Check for single digits
                        myLauncher.proj = row < 3 ? logs[int.Parse(tile[2].ToString()) - 1] : logs[int.Parse(tile[2].ToString()) + 2];
                        myLauncher.gameManager = gameManager;
                        StartCoroutine(myLauncher.Activate());
                        
                        //Just for my OCD, spawn in one projectile off screen
                        if(gameManager.isPlayerClose(col, 0))
                        {
                            GameObject tempLog = Instantiate(row < 3 ? logs[int.Parse(tile[2].ToString()) - 1] : logs[int.Parse(tile[2].ToString()) + 2], 
                                                             new Vector3(row < 3 ? 2f + offset.x : 5f + offset.x, returnObj.transform.position.y, col), 
                                                             Quaternion.Euler(0, spawnedTile.transform.rotation.eulerAngles.y, 0));
                            tempLog.transform.SetParent(gameManager.holders[2].transform);//Let the log get destroyed
                            tempLog.GetComponent<Mover>().gameManager = gameManager;//New way of forcing instance of gameManager
                        }
                    }
                    else if(tile.IndexOf("-") > 0)//Check if the tile has special movement
                    {
                        // The number after the dash is the identity shared with "@"/"#" path
                        // tokens. Example: "e3-5" links this enemy to tokens such as "@5-1".
                        int specialIdent = int.Parse(tile.Substring(tile.IndexOf("-") + 1, tile.Length - (tile.IndexOf("-") + 1)));

                        for(i = 0;i < specialMovers.Count;i++)
                        {
                            if(specialMovers[i].identity == specialIdent)
                            {
                                foundMover = true;

                                specialMovers[i].mover = spawnedTile;//Store the mover

                                if(spawnedTile.GetComponent<AIController>() != null)
                                {
                                    // An AI-controlled mover's own cell is waypoint 0. moves
                                    // always holds at least one entry here, because path tokens
                                    // pad the list from index 0.
                                    specialMovers[i].moves[0] = new Vector2(row, col);
                                }

                                break;
                            }
                        }

                        if(!foundMover)
                        {
                            //Create new mover
                            newMover = new SpecialMover();
                            newMover.identity = specialIdent;
                            newMover.mover = spawnedTile;

                            if(spawnedTile.GetComponent<AIController>() != null)
                            {
                                newMover.moves.Add(new Vector2(row, col));
                            }

                            specialMovers.Add(newMover);
                        }
                    }

                    // Log movers and spawners ride on water, so they go under the hazard holder
                    // and the cell gets water. Enemies go under holders[0] and stand on grass.
                    if(tile.Contains("m"))
                    {
                        spawnedTile.transform.SetParent(gameManager.holders[2].transform);

                        if(spawnedTile.tag == "Mover")
                        {
                            spawnedTile.GetComponent<Mover>().gameManager = gameManager;
                        }

                        return prefabs[2];
                    }
                    else
                    {
                        spawnedTile.transform.SetParent(gameManager.holders[0].transform);//Set holder to this parent
                        return ReturnStaggerGrass(col);
                    }
                }
                else
                {
                    return null;
                }
			}
			else if(isPath)
			{
                // Path tokens have the form "@id-k" or "#id-k". Example: "@2-3" sets waypoint 3 of
                // identity 2 to this cell, first padding moves to length 4 with zero vectors.
                firstIndex = tile.Contains("@") ? tile.IndexOf("@") + 1 : tile.IndexOf("#") + 1;
                myIdentity = int.Parse(tile.Substring(firstIndex, tile.IndexOf("-") - firstIndex));
				myNum = int.Parse(tile.Substring(tile.IndexOf("-") + 1, tile.Length - (tile.IndexOf("-") + 1)));
				foundMover = false;

				for(i = 0;i < specialMovers.Count;i++)
				{
					if(specialMovers[i].identity == myIdentity)
					{
						foundMover = true;

                        while(specialMovers[i].moves.Count < myNum + 1)
                        {
                            specialMovers[i].moves.Add(Vector3.zero);
                        }

						specialMovers[i].moves[myNum] = new Vector2(row, col);

						break;
					}
				}
                
                //Create New Mover
                if(!foundMover)
				{
					newMover = new SpecialMover();
					newMover.identity = myIdentity;

                    while(newMover.moves.Count < myNum + 1)
                    {
                        newMover.moves.Add(Vector3.zero);
                    }

					newMover.moves[myNum] = new Vector2(row, col);

					specialMovers.Add(newMover);
				}

				//Make base layer of that tile either water or grass. Don't need grass since I can just move the tile up to where normal ground level starts
                //But to keep things the same, grass tiles will be registered as a normal grass tile on whichever column it's on
                if(tile.Contains("#"))
                {
                    // "#" waypoints lie on water and "@" waypoints on grass.
                    return prefabs[2];
                }
                else
                {
                    return ReturnStaggerGrass(col);
                }
            }
		}

		return null;
	}

    /// <summary>
    /// Converts each mover's waypoints into movement lists. An enemy gets unit steps from waypoint
    /// 0 through each waypoint and back to 0, moving along x before z. A log mover gets one
    /// displacement per waypoint, measured from its spawn position, with waypoint 0 unused.
    /// </summary>
    public void SetSpecialMovers()
    {
        curPos = Vector2.zero;
        breakFree = false;
        for(int i = 0;i < specialMovers.Count;i++)
        {
            moverList.Clear();
            breakFree = false;

            if(specialMovers[i].moves.Count > 0)
            {
                curPos = specialMovers[i].moves[0];

                if(specialMovers[i].mover != null)
                {
                    if(specialMovers[i].mover.tag == "Enemy")
                    {
                        // When j reaches Count it wraps to 0 so the path closes back at the start,
                        // and breakFree ends the loop after that leg. Example: waypoints (1,10),
                        // (3,10), (3,12) give right, right, up, up, left, left, down, down.
                        for(int j = 1;j < specialMovers[i].moves.Count + 1;j++)//j=1, since we don't need to go anywhere on the first move, but need the loop length
                        {
                            if(j == specialMovers[i].moves.Count)
                            {
                                j = 0;
                                breakFree = true;
                            }

                            // Waypoints lie on whole grid cells, so a distance of 0.5 only stops
                            // the stepping once the target is reached exactly.
                            while(Vector2.Distance(curPos, specialMovers[i].moves[j]) > 0.5f)//Maximum is ~0.71f
                            {
                                if(specialMovers[i].moves[j].x > curPos.x)
                                {
                                    moverList.Add(Vector2.right);
                                }
                                else if(specialMovers[i].moves[j].x < curPos.x)
                                {
                                    moverList.Add(Vector2.left);
                                }
                                else if(specialMovers[i].moves[j].y > curPos.y)
                                {
                                    moverList.Add(Vector2.up);
                                }
                                else if(specialMovers[i].moves[j].y < curPos.y)
                                {
                                    moverList.Add(Vector2.down);
                                }

                                curPos += moverList[moverList.Count - 1];
                            }

                            if(breakFree)
                            {
                                break;
                            }
                        }
                        
                        if(moverList.Count > 0)
                        {
                            specialMovers[i].mover.GetComponent<AIController>().moveDirs = moverList.ToArray();
                        }
                    }
                    else if(specialMovers[i].mover.tag == "Mover")
                    {
                        // The spawn position includes offset, while waypoints do not, so offset is
                        // subtracted before taking the first difference. After that, each
                        // difference is simply moves[j] - moves[j - 1].
                        curPos = new Vector2(specialMovers[i].mover.transform.position.x, specialMovers[i].mover.transform.position.z);

                        for(int j = 1;j < specialMovers[i].moves.Count + 1;j++)
                        {
                            if(j == specialMovers[i].moves.Count)
                            {
                                break;
                            }

                            moverList.Add(specialMovers[i].moves[j] - (curPos - new Vector2(offset.x, offset.z)));
                            curPos = specialMovers[i].moves[j] + new Vector2(offset.x, offset.z);
                        }

                        if(moverList.Count > 0)
                        {
                            specialMovers[i].mover.GetComponent<Mover>().moveDirs = moverList.ToArray();
                            specialMovers[i].mover.GetComponent<Mover>().originPos = specialMovers[i].mover.transform.position;
                        }
                    }
                }
            }
        }
    }
    #endregion
    
    #region BGStuffs
    /// <summary>
    /// Decorates built rows from startCol (one row earlier when above 0) up to col. Each of the
    /// seven cells gets a raycast from above. Holes get edge pieces toward neighbouring walkable
    /// ground. Edge columns get scenery. Unwalkable cells get borders and a rock shape, and plain
    /// cells may get a coin or a doodad. With delay it waits 0.115 s per row so an appended level
    /// is dressed over time.
    /// </summary>
    public IEnumerator AddBG(int startCol, bool delay)
	{
        Quaternion rot = Quaternion.identity;
        bool halfwayCheck = false;
        
        gameManager.holders[2].SetActive(false); //hazard can affect ground for a single frame 

        if(startCol > 0)
        {
            startCol--;
        }
                
        for(int i = startCol;i < col;i++)
		{
            // Once the last coin is 5 to 11 rows behind, the next plain cell row is marked to
            // receive a coin.
            if(randomCoins && lastCoinCol < i - Random.Range(5, 12))
            {
                coinCol = true;
            }

			for(int j = 0;j < 7;j++)
			{
                if(!Physics.Raycast(new Vector3(offset.x + j, gameManager.baseHeight + 2.5f, i), -Vector3.up, out checkBG, 5f, groundLayer))
                {
                    // Sides are matched to neighbours: ground behind (z - 1) gets groundSides[1],
                    // ahead gets [0], left gets [2], right gets [3]. The unwalkable-cell branch
                    // below uses the same mapping.
                    if(CheckSpace(new Vector3(offset.x + j, gameManager.baseHeight + 2.5f, i - 1), true, false))
                    {
                        SpawnParentObj(groundSides[1], new Vector3(offset.x + j, gameManager.baseHeight, i), Quaternion.identity, gameManager.holders[5].transform);
                    }

                    if(CheckSpace(new Vector3(offset.x + j, gameManager.baseHeight + 2.5f, i + 1), true, false))
                    {
                        SpawnParentObj(groundSides[0], new Vector3(offset.x + j, gameManager.baseHeight, i), Quaternion.identity, gameManager.holders[5].transform);
                    }

                    if(CheckSpace(new Vector3(offset.x - 1f + j, gameManager.baseHeight + 2.5f, i), true, false))
                    {
                        SpawnParentObj(groundSides[2], new Vector3(offset.x + j, gameManager.baseHeight, i), Quaternion.identity, gameManager.holders[5].transform);
                    }

                    if(CheckSpace(new Vector3(offset.x + 1f + j, gameManager.baseHeight + 2.5f, i), true, false))
                    {
                        SpawnParentObj(groundSides[3], new Vector3(offset.x + j, gameManager.baseHeight, i), Quaternion.identity, gameManager.holders[5].transform);
                    }

                    if(j == 0 || j == 6)
                    {
                        rot = j == 6 ? Quaternion.Euler(0, 180, 0) : Quaternion.identity;
                        // mod.x is the z step whose ground adds BGEnv[4] and mod.y the step that
                        // adds BGEnv[5]; the right edge swaps them, because that scenery is turned
                        // 180 degrees.
                        Vector2 mod = new Vector2(-1, 1);

                        if(j == 6)
                        {
                            mod = new Vector2(1, -1);
                        }

                        SpawnParentObj(BGEnv[3], new Vector3(offset.x + j, gameManager.baseHeight, i), rot, gameManager.holders[5].transform);

                        if(CheckSpace(new Vector3(offset.x + j, gameManager.baseHeight + 2.5f, i + mod.x), false, false))
                        {
                            // The piece is skipped only when both this row and the neighbouring
                            // row hold continuous mover spawners.
                            if(!contMovers.Contains(i) || (contMovers.Contains(i) && !contMovers.Contains(i + Mathf.RoundToInt(mod.x))))
                            {
                                SpawnParentObj(BGEnv[4], new Vector3(offset.x + j, gameManager.baseHeight, i), rot, gameManager.holders[5].transform);
                            }
                        }

                        if(CheckSpace(new Vector3(offset.x + j, gameManager.baseHeight + 2.5f, i + mod.y), false, false))
                        {
                            if(!contMovers.Contains(i) || (contMovers.Contains(i) && !contMovers.Contains(i + Mathf.RoundToInt(mod.y))))
                            {
                                SpawnParentObj(BGEnv[5], new Vector3(offset.x + j, gameManager.baseHeight, i), rot, gameManager.holders[5].transform);
                            }
                        }
                    }
                }
                else
                {
                    if(j == 0 || j == 6)//Go for a nice stagger
                    {
                        rot = j == 6 ? Quaternion.Euler(0, 180, 0) : Quaternion.identity;
                        int mod = j == 6 ? -1 : 1;

                        if(contMovers.Contains(i) && (checkBG.collider.tag == "ObstacleUnwalkable" || 
                                            checkBG.collider.tag == "UnWalkable"))
                        {
                            lastBG = 3;
                        }
                        else
                        {
                            // j - mod is one cell outside the board (x offset − 1 on the left,
                            // offset + 7 on the right), so ground there forces scenery index 0.
                            if(Physics.Raycast(new Vector3(offset.x + j - mod, gameManager.baseHeight + 2.5f, i), -Vector3.up, 5f, groundLayer))
                            {
                                lastBG = 0;
                            }
                            else
                            {
                                // The random choice never gives index 1 twice in a row: after 1 it
                                // picks 0 or 2, after 2 or more it picks 0 or 1, and after 0 any
                                // of 0 to 2.
                                if(lastBG > 1)
                                {
                                    lastBG = Random.Range(0, 2);
                                }
                                else if(lastBG == 1)
                                {
                                    lastBG = Random.Range(0, 2);

                                    if(lastBG == 1)
                                    {
                                        lastBG = 2;
                                    }
                                }
                                else
                                {
                                    lastBG = Random.Range(0, 3);
                                }
                            }
                        }

                        // Integer division drops below 2 once the row is more than halfway through
                        // the range. Example: with startCol 10 and col 60, 50 / 26 = 1 first
                        // happens at i = 36, whose left edge cell gets scenery index 7.
                        // halfwayCheck stops a second one in this call.
                        if(i > 0 && !halfwayCheck && col - startCol > 0 && (i - startCol) > 0 && (col - startCol)/(i - startCol) < 2)
                        {
                            halfwayCheck = true;
                            lastBG = 7; //Big Tree
                        }

                        tempSpawn = Instantiate(BGEnv[lastBG], new Vector3(offset.x + j, gameManager.baseHeight + BGEnv[lastBG].transform.position.y, 
                                                                           i), rot);
                        tempSpawn.transform.SetParent(gameManager.holders[5].transform);

                        if(lastBG < 3)
                        {
                            recBG.Add(tempSpawn);
                        }
                    }
                    
                    if(checkBG.collider.tag == "ObstacleUnwalkable" || checkBG.collider.tag == "UnWalkable")
                    {
                        checkDir[0] = CheckSpace(new Vector3(offset.x + j, gameManager.baseHeight + 2.5f, i + 1), false, true);
                        checkDir[1] = CheckSpace(new Vector3(offset.x + j, gameManager.baseHeight + 2.5f, i - 1), false, true);
                        checkDir[2] = CheckSpace(new Vector3(offset.x + 1f + j, gameManager.baseHeight + 2.5f, i), false, true);
                        checkDir[3] = CheckSpace(new Vector3(offset.x - 1f + j, gameManager.baseHeight + 2.5f, i), false, true);

                        // Borders and BGEnv[6] are only added when at least one of the four
                        // neighbours has no ground; a cell surrounded by ground gets staggered
                        // grass underneath instead.
                        if(!checkDir[0] || !checkDir[1] || !checkDir[2] || !checkDir[3])
                        {
                            if(checkDir[0])
                            {
                                SpawnParentObj(groundSides[0], new Vector3(offset.x + j, gameManager.baseHeight, i), Quaternion.identity, gameManager.holders[5].transform);
                            }

                            if(checkDir[1])
                            {
                                SpawnParentObj(groundSides[1], new Vector3(offset.x + j, gameManager.baseHeight, i), Quaternion.identity, gameManager.holders[5].transform);
                            }

                            if(checkDir[2])
                            {
                                SpawnParentObj(groundSides[3], new Vector3(offset.x + j, gameManager.baseHeight, i), Quaternion.identity, gameManager.holders[5].transform);
                            }

                            if(checkDir[3])
                            {
                                SpawnParentObj(groundSides[2], new Vector3(offset.x + j, gameManager.baseHeight, i), Quaternion.identity, gameManager.holders[5].transform);
                            }

                            SpawnParentObj(BGEnv[6], new Vector3(offset.x + j, gameManager.baseHeight + BGEnv[6].transform.position.y, i),
                                           BGEnv[6].transform.rotation, gameManager.holders[5].transform);
                        }
                        else
                        {
                            SpawnParentObj(ReturnStaggerGrass(i), new Vector3(offset.x + j, gameManager.baseHeight, i), 
                                prefabs[0].transform.rotation, gameManager.holders[5].transform);
                        }

                        if(checkBG.collider.tag == "ObstacleUnwalkable")
                        {
                            FixRock(new Vector3(offset.x + j, (gameManager.baseHeight + 2.5f), i), checkBG.collider.gameObject);
                        }
                    }
                    else if(coinCol)
                    {
                        // Random.Range(j, 5) equals j with chance 1/(5 - j), and at column 4 it is
                        // always 4, so a marked row gets its coin by column 4 unless no plain cell
                        // is reached before then.
                        if(j == Random.Range(j, 5))
                        {
                            coinCol = false;
                            lastCoinCol = i;
                            SpawnParentObj(prefabs[9], new Vector3(j, prefabs[9].transform.position.y, i) + offset, prefabs[9].transform.rotation,
                                           gameManager.holders[4].transform);
                        }
                    }
                    else if(checkBG.collider.GetComponent<Flipper>() == null) //Not on a flipper
                    {
                        // Only rolls below doodads.Length (out of 50) add a doodad. A pooled
                        // doodad is recycled first, and a new one is instantiated only if it
                        // differs from the last type placed.
                        int randDoodad = Random.Range(0, 50);

                        if(randDoodad < doodads.Length && !RecycleObject(recDoodads, new Vector3(j, 0.4f, i) + offset))
                        {
                            if(randDoodad != lastDoodad)
                            {
                                spawnedTile = Instantiate(doodads[randDoodad], new Vector3(j + doodads[randDoodad].transform.position.x, 
                                    doodads[randDoodad].transform.position.y, i + doodads[randDoodad].transform.position.z) + offset, doodads[randDoodad].transform.rotation);
                                spawnedTile.transform.SetParent(gameManager.holders[5].transform);
                                recDoodads.Add(spawnedTile);
                                lastDoodad = randDoodad;
                            }
                        }
                    }
                }
					
                spawnedTile = null;
			}

            if(delay)
            {
                yield return new WaitForSeconds(0.115f);
            }
		}
                
        // The hazard holder is re-enabled, and its children are copied to a list before moving
        // them to holders[3], because reparenting while enumerating the Transform would change the
        // child list being walked.
        gameManager.holders[2].SetActive(true);
        childList.Clear();
        foreach(Transform child in gameManager.holders[2].transform)
        {
            childList.Add(child.gameObject);
        }       
        
        foreach(GameObject child in childList)
        {
            child.transform.SetParent(gameManager.holders[3].transform);
        }
	}

	/// <summary>
	/// Ground, dark ground and water clones are also added to their pools here, so RecycleObject
	/// can later reuse them.
	/// </summary>
	public void SpawnParentObj(GameObject obj, Vector3 pos, Quaternion rot, Transform parent)
	{
		tempSpawn = Instantiate(obj, pos, rot);
		tempSpawn.transform.SetParent(parent);
                       
        if(obj == prefabs[0])
        {
            recGround.Add(tempSpawn);
        }
        else if(obj == prefabs[1])
        {
            recDarkGround.Add(tempSpawn);
        }
        else if(obj == prefabs[2])
        {
            recWater.Add(tempSpawn);
        }
	}
    #endregion
    
#region Rock Formations
    /// <summary>
    /// Picks a rock mesh and rotation from which of the four neighbouring cells also hold rocks.
    /// Four neighbours use rocks[5]. Three use rocks[4], rotated by which side is open. Two use
    /// rocks[2] for a straight run or rocks[3] for a corner. One uses rocks[1], turned toward the
    /// neighbour, and none uses rocks[0].
    /// </summary>
    public void FixRock(Vector3 rockPos, GameObject rock)
    {
        rockDir[0] = CheckRock(rockPos + Vector3.forward);
        rockDir[1] = CheckRock(rockPos + Vector3.back);
        rockDir[2] = CheckRock(rockPos + Vector3.right);
        rockDir[3] = CheckRock(rockPos + Vector3.left);

        int surroundings = rockDir[0] ? 1 : 0;
        surroundings = rockDir[1] ? 1 + surroundings : surroundings; 
        surroundings = rockDir[2] ? 1 + surroundings : surroundings; 
        surroundings = rockDir[3] ? 1 + surroundings : surroundings; 

        int halfSurrounds = CheckRock(rockPos + Vector3.right + Vector3.forward) ? 1 : 0;
        halfSurrounds = CheckRock(rockPos + Vector3.left + Vector3.forward) ? 1 + halfSurrounds : halfSurrounds;
        halfSurrounds = CheckRock(rockPos + Vector3.right + Vector3.back) ? 1 + halfSurrounds : halfSurrounds;
        halfSurrounds = CheckRock(rockPos + Vector3.left + Vector3.back) ? 1 + halfSurrounds : halfSurrounds;
        
        rockMesh = rocks[0];
        // Every rotation keeps -90 on X and only varies the Y angle.
        Quaternion rockRot = Quaternion.Euler(-90f, 0f, 0f);
        if(surroundings > 3)//Seal
        {
            rockMesh = rocks[5];
        }
        else if(surroundings > 2)
        {
            rockMesh = rocks[4];
            
            //Flip if needed
            if(rockDir[0] && rockDir[2])
            {
                rockRot = rockDir[3] ? Quaternion.Euler(-90f, 90f, 0f) : Quaternion.Euler(-90f, 180f, 0f);
            }
            else if(rockDir[1] && rockDir[2])
            {
                rockRot = rockDir[3] ? Quaternion.Euler(-90f, -90f, 0f) : Quaternion.Euler(-90f, 180f, 0f);
            }
        }
        else if(surroundings > 1)
        {
            if(rockDir[0] && rockDir[1] || rockDir[3] && rockDir[2])
            {
                rockMesh = rocks[2];
                rockRot = rockDir[3] && rockDir[2] ? Quaternion.Euler(-90f, 90f, 0f) : Quaternion.Euler(-90f, 0f, 0f);
            }
            else
            {
                rockMesh = rocks[3];

                if(rockDir[0])
                {
                    rockRot = rockDir[2] ? Quaternion.Euler(-90f, -90f, 0f) : Quaternion.Euler(-90f, 180f, 0f);
                }
                else
                {
                    rockRot = rockDir[2] ? Quaternion.Euler(-90f, 0f, 0f) : Quaternion.Euler(-90f, 90f, 0f);
                }
            }
        }
        else if(surroundings > 0)
        {
            // Example: a rock whose only neighbour is behind it (z - 1) gets a Y angle of 180.
            rockMesh = rocks[1];

            //Arrow
            rockRot = rockDir[1] ? Quaternion.Euler(-90f, 180f, 0f) : rockDir[3] ? Quaternion.Euler(-90f, -90f, 0f) : rockDir[2] ? 
                        Quaternion.Euler(-90f, 90f, 0f) : Quaternion.Euler(-90f, 0f, 0f);
        }
        
        rock.GetComponent<MeshFilter>().mesh = rockMesh;
        rock.transform.rotation = rockRot;
    }
#endregion
    
	/// <summary>
	/// Alternates the two ground prefabs by row: odd columns get prefabs[0] and even columns
	/// prefabs[1].
	/// </summary>
	private GameObject ReturnStaggerGrass(int column)
	{
        return column % 2 == 1 ? prefabs[0] : prefabs[1];
	}
}
