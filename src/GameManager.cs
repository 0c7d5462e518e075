using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;

///<summary>This class constrols the overall flow of the game/Menu items.</summary>
public class GameManager : MonoBehaviour 
{
	#region Variables
	//This is for dealing with death types.
	public enum deathTypes{Other, Bounds, Water, Flipper, Launcher, Spinner, Movey, Randy, Chasey, Timer}
	//This is a combination of variables that deal with game components or combine things.
	public Camera myCamera;
	public AudioSource myAudio;
	public AudioMixer[] mixers;
	public SaveOptions savedOptions;
	public AchievementTracker achieves;
	public GameObject savedPrefab;
	public GameObject[] UIholders;
	public Animation[] UIanim;
	public string[] proTips;
	public AudioClip[] sounds = new AudioClip[0];
	public Light sun;
	public Color[] sunColor;
	public int sunRot = 45;
	private bool nightTime;
	public Vector3 levelBoundries;
	public Unit player;	
	//Variables that deal with player stats, aestetic and otherwise.
	public int scoreCoins;
	public int scoreMove;

	public float baseHeight;
	public float maxDist;
	public GameObject[] holders;
	//Variables for various game objects
	public GameObject enemyMovePrefab;
	public float deathDelAdd = 5f;
	public float deathDel = float.MaxValue;
	public Slider timeSlider;
	public Color[] timeSliderColors;
	public Image[] timeSliderParts;
	public InputField levelInput;
	public Slider[] sliders;
	public Text[] sliderNums;
	public Toggle[] otherToggles;
	public Text[] controlText;//Three text items that update on input type changes.
	public Text[] UItext;
	public Dropdown graphics;
	public Image[] logoItems;//[0]Background, [1]Logo, [2]Company, [3]Boot background
	public Image achieveIcon;
	public Text[] achieveText;
	public GameObject[] specialButtons;//Ability, Special, License, Unlock, Continue, Restart
	public GameObject[] menuFX;
	public AudioClip[] waterSounds;
	public AudioClip musicLoop;
	public GameObject splash;
	public GameObject[] EnvFX;
	public GameObject spawnedFX;
	public bool rebootGame;
	//Pause variables.
	public bool paused;
	public bool gameOptions;
	private bool delayClick;
	//Faster FPS finder.
	private float accum;
	private int frames;
	private float timeleft;
	private bool playSounds;
	//Bools for loading screen thing.
	public bool loaded;
	private bool checkedStats;
	private bool statsActive;
	//Bool for automatically notifying settings that need it.
	private bool notifySettings;
	//Bool for whether or not to use GJ API.
	public bool useGameJoltAPI;
	public bool gameJoltLogin;
	public bool gameJoltStart;
	public bool gameJoltStartLogin;
	//Bool for whether or not to track things with analytics.
	public bool useAnalytics;
	public bool editorAnaltics;
	#endregion
	#region Main
    /// <summary>Finds or creates the saved options object and links it to our components.</summary>
    private void Awake()
	{
		if (GameObject.Find("SavedOptions")==null)
		{
			GameObject savedObj = Instantiate(savedPrefab, Vector3.zero, Quaternion.identity);
			savedObj.name = "SavedOptions";
			savedOptions = savedObj.GetComponent<SaveOptions>();
			GetComponent<LevelEditor>().savedOptions = savedOptions;
			achieves = savedOptions.GetComponent<AchievementTracker>();
			achieves.gameManager = this;
		}
		else
		{
			savedOptions = GameObject.Find("SavedOptions").GetComponent<SaveOptions>();
			GetComponent<LevelEditor>().savedOptions = savedOptions;
			achieves = savedOptions.GetComponent<AchievementTracker>();
			achieves.gameManager = this;
		}
	}
	/// <summary>Sets up our game, namely checking for firstboot and logging into GJ.</summary>
	private IEnumerator Start()
	{
		baseHeight = 0;
		playSounds = false;
		// Update our values to what's hopefully saved.
		otherToggles[2].isOn = savedOptions.coinTimerEnabled;
		otherToggles[3].isOn = savedOptions.deathTimer;
		otherToggles[4].isOn = savedOptions.FPScounter;
		otherToggles[5].isOn = savedOptions.controlScheme;
		otherToggles[6].isOn = savedOptions.cameraView;
		sliders[0].value = savedOptions.moveTime;
		sliders[1].value = savedOptions.inputDelay;
		sliders[2].value = savedOptions.volume;
		sliders[3].value = savedOptions.musicVolume;
		graphics.value = savedOptions.graphics;
		//Do our setup options.
		ChangeTime();
		ChangeInput();
		ChangeVolume();
		ChangeMusicVolume();
		SetGraphics();
		ToggleFPS();
		ToggleControls();
		ToggleCamera();
		CoinReplenish();
		StartDeathTimer();
		//Set the start position of our Hard Mode animation
		UIanim[0]["HardMode"].speed = savedOptions.deathTimer ? 1 : -1;
		if (savedOptions.highScoreLevel >= 4)
			otherToggles[3].GetComponent<Toggle>().interactable = true;
		ShowDeathTimer();
		//Clear hold variables.
		UItext[1].text = string.Empty;
		for (int i=0; i<9; i++)
			UIholders[i].SetActive(false);
		UpdateScore();
		//Check if we have unlockable stuff unlocked and update UI.
		achieves.selectedUnlock = -1;
		showingAchievement = false;
		if (savedOptions.firstBoot)
		{
			StartCoroutine(FadeSprite(logoItems[1], 1, Vector2.up));
			yield return new WaitForSeconds(1.5f);
			StartCoroutine(FadeSprite(logoItems[1], 1, Vector2.right));
			yield return new WaitForSeconds(0.5f);
			StartCoroutine(FadeSprite(logoItems[2], 1, Vector2.up));
			yield return new WaitForSeconds(1.5f);
			StartCoroutine(FadeSprite(logoItems[2], 1, Vector2.right));
			yield return new WaitForSeconds(0.5f);
			//Might as well have some playerPrefs saved.
			if (savedOptions.firstBoot)
				StartCoroutine(FinishBoot());
		}
		else
			StartCoroutine(FinishBoot());
		//Make sure our remaining logo components are turned off.
		for (int i=1; i<logoItems.Length; i++)
			logoItems[i].gameObject.SetActive(false);
		// Check if we need to notify our players things have occured.
		NotifySettings(false);//Set notify to false, since we may have analytic stuff to update
		// Only runs when the boot music differs from the loop clip; the wait is the clip's length
		// minus 5 seconds, so a clip shorter than 5 seconds gives a negative wait and the swap
		// happens at once.
		if (savedOptions.GetComponent<AudioSource>().clip != musicLoop)
		{
			yield return new WaitForSeconds(savedOptions.GetComponent<AudioSource>().clip.length-5);
			// WaitForSeconds uses scaled time, so a paused game (timeScale 0) would stall here;
			// time is briefly restored so the clip swap and the 0.15 second wait can finish.
			if (paused)
				Time.timeScale = 1;
			savedOptions.GetComponent<AudioSource>().clip = musicLoop;
			savedOptions.GetComponent<AudioSource>().Play();
			savedOptions.GetComponent<AudioSource>().loop = true;
			yield return new WaitForSeconds(0.15f);
			// Puts the pause back after the music swap, so pausing during the boot music still
			// leaves the game paused.
			if (paused)
				Time.timeScale = 0;
		}
	}
	/// <summary>Checks for input to restart the game, while also checking for menu button navigation and updating FPS counter.</summary>
	private void Update() 
	{
		if (loaded)
		{
			if (Input.GetKeyDown("escape") || Input.GetKeyDown("backspace"))
				Pause();
			else if ((UIholders[4].activeSelf || UIholders[1].activeSelf) && (!paused && !rebootGame && loaded))
			{
				if (Input.GetKeyDown("space") || Input.GetAxisRaw("Horizontal") != 0 || Input.GetAxisRaw("Vertical") != 0)
					if (UIholders[4].activeSelf)
						CallRestart();
					else
					{
						DoMenu(0);
						player.GetComponent<PlayerController>().inTurn = false;
					}
			}
			else
				if (Input.GetKeyDown("`") && savedOptions.devMode)
					UIholders[0].SetActive(!UIholders[0].activeSelf);
		}
		else
		{
			// Only while not loaded on a first boot: after FinishBoot has opened the sign-in
			// window, this polls each frame until the window closes or a user appears, then starts
			// the game once.
			if (useGameJoltAPI && savedOptions.firstBoot && !gameJoltStart && gameJoltStartLogin)
			{
				if (!gameJoltLogin)
					gameJoltLogin = (GameJolt.API.Core.MonoSingleton<GameJolt.API.Manager>.Instance.CurrentUser == null) ? false : true;
				Debug.Log(GameJolt.API.Core.MonoSingleton<GameJolt.UI.Manager>.Instance.signinWindow.gameObject.activeSelf);
				if (!GameJolt.API.Core.MonoSingleton<GameJolt.UI.Manager>.Instance.signinWindow.gameObject.activeSelf)
				{
					// Closing the sign-in window without logging in still starts the game;
					// StartGame then turns the API off because gameJoltLogin stays false.
					gameJoltStart = true;
					StartCoroutine(StartGame());
				}
				else if (gameJoltLogin)
				{
					GameJolt.API.Core.MonoSingleton<GameJolt.UI.Manager>.Instance.signinWindow.Dismiss(true);
					// gameJoltStart guards against StartGame running twice if both branches are
					// reached on different frames.
					if (!gameJoltStart)
					{
						gameJoltStart = true;
						StartCoroutine(StartGame());
					}
				}
			}
			else if (!useGameJoltAPI)
				Destroy(GameObject.Find("GameJoltAPI"));//Might as well remove it now to remove errors.
		}
		//Update the FPS counter.
		if (loaded)
		{
			timeleft -= Time.deltaTime;
			// Dividing timeScale by deltaTime gives an instantaneous rate; at timeScale 0 the
			// paused frames add 0, so the average drops while paused.
			accum += Time.timeScale/Time.deltaTime;
			++frames;
			if (timeleft <= 0)
			{
				// Averaged over half-second windows: 30 frames summing to 1800 shows "FPS: 60.00".
				UItext[0].text = "FPS: "+(accum/frames).ToString("f2");
				timeleft = 0.5f;
				accum = 0;
				frames = 0;
			}
		}
	}
	private void FixedUpdate()
	{
		//Are we working with the HARD GAME OPTION?
		if (savedOptions.deathTimer && player.HP > 0 && deathDelAdd > 0)
		{
			//Kill our character.
			if (Time.time > deathDel)
				player.Hurt(null, 999);
			//Update our timer
			else
				UpdateDeathTime();
		}
	}
    #endregion
    #region Functions
	public IEnumerator FinishBoot()
	{
		// firstBoot is still true here; StartGame clears it, so the level list is only built on
		// the first boot.
		if (useGameJoltAPI)
			gameJoltLogin = (GameJolt.API.Core.MonoSingleton<GameJolt.API.Manager>.Instance.CurrentUser == null) ? false : true;
		if (savedOptions.firstBoot)
		{
			//Set up our Level System.
			savedOptions.SetLevelList();
			// Without the API, or with an existing login, the game starts at once; otherwise the
			// sign-in window opens and Update takes over once gameJoltStartLogin is set.
			if (gameJoltLogin || !useGameJoltAPI)
				StartCoroutine(StartGame());
			else if (!gameJoltLogin)
			{
				GameJolt.API.Core.MonoSingleton<GameJolt.UI.Manager>.Instance.ShowSignIn();
				StartCoroutine(FadeSprite(logoItems[0], 0.5f, new Vector2(logoItems[0].color.a, 0.5f)));
				yield return new WaitForSeconds(0.5f);
				gameJoltStartLogin = true;
			}
		}
		else
			StartCoroutine(StartGame());
	}
	#endregion
	#region Startup
	///<summary>Fully sets up the level and pooling, as well as starting up the level.</summary>
	public IEnumerator StartGame()
	{
		// If we're using the gamejolt API check if we're logged-in so we can active certain features.
		bool rememberBoot = false;
		// firstBoot is cleared before anything else yields, so a second StartGame call cannot show
		// the license menu again; rememberBoot keeps the old value for this run.
		if (savedOptions.firstBoot)
		{
			rememberBoot = savedOptions.firstBoot;
			savedOptions.firstBoot = false;
		}
		// From here the API is used only with a logged-in user, whatever the inspector setting
		// was.
		useGameJoltAPI = gameJoltLogin;
		if (useGameJoltAPI)
		{
			GameJoltGetData();
			// The DataStore reads are asynchronous; this short wait gives them a chance to fill
			// savedOptions before the skin and coins are read, but a slower reply can still arrive
			// later.
			yield return new WaitForSeconds(0.3f);
		}
		//Change our character's skin to our currently selected skin.
		player.GetComponent<PlayerController>().ChangeSkin(achieves.skins[savedOptions.curSkin]);
		//Update our coin display.
		UpdateCoins();
		//Show our unlock button.
		specialButtons[3].SetActive(true);
		//Setup our new level.
		GetComponent<LevelEditor>().BeginGame();
		playSounds = true;
		//Show License if this is our first boot.
		if (rememberBoot)
			DoMenu(1);
		else
			DoMenu(0);
		//Allow our player to move if it's not our first boot.
		if (!rememberBoot)
		{
			// A first boot leaves the player unable to move until the license menu is closed
			// through the Update path, which clears inTurn.
			yield return new WaitForSeconds(0.575f);
			player.GetComponent<PlayerController>().inTurn = false;
		}
	}
	/// <summary>Allows us to restart our game with an optional delay.</summary>
	public IEnumerator RestartGame(float delay)
	{
		if (delay > 0)
			yield return new WaitForSeconds(delay);
		SceneManager.LoadScene(SceneManager.GetActiveScene().name);
	}
	/// <summary>Used for calling Restart() and resetting time scale.</summary>
	public void CallRestart()
	{
		StartCoroutine(RestartGame(0));
	}
	/// <summary>Restarts the game, resetting certain player stats to start out.</summary>
	public void Restart()
	{
		rebootGame = true;
		//Reset the time scale for WebGL builds where gameObject.SetActive() doesn't work.
		Time.timeScale = 1;
		//Do our noise.
		if (playSounds)
			myAudio.PlayOneShot(sounds[0]);
		// The bag is rebuilt before its first entry is read, so levelBag[0] must be a valid index
		// into levels after CreateBag.
		GetComponent<LevelEditor>().CreateBag();
		//Go to the next level in queue.
		savedOptions.curLevel = savedOptions.levels[savedOptions.levelBag[0]];
		// The half-second delay lets the sound play before the scene reloads; the settings survive
		// the reload on the SavedOptions object.
		StartCoroutine(RestartGame(0.5f));
	}
	#endregion
	#region Game
	/// <summary>Automatically updates the notifySettings and tracks the players settings.</summary>
	public void UpdateLevel()
	{
		// updatedLevel makes the level analytics send only once per level until something else
		// resets it.
		if (!savedOptions.updatedLevel)
		{
			DoAnalyticsEvent("GamePlayInfo", "LevelComplete", savedOptions.curLevel.name, 1);
			DoAnalyticsEvent("GamePlayInfo", "LevelsBeaten", savedOptions.beatenLevels+string.Empty, 1);
			savedOptions.updatedLevel = true;
		}
		if (notifySettings)
		{
			notifySettings = false;
			// Packs both settings into a two-digit code: WASD gives 1 and arrows 2 for the first
			// digit, camera on gives 2 and off 1 for the second; WASD with camera on sends 12.
			DoAnalyticsEvent("GamePlayInfo", "CameraSettings", "Control/Camera", int.Parse((savedOptions.controlScheme ? "1" : "2")+(savedOptions.cameraView ? "2" : "1")));
		}
	}
	public bool showingAchievement;
	public void DoAnalyticsAchievement(int num)
	{
	}
	/// <summary>Informs Google Analytics what our player has done and how they are doing it.</summary>
	/// <param name="category">What type of information we expect to gather.</param>
	/// <param name="action">What action has occured from our player.</param>
	/// <param name="stringVal">Information to give the action context.</param>
	/// <param name="val">Integer value context.</param>
	public void DoAnalyticsEvent(string category, string action, string stringVal, int val)
	{
		if (useAnalytics)
			if (!Application.isEditor || (Application.isEditor && editorAnaltics))
			{
				Analytics.gua.beginHit(GoogleUniversalAnalytics.HitType.Event);
				Analytics.gua.addEventCategory(category);
				Analytics.gua.addEventAction(action);
				Analytics.gua.addEventLabel(stringVal);
				Analytics.gua.addEventValue(val);
				Analytics.gua.addNonInteractionHit();
				Analytics.gua.sendHit();
			}
	}
	/// <summary>Tallies up the player's score from a run and displays it for the player, while also revealing extra menu items.</summary>
	/// <param name="deathType">The type of death so we don't have to do to much with updating anaylitics.</param>
	public IEnumerator HighScore(deathTypes deathType)
	{
		//High scores.
		int curScore = scoreMove;
		// The old record is captured before the stats below can overwrite highScoreMove.
		int highScore = savedOptions.highScoreMove;
		UItext[3].text = "You scored "+curScore+"!";
		#region Achievements/Unlocks
		//Move achievements
		if (curScore >= 100)
		{
			if (!achieves.achieveables[2].earned)
			{
				achieves.EarnAchievement(2);
				achieves.SetAchievement(2);
			}
			if (curScore >= 200)
			{
				if (!achieves.achieveables[3].earned)
				{
					achieves.EarnAchievement(3);
					achieves.SetAchievement(3);
				}
				if (curScore >= 350)
				{
					if (!achieves.achieveables[4].earned)
					{
						achieves.EarnAchievement(4);
						achieves.SetAchievement(4);
					}
					if (curScore >= 500)
					{
						if (!achieves.achieveables[5].earned)
						{
							achieves.EarnAchievement(5);
							achieves.SetAchievement(5);
						}
						if (curScore >= 750 && !achieves.achieveables[6].earned)
						{
							achieves.EarnAchievement(6);
							achieves.SetAchievement(6);
						}
					}
				}
			}
		}
		//Keep track of our death types.
		DoAnalyticsEvent("GamePlayInfo", "DeathTracking", deathType.ToString(), 1);
		//New Record?
		if (savedOptions.highScoreMove > 0)
		{
			if (highScore > curScore)
			{
				UItext[4].text = "last Record: "+highScore;
				UItext[4].text += "\n"+(highScore-curScore)+" away.";
			}
			else if (highScore==curScore)
				UItext[4].text = "You matched your last high score!";
			else if (highScore < curScore)
			{
				UItext[4].text = "It's a new Record!";
				UItext[4].text += "\n"+(curScore-highScore)+" more than your last best!";
			}
			//Show a tip if this isn't our first record.
			UItext[5].text = "Pro Tip: "+proTips[Random.Range(0, proTips.Length)];
		}
		else
		{
			//Show a little bit more info than these first two tips.
			if (scoreMove > 100)
				UItext[4].text = "You have some skill for a first try!";
			else if (scoreMove > 50)
				UItext[4].text = "That was good for your first try!";
			else if (scoreMove > 18)
				UItext[4].text = "You can do better next time!";
			else
				UItext[4].text = string.Empty;
			//No high score present.
			UItext[5].text = "Pro Tip: "+proTips[9];
		}

		//Update our stats.
		savedOptions.lifetimeCoins += scoreCoins;
		if (scoreCoins > savedOptions.highScoreCoins)
			savedOptions.highScoreCoins = scoreCoins;
		savedOptions.lifetimeMove += scoreMove;
		if (scoreMove > savedOptions.highScoreMove)
		{
			savedOptions.highScoreMove = scoreMove;
			if (useGameJoltAPI)
			{
				//Upload our distance wave and timer to GJ.
				GameJolt.API.DataStore.Set("highScoreMove", savedOptions.highScoreMove+string.Empty, false, (success) =>
				{
					;
				});
			}
		}
		if (useGameJoltAPI)//WebGL API can't use clock
		{
			GameJolt.API.DataStore.Set("lifetimeCoins", savedOptions.lifetimeCoins+string.Empty, false, (success) =>
			{
				;
			});
			GameJolt.API.DataStore.Set("spentCoins", savedOptions.spentCoins+string.Empty, false, (success) =>
			{
				;
			});
		}
		//Add beaten a level, and if it our first beatenLevel do an achievement.
		if (savedOptions.lifetimeBeatenLevels >= 1 && !achieves.achieveables[11].earned)
		{
			StartCoroutine(SpawnMenuFX(1));
			savedOptions.lifetimeCoins += 50;
			scoreCoins += 50;
			UpdateCoins();
		}

		//Coins Earned Achievements.
		if (savedOptions.lifetimeCoins >= 50)
		{
			if (!achieves.achieveables[11].earned)
			{
				achieves.EarnAchievement(11);
				achieves.SetAchievement(11);
			}
			if (savedOptions.lifetimeCoins >= 100)
			{
				if (!achieves.achieveables[12].earned)
				{
					achieves.EarnAchievement(12);
					achieves.SetAchievement(12);
				}
				if (savedOptions.lifetimeCoins >= 200)
				{
					if (!achieves.achieveables[13].earned)
					{
						achieves.EarnAchievement(13);
						achieves.SetAchievement(13);
					}
				}
			}
		}
		// At most one achievement is shown per death: the loop breaks after the first earned but
		// unseen one, and later ones wait for following deaths.
		if (!showingAchievement)
			for (int i=0; i<achieves.achieveables.Length; i++)
				if (!achieves.achieveables[i].shown && ((achieves.achieveables[i].counter >= achieves.achieveables[i].maxCounter && achieves.achieveables[i].maxCounter > 0) || 
					(achieves.achieveables[i].maxCounter == 0 && achieves.achieveables[i].earned)))
				{
					//We're going to update our save to determine we've seen this achievement.
					achieves.EarnAchievement(i);
					achieves.SetAchievement(i);
					break;//Stop listening if something isn't shown yet since it takes a while to load.
				}
		//Send a message to the player.
		if (!showingAchievement && savedOptions.deaths > 4 && Random.Range(0, 4)==0)
			achieves.ShowRandomFact();
		else if (showingAchievement)
			yield return new WaitForSeconds(0.5f);
		#endregion
		// Lets the achievement or fact popups play before the score menu slides in.
		yield return new WaitForSeconds(1.2f);
		
		//Get our unlock positions back if our player earned them last minute.
		achieves.UnhideUnlocks();
		//Bring up our HARD score menu.
		DoMenu(4);
		//Flash our skins if we can buy anything.
		if (achieves.CanBuyAnything())
			specialButtons[4].GetComponent<Animation>().Play();
	}
	/// <summary>Shows the player's play stats and all time best performances.</summary>
	public void StatsScreen()
	{
		statsActive = !statsActive;
		if (statsActive)
		{
			DoMenu(5);
			if (!checkedStats)
			{
				UItext[6].text = "Distance: "+savedOptions.highScoreMove+"m"+
								"\nCoins: "+savedOptions.highScoreCoins;
				int highDie = 0;
				int diffTypes = 0;
				// Starts at 1 so Other is never counted or chosen; highDie stays 0 when no death
				// type has a count, which leaves the text unchanged.
				for (int i=1; i<savedOptions.deathScore.Length; i++)
				{
					if (savedOptions.deathScore[i] > 0 && i > 0 && i < 9)
						diffTypes++;
					if (savedOptions.deathScore[i] > savedOptions.deathScore[highDie] && savedOptions.deathScore[i] > 0)
						highDie = i;
				}
				// Eight distinct types means every death other than Other (Bounds through Chasey)
				// has happened at least once.
				if (diffTypes >= 8)
					achieves.EarnAchievement(9);
				
				if (highDie > 0)
					UItext[7].text = string.Empty+(deathTypes)highDie;
				if (savedOptions.highScoreLevel > 1)
					UItext[8].text = string.Empty+savedOptions.highScoreLevel;
				// The stats text is built once per scene, so deaths after the first view do not
				// show until a reload.
				checkedStats = true;
			}
		}
		else
			DoMenu(4);
	}

