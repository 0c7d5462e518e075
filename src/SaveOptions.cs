using UnityEngine;
using System.Collections.Generic;

///<summary>Holds the player's options, records and level state; it lives on the SavedOptions object and survives scene reloads.</summary>
public class SaveOptions : MonoBehaviour
{
	#region Variables
	//Options.
	public bool coinTimerEnabled = true;
	public bool deathTimer;
	public bool FPScounter;
	public bool controlScheme = true;//true: WASD, false: Arrows
	public bool cameraView;
	public float moveTime = 0.2f;
	public float inputDelay = 0.1f;
	public float volume = 0.5f;
	public float musicVolume = 0.5f;
	public int graphics;
	public bool removePickups;
	public bool realTimeEnabled = true;
	public bool devMode;
	public bool firstBoot = true;
	//Records.
	public int highScoreMove;
	public int highScoreCoins;
	public int highScoreLevel;
	public int lifetimeCoins;
	public int spentCoins;
	public int lifetimeMove;
	public int lifetimeBeatenLevels;
	public int beatenLevels;
	public int deaths;
	public int[] deathScore = new int[10];//One slot for each of GameManager.deathTypes.
	public Vector3 lastDeathPos;
	public int deathOffset;
	public int curSkin;
	public bool updatedLevel;
	//Level state.
	public string levelString;
	public int totalLevels;
	public List<LevelEditor.Level> levels = new List<LevelEditor.Level>();
	public LevelEditor.Level curLevel = new LevelEditor.Level { pos = -2 };//-2 until a level is chosen.
	public int[] levelBag = new int[5];//Equal first and last entries make BeginGame draw a new bag.
	public int[] oldBag = new int[5];
	public int baseDifficulty;
	public int prevDifficulty;
	public int rampDifficulty = 1;
	#endregion

	/// <summary>Keeps our settings when the scene reloads.</summary>
	private void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>Builds the level list from levelString: after the count line, each level is a "name|difficulty" line followed by its rows, with a blank line between levels.</summary>
	public void SetLevelList()
	{
		string levelText = levelString.Replace("\r", string.Empty);
		string[] levelBlocks = levelText.Substring(levelText.IndexOf("\n") + 1).Split(new string[] {"\n\n"}, System.StringSplitOptions.RemoveEmptyEntries);
		levels.Clear();
		for (int i=0; i<totalLevels; i++)
		{
			string block = levelBlocks[i].Trim();
			string[] header = block.Substring(0, block.IndexOf("\n")).Split('|');
			LevelEditor.Level newLevel = new LevelEditor.Level();
			newLevel.name = header[0];
			newLevel.pos = i;
			newLevel.difficulty = int.Parse(header[1]);
			newLevel.level = block.Substring(block.IndexOf("\n")+1)+"\n";
			levels.Add(newLevel);
		}
	}
}