	/// <summary>Shows the unlocks screen.</summary>
	public void UnlockScreen()
	{
		achieves.SpawnUnlocks();
		UpdateCoins();
		DoMenu(2);
		if (UIholders[6].activeSelf)
			StartCoroutine(DelaySetActive(false, "LeftSlide", 6));
	}

	/// <summary>Returns to the main menu with the credits.</summary>
	public void MainMenu()
	{
		DoMenu(1);
	}
	
	/// <summary>Returns the user to the death menu or regular menu depending on the score.</summary>
	public void UnlockScreenBack()
	{
		if (scoreMove==0)
			DoMenu(1);
		else
			DoMenu(4);
	}
	
	/// <summary>Tries to unlock a new user version.</summary>
	public void Unlock()
	{
		achieves.Unlock();
	}
	#endregion
	#region Game Jolt Functions
	/// <summary>Requests to check game jolt achievements.</summary>
	public void GameJoltGetData()
	{
		if (useGameJoltAPI)
		{
			// The other stats are read once the coin total has come back, and only when the local
			// total was lower or none was stored.
			GameJolt.API.DataStore.Get("lifetimeCoins", false, (string value) =>
			{
				bool setStats=false;
				if (value != null)
				{//Get the data that's stored publicly for this user.(Team level stuff)
					// The larger coin total wins, so a device with fewer coins takes the remote
					// total.
					if (savedOptions.lifetimeCoins < int.Parse(value))
						savedOptions.lifetimeCoins = int.Parse(value);
					else
						setStats=true;
				}
				if (!setStats)
				{
					GameJolt.API.DataStore.Get("highScoreMove", false, (string value) =>
					{
						if (value != null)
							savedOptions.highScoreMove = int.Parse(value);
					});
					GameJolt.API.DataStore.Get("spentCoins", false, (string value) =>
					{
						if (value != null)
							savedOptions.spentCoins = int.Parse(value);
					});
					GameJolt.API.DataStore.Get("lifetimeBeatenLevels", false, (string value) =>
					{
						if (value != null)
							savedOptions.lifetimeBeatenLevels = int.Parse(value);
					});//This has to be before unlocks because unlocks early achievements depend on this being higher than 0.
					GameJolt.API.DataStore.Get("curSkin", false, (string value) =>
					{
						if (value != null)
							savedOptions.curSkin = int.Parse(value);
					});
					//Update our unlocks to what the rep below says it has.
					achieves.GameJoltSetUnlocks();
				}
			});
		}
	}
	#endregion
	#region Menu Functions
	/// <summary>Updates our coins.</summary>
	public void UpdateCoins()
	{
		// Spending can never show negative: lifetime is raised to match spent, so 40 lifetime and
		// 60 spent becomes 80 lifetime and a balance of 20.
		if (savedOptions.lifetimeCoins-savedOptions.spentCoins < 0)
			savedOptions.lifetimeCoins += Mathf.Abs(savedOptions.lifetimeCoins-savedOptions.spentCoins);
		UItext[10].text = savedOptions.lifetimeCoins-savedOptions.spentCoins+"c";
		UItext[11].text = UItext[10].text;
	}
	/// <summary>Shows the appropriate menu.</summary>
	public void DoMenu(int menu)
	{
		// Menus 1 to 5 are mutually exclusive; each open one slides out before the requested one
		// opens, while 0, 6 and above are left alone.
		for (int i=1; i<6; i++)
			if (UIholders[i].activeSelf)
				if (UIanim[i]["RightSlide"])
					StartCoroutine(DelaySetActive(false, "RightSlide", i));
				else
					StartCoroutine(DelaySetActive(false, "LeftSlide", i));
		// Menu 0 means gameplay: no panel opens and the background dims back to clear.
		if (menu > 0)
		{
			UIholders[menu].SetActive(true);
			if (UIanim[menu]["RightSlide"])
				PlayAnim(true,"RightSlide", menu);
			else
				PlayAnim(true, "LeftSlide", menu);
			logoItems[0].gameObject.SetActive(true);
			StartCoroutine(FadeSprite(logoItems[0], 0.5f, new Vector2(logoItems[0].color.a, 0.5f)));
		}
		else
			StartCoroutine(FadeSprite(logoItems[0], 0.5f, new Vector2(logoItems[0].color.a, 0)));
	}
	/// <summary>Updates our scoring.</summary>
	public void UpdateScore()
	{
		UItext[2].text = string.Empty+scoreMove;
		// Adds this run's unbanked coins to the balance, since scoreCoins is only added to
		// lifetimeCoins at death.
		UItext[10].text = savedOptions.lifetimeCoins+scoreCoins-savedOptions.spentCoins+"c";
	}
	/// <summary>Updates our death slider and changes colors if needbe.</summary>
	public void UpdateDeathTime()
	{
		// Fraction of the timer left: 3 seconds left of 15 gives 0.2.
		timeSlider.value = (deathDel-Time.time)/deathDelAdd;
		// Below 0.25 the bar flickers between warning colours in narrow bands, and under 0.16 it
		// stays on the first warning pair.
		if (timeSlider.value < 0.16f || (timeSlider.value > 0.16f && timeSlider.value < 0.17f) || (timeSlider.value > 0.18f && timeSlider.value < 0.19f) ||
			(timeSlider.value > 0.20f && timeSlider.value < 0.21f) || (timeSlider.value > 0.23f && timeSlider.value < 0.24f))
		{
			timeSliderParts[0].color = timeSliderColors[2];
			timeSliderParts[1].color = timeSliderColors[4];
		}
		else if (((timeSlider.value > 0.17f && timeSlider.value < 0.18f) || (timeSlider.value > 0.19f && timeSlider.value < 0.20f) ||
			(timeSlider.value > 0.22f && timeSlider.value < 0.23f) || (timeSlider.value > 0.24f && timeSlider.value < 0.25f)) && timeSliderParts[0].color == timeSliderColors[2])
		{
			timeSliderParts[0].color = timeSliderColors[2];
			timeSliderParts[1].color = timeSliderColors[3];
		}
		else if (timeSlider.value > 0.25f && timeSliderParts[0].color == timeSliderColors[2])
		{
			timeSliderParts[0].color = timeSliderColors[0];
			timeSliderParts[1].color = timeSliderColors[1];
		}
	}
	/// <summary>Displays a Message for a specified seconds.</summary>
	/// <param name="msg">The message to show.</param>
	/// <param name="delay">delay time to remove the message.</param>
	public IEnumerator DisplayMsg(string msg, float delay)
	{
		UItext[1].text = msg;
		if (delay > 0)
			yield return new WaitForSeconds(delay);
		// Clears only its own text, so a newer message shown during the wait is not wiped.
		if (UItext[1].text == msg)
			UItext[1].text = string.Empty;
	}
	/// <summary>Shows a tip for the player.</summary>
	public void ShowTip()
	{
		if (UIholders[7].activeSelf)
		{
			StartCoroutine(DelaySetActive(false, "LeftSlide", 7));
			Time.timeScale = 1;
		}
		else if (!UIholders[7].activeSelf)
		{
			UIholders[7].SetActive(true);
			PlayAnim(true, "LeftSlide", 7);
			StartCoroutine(PauseTime(UIanim[7]["LeftSlide"].length, 0));
		}
	}
	/// <summary>Pauses the game and shows the pause menu. For WebGL it does it manually.</summary>
	public void Pause()
	{
		// delayClick blocks a second toggle until the slide animation's PauseTime ends, so fast
		// presses cannot desync paused from the menus.
		if (!delayClick)
		{
			paused = !paused;
			delayClick = true;
			if (!paused)
			{
				myAudio.PlayOneShot(sounds[1]);
				Time.timeScale = 1;
				ShowDeathTimer();
				if (player.HP > 0)
					DoMenu(0);
				else
					DoMenu(4);
				if (gameOptions)
					GameOptions();
			}
			else
			{
				myAudio.PlayOneShot(sounds[0]);
				DoMenu(3);
				// Time stops only after the slide finishes, since scaled animations freeze at
				// timeScale 0.
				StartCoroutine(PauseTime(UIanim[1]["RightSlide"].length, 0));
			}
		}
	}
	/// <summary>Toggles between the game options and regular pause menu.</summary>
	public void GameOptions()
	{
		gameOptions = !gameOptions;
		UIholders[8].SetActive(gameOptions);
		UIholders[9].SetActive(!gameOptions);
		if (playSounds)
			myAudio.PlayOneShot(sounds[0]);
	}
	/// <summary>Opens a web-browser link to our newsletter.</summary>
	public void NewsLetter()
    {
		Application.OpenURL("http://newsletter.example/subscribe?u=NEWSLETTER_USER_ID&id=NEWSLETTER_LIST_ID");
		if (UIholders[1].activeSelf)
			DoMenu(1);
	}
	#endregion
	#region Change Game Settings Related
	/// <summary>Changes the Sun's position and color as the player gets farther away from the player.</summary>
	public IEnumerator rotateSun(int furthestForward)
	{
		Quaternion startRot = sun.transform.rotation;
		// The sun angle bounces between 1 and 179 degrees; each turn at an end flips day and
		// night, and reaching the high end earns achievement 8.
		if (sunRot+1 == 180)
		{
			sunRot--;
			StartCoroutine(ColorSun());
			achieves.EarnAchievement(8);
		}
		else if (sunRot-1 == 0)
		{
			sunRot++;
			StartCoroutine(ColorSun());
		}
		else
			sunRot += 1 * (nightTime ? 1 : -1);
		Quaternion endRot = Quaternion.Euler(new Vector3(sunRot, 245, 15));
		float timer=0.01f;
		float fraction=0;
		do
		{
			// Divided by 1, so each sun step lasts about one second of scaled time.
			fraction = timer/1;
			sun.transform.rotation = Quaternion.Lerp(startRot, endRot, fraction);
			// Do the logic.
			timer += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}while(fraction < 1);
		sun.transform.rotation = endRot;
		//Show the player a night-time feature.
		if (nightTime && spawnedFX == null)
		{
			// Only one night effect exists at a time; a new one spawns once the old reference has
			// gone, 20 units ahead of the player.
			spawnedFX = Instantiate(EnvFX[0], new Vector3(0, 0.6f, player.myTrans.position.z+20), Quaternion.identity);
			spawnedFX.transform.SetParent(holders[1].transform, true);
			spawnedFX.GetComponent<DestroyTimer>().gameManager = this;
		}
	}
	/// <summary>Changes the Sun's color from day to night.</summary>
	public IEnumerator ColorSun()
	{
		//day=0; night=1
		nightTime = !nightTime;
		Color startCol = sun.color;
		Color endCol = sunColor[(nightTime) ? 1 : 0];
		Color startAmbient = RenderSettings.ambientLight;
		Color endAmbient = sunColor[(nightTime) ? 3 : 2];
		float startAmbientInt = RenderSettings.ambientIntensity;
		float endAmbientInt = ((nightTime) ? 1f : 0.75f);
		float timer=0.01f;
		float time = 5f;
		float fraction=0;
		do
		{
			// Same lerp as above over 5 seconds; night uses sunColor entries 1 and 3, day 0 and 2,
			// so the array needs four colours.
			fraction = timer/time;
			sun.color = Color.Lerp(startCol, endCol, fraction);
			RenderSettings.ambientLight = Color.Lerp(startAmbient, endAmbient, fraction);
			RenderSettings.ambientIntensity = Mathf.Lerp(startAmbientInt, endAmbientInt, fraction);
			// Do the logic.
			timer += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}while(fraction < 1);
		//Apply to prevent errors.
		sun.color = endCol;
		RenderSettings.ambientLight = endAmbient;
		RenderSettings.ambientIntensity = endAmbientInt;
	}

	/// <summary>Shows the death timer.</summary>
	private void ShowDeathTimer()
	{
		//Are we changing our hardmode animation?
		if (savedOptions.deathTimer && UIanim[0]["HardMode"].speed == 1)
		{
			PlayAnim(false,"HardMode", 0);
			UItext[9].text = "Hard Mode";
		}
		else if (!savedOptions.deathTimer && UIanim[0]["HardMode"].speed == -1)
		{
			PlayAnim(true,"HardMode", 0);
			UItext[9].text = "Normal Mode";
		}
	}
	/// <summary>Deactivates an object on a delay.</summary>
	/// <returns>The set active.</returns>
	/// <param name="delay">delay active.</param>
	/// <param name="anim">name of the animation clip.</param>
	/// <param name="UIholder">The UI element to deactivate the animation.</param>
	public IEnumerator DelaySetActive(bool delay, string anim, int UIholder)
	{
		//I know it's not 0-based but 0 is the option menu, thus irrelevant.
		if (UIholder > 0)
		{
			if (anim != string.Empty)
			{
				PlayAnim(false, anim, UIholder);
				yield return new WaitForSeconds(UIanim[UIholder][anim].length);
			}
			// Passing false here also clears delayClick, since the only callers close menus.
			delayClick = delay;
			UIholders[UIholder].SetActive(delay);
		}
	}
	/// <summary>Waits a second before activating the selected menu FX.</summary>
	/// <returns>The menuFX effect to activate.</returns>
	/// <param name="FXnum">The number from the array.</param>
	public IEnumerator SpawnMenuFX(int FXnum)
	{
		yield return new WaitForSeconds(1);
		menuFX[FXnum].SetActive(true);
	}
	/// <summary>Plays the animation in either forward or backward mode: (Time = Speed*LocalTime/Speed)</summary>
	/// <param name="play">If false, will play animation backwards by director speed and setting time to the maximum length; -1: backward; 1: forward</param>
	/// <param name="anim">The string of the animation to play.</param>
	/// <param name="UIholder">The UIanim element to play the anim component on.</param>
	public void PlayAnim(bool play, string anim, int UIholder)
	{
		if (!play)
		{
			UIanim[UIholder][anim].speed = -1;
			// Playing in reverse needs the clip time set to its end first, otherwise it starts at
			// 0 and ends at once.
			UIanim[UIholder][anim].time = UIanim[UIholder][anim].length;
			UIanim[UIholder].Play(anim);
		}
		else
		{
			UIanim[UIholder][anim].speed= 1;
			UIanim[UIholder].Play(anim);
		}
	}
	/// <summary>Delays the time for a specified delay before changing the timeScale and resets delayClick.</summary>
	/// <param name="delay">Delay before changing time.</param>
	/// <param name="timeScale">Delay after changing the time.</param>
	private IEnumerator PauseTime(float delay, float timeScale)
	{
		yield return new WaitForSeconds(delay);
		delayClick = false;
		Time.timeScale = timeScale;
	}

	/// <summary>Quickly Transitions a UI element from one alpha to another based on a direction of 1 to fade-in and -1 to fade out.</summary>
	/// <returns>Yields a EndOfFrame.</returns>
	/// <param name="obj">Object to fade</param>
	/// <param name="dir">Direction and speed of the fade -i 1; +, +0.2 3x</param>
	/// <param name="fade">Starting and Ending point of the fade.</param>
	public IEnumerator FadeSprite(Image obj, float dir, Vector2 fade)
	{
		float start = Time.time;
		Color myCol = obj.color;
		myCol.a = fade.x;//sets the starting point.
		obj.color = myCol;
		float frac = 0;
		// The fade lasts length/dir seconds: from 1 to 0 at dir 1 it takes 1 second, and 0.5 to 0
		// at dir 0.5 also takes 1.
		float length = Mathf.Abs(fade.y-myCol.a);
		// Equal start and end points give length 0, so frac becomes infinite or NaN; the break
		// catches the first case.
		while (obj.color.a != fade.y)
		{
			frac = (Time.time-start)*dir/length;
			myCol.a = Mathf.Lerp(fade.x, fade.y, frac);
			obj.color = myCol;
			if (Mathf.Abs(obj.color.a-fade.y) <= 0.01f)
				break;
			yield return new WaitForEndOfFrame();
		}
		// Fully faded images are switched off so they stop blocking input.
		if (obj.color.a <= 0.01f)
			obj.gameObject.SetActive(false);
	}
	#endregion
	#region Helper Functions
	/// <summary>Checks if the player is close based on a forseen offset.</summary>
	/// <returns><c>true</c>, if the player is close, <c>false</c> otherwise.</returns>
	/// <param name="myZed">My zed.</param>
	/// <param name="offset">Offset.</param>
	public bool isPlayerClose(float myZed, int offset)
	{
		if (Mathf.Abs(player.myTrans.position.z-myZed) < maxDist+offset)
			return true;
		return false;
	}
	/// <summary>Checks if the player is past a certain position, with the maxDist applied.</summary>
	/// <returns><c>true</c>, if player past, <c>false</c> otherwise.</returns>
	/// <param name="myZed">My zed.</param>
	public bool isPlayerPast(float myZed)
	{
		if (player.myTrans.position.z > myZed+maxDist)
			return true;
		return false;
	}
	#endregion
	#region Options Functions
	/// <summary>Changes the time the player takes for each move.</summary>
	public void ChangeTime()
	{
		savedOptions.moveTime = sliders[0].value;//Save our option.
		player.GetComponent<PlayerController>().moveDelay = savedOptions.moveTime;//Update object.
		sliderNums[0].text = savedOptions.moveTime+string.Empty;//Update text.
	}
	/// <summary>Changes the delay of the players input and time between moves.</summary>
	public void ChangeInput()
	{
		savedOptions.inputDelay = sliders[1].value;//Save our option.
		player.GetComponent<PlayerController>().inputDelAdd = savedOptions.inputDelay;//Update object.
		sliderNums[1].text = savedOptions.inputDelay+string.Empty;//Update text.
	}
	/// <summary>Sets the graphic levels based on what the player wants.</summary>
	public void SetGraphics()
	{
		QualitySettings.SetQualityLevel(graphics.value, true);//Update object.
		savedOptions.graphics = graphics.value;//Save our option.
		StartCoroutine(ResetTimescale());
		NotifySettings(true);
		if (playSounds)
			myAudio.PlayOneShot(sounds[0]);
	}
	/// <summary>Resets the timescale when the game is paused.</summary>
	private IEnumerator ResetTimescale()
	{
		if (paused)
		{
			Time.timeScale = 1;
			yield return new WaitForSeconds(0.15f);
			Time.timeScale = 0;
		}
	}
	/// <summary>Changes the global game volume based on what the player wants.</summary>
	public void ChangeVolume()
	{
		savedOptions.volume = sliders[2].value;//Save our option.
		sliderNums[2].text = Mathf.RoundToInt(savedOptions.volume*10)+string.Empty;
		// Maps slider 0 to 1 onto -20 to +20 dB; 0.75 gives +10 dB, and 0 or below is pushed to
		// -80 dB for silence.
		float myVol = (savedOptions.volume-0.5f)*40;//Update object.
		if (myVol <= -20f)
			myVol=-80f;
		mixers[1].SetFloat("SFXVol", myVol);
		NotifySettings(true);
	}
	/// <summary>Changes the music volume based on what the player wants.</summary>
	public void ChangeMusicVolume()
	{
		savedOptions.musicVolume = sliders[3].value;//Save our option.
		sliderNums[3].text = Mathf.RoundToInt(savedOptions.musicVolume*10)+string.Empty;
		float myVol = (savedOptions.musicVolume-0.5f)*40;//Update object.
		if (myVol <= -20f)
			myVol=-80f;
		mixers[0].SetFloat("MusicVol", myVol);
		NotifySettings(true);
	}
	/// <summary>Toggles the FPS Counter on or off.</summary>
	public void ToggleFPS()
	{
		savedOptions.FPScounter = otherToggles[4].isOn;
		UItext[0].gameObject.SetActive(otherToggles[4].isOn);
		//Play sounds.
		if (playSounds)
		{
			if (savedOptions.FPScounter)
				myAudio.PlayOneShot(sounds[0]);
			else
				myAudio.PlayOneShot(sounds[1]);
		}
	}

	/// <summary>Switches the texts for controls.</summary>
	public void ToggleControls()
	{//true: WASD, false: Arrows
		savedOptions.controlScheme = otherToggles[5].isOn;
		if (savedOptions.controlScheme)
		{
			// These swaps depend on the label holding exactly one of A or B.
			controlText[0].text = controlText[0].text.Replace("B", "A");
			controlText[1].text = "Forward";
			controlText[2].text = "Back";
			controlText[3].text = "Left";
			controlText[4].text = "Right";
		}
		else
		{
			controlText[0].text = controlText[0].text.Replace("A", "B");
			controlText[1].text = "Left";
			controlText[2].text = "Right";
			controlText[3].text = "Back";
			controlText[4].text = "Forward";
		}
		if (playSounds)
			myAudio.PlayOneShot(sounds[1]);
		NotifySettings(true);
	}
	/// <summary>Switches the texts for camera.</summary>
	public void ToggleCamera()
	{
		savedOptions.cameraView = otherToggles[6].isOn;
		if (!savedOptions.cameraView)
			controlText[5].text = controlText[5].text.Replace("B", "A");
		else
			controlText[5].text = controlText[5].text.Replace("A", "B");
		if (playSounds)
			myAudio.PlayOneShot(sounds[1]);
		NotifySettings(true);
	}
	/// <summary>Notifies the game to check the current settings and maintain records.</summary>
	/// <param name="notify">If set to <c>true</c> notify.</param>
	public void NotifySettings(bool notify)
	{
		notifySettings = notify;
	}
	/// <summary>Switches on and off hopping enemies.</summary>
	public void HopEnemies()
	{
		player.GetComponent<PlayerController>().enemyHop = !player.GetComponent<PlayerController>().enemyHop;
	}

	/// <summary>Removes pickups on or off.</summary>
	public void DisablePickups()
	{
		//This is reversed since the screen for this is for pickupsSpawned
		savedOptions.removePickups = otherToggles[0].isOn;
		holders[4].SetActive(!savedOptions.removePickups);
	}
	
	/// <summary>Enables or disables real time hazards.</summary>
	public void DisableRealTimeHazards()
	{
		savedOptions.realTimeEnabled = otherToggles[1].isOn;
		holders[6].SetActive(savedOptions.realTimeEnabled);
	}
	/// <summary>Replenishes some time on the timer.</summary>
	public void CoinReplenish()
	{
		savedOptions.coinTimerEnabled = otherToggles[2].isOn;
	}
	/// <summary>Toggles the options menu on or off.</summary>
	public void ShowOptions()
	{
		UIholders[0].SetActive(!UIholders[0].activeSelf);
	}
	/// <summary>Enables or disbales the death timer.</summary>
	public void StartDeathTimer()
	{
		savedOptions.deathTimer = otherToggles[3].isOn;
		if (!savedOptions.deathTimer)
		{
			// A zero duration makes FixedUpdate skip the timer entirely, and the deadline waits for the next hop.
			deathDelAdd = 0f;
			deathDel = float.MaxValue;
			timeSlider.gameObject.SetActive(false);
		}
		else
		{
			timeSlider.gameObject.SetActive(true);
			// Coin replenish raises the duration from 10 to 15 seconds, so CoinReplenish must be
			// applied first, as Start does.
			if (savedOptions.coinTimerEnabled)
				deathDelAdd = 15f;
			else
				deathDelAdd = 10f;
		}
		//Play sounds.
		if (playSounds)
		{
			if (!savedOptions.deathTimer)
				myAudio.PlayOneShot(sounds[1]);
			else
				myAudio.PlayOneShot(sounds[0]);
		}
	}
	#endregion
	/// <summary>Quits the game if it's not the WWWplayer.</summary>
	public void Quit()
	{
		Application.Quit();
	}
}
