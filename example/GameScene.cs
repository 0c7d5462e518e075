using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

/// <summary>The game's scene, built in code as shared/SCENE.md describes: the objects, prefabs and
/// inspector values the engine's scene file would hold. Art, sound and meshes are blank placeholders.</summary>
public static class GameScene
{
	public const string Name = "Game";
	//Layers: 4 water, 8 enemy hurt zones, 9 ground, 10 other things to stand on or touch, 13 blades and shots.
	const int Water = 4, HurtZone = 8, Ground = 9, Other = 10, Blade = 13;
	const int GroundMask = 1 << Ground, BaseMask = GroundMask | 1 << Water, OtherMask = BaseMask | 1 << Other | 1 << HurtZone | 1 << Blade;
	//One asset for every load, as in the engine: the boot music gives way to it only once.
	static readonly AudioClip MusicLoop = Clip("MusicLoop", 60);

	public static void Build()
	{
		//The player is made first, so the key that closes the licence menu does not hop it too.
		GameObject rig = new GameObject("CameraRig");
		GameObject playerObj = Make("Player", rig.transform, "Player");
		GameObject managerObj = new GameObject("GameManager");
		GameManager gm = managerObj.AddComponent<GameManager>();
		LevelEditor editor = managerObj.AddComponent<LevelEditor>();
		gm.myAudio = managerObj.AddComponent<AudioSource>();
		gm.useGameJoltAPI = gm.useAnalytics = true;
		gm.maxDist = 12;
		gm.levelBoundries = new Vector3(-3.5f, 3.5f, -1);
		gm.mixers = new[] { new AudioMixer(), new AudioMixer() };
		gm.sounds = Clips("Sound", 6);
		gm.waterSounds = Clips("Splash", 2);
		gm.musicLoop = MusicLoop;
		gm.splash = Fx("Splash");
		gm.savedPrefab = SavedOptions();
		gm.proTips = new[] { "Logs carry you, right off the edge too.", "Turrets fire along their row.", "Keep clear of spinning blades.",
			"Flippers turn over every few seconds.", "Falling tiles sink soon after you land.", "Enemies mark the tile they step to next.",
			"Coins buy new looks in the shop.", "In hard mode a coin refills the timer.", "Fans blow you forward.", "Hop forward to score; rocks and walls block the way." };
		//The camera's rig, with the player under it.
		gm.myCamera = Make("Main Camera", rig.transform).AddComponent<Camera>();
		gm.myCamera.transform.localPosition = new Vector3(0, 8, -5);
		Unit player = gm.player = MakeUnit(playerObj, gm);
		player.baseCollision = Box(playerObj, Vector3.up * 0.25f, Vector3.one * 0.6f).GetComponent<Collider>();
		player.deathFX = Enumerable.Range(0, 5).Select(i => Fx("DeathFX" + i)).ToArray();
		Transform gibs = Make("Gibs", playerObj.transform).transform;
		player.gibs = Enumerable.Range(0, 3).Select(i => Debris("Gib" + i, gibs, gm)).ToArray();
		playerObj.GetComponent<Death>().cantDestObj = true;
		playerObj.AddComponent<PlayerController>();
		gm.sun = Make("Sun").AddComponent<Light>();
		gm.sun.transform.rotation = Quaternion.Euler(45, 245, 15);
		gm.sunColor = new[] { Color.white, new Color(0.3f, 0.3f, 0.6f), new Color(0.5f, 0.5f, 0.5f), new Color(0.1f, 0.1f, 0.3f) };
		gm.holders = new[] { "Enemies", "Level", "NewHazards", "Hazards", "Pickups", "Scenery", "RealTimeHazards" }.Select(n => Make(n)).ToArray();
		//Menus, closed; the pause menu holds its main and options pages, the unlock screen its list.
		gm.UIholders = new[] { "DevOptions", "MainMenu", "UnlockScreen", "PauseMenu", "ScoreMenu", "Stats", "AchievementPopup", "Tip",
			"GameOptions", "PauseMain", "UnlockList" }.Select(n => Make(n)).ToArray();
		for (int i = 0; i < 9; i++)
			gm.UIholders[i].SetActive(false);
		gm.UIholders[8].transform.SetParent(gm.UIholders[3].transform, false);
		gm.UIholders[9].transform.SetParent(gm.UIholders[3].transform, false);
		gm.UIholders[10].transform.SetParent(gm.UIholders[2].transform, false);
		gm.UIholders[6].AddComponent<Button>();
		gm.UIanim = new Animation[10];
		gm.UIanim[0] = Anim(Make("ModePanel"), "HardMode");
		for (int i = 1; i < 10; i++)
			gm.UIanim[i] = Anim(gm.UIholders[i], i == 6 || i == 7 ? "LeftSlide" : "RightSlide");
		gm.UItext = new[] { "FPS", "Message", "Score", "YouScored", "Record", "ProTip", "StatsBest", "MostDeaths", "HighestLevel", "Mode",
			"Coins", "ShopCoins" }.Select(n => Label(n)).ToArray();
		gm.controlText = new[] { "ControlScheme", "KeyW", "KeyS", "KeyA", "KeyD", "CameraView" }.Select(n => Label(n)).ToArray();
		gm.controlText[0].text = "Scheme A";//Each swap needs exactly one A or B in these two.
		gm.controlText[5].text = "View A";
		gm.sliders = new[] { "MoveTime", "InputDelay", "Volume", "MusicVolume" }.Select(n => Make(n + "Slider").AddComponent<Slider>()).ToArray();
		gm.sliderNums = new[] { "MoveTime", "InputDelay", "Volume", "MusicVolume" }.Select(n => Label(n + "Num")).ToArray();
		gm.otherToggles = new[] { "Pickups", "RealTimeHazards", "CoinReplenish", "HardMode", "FPS", "Controls", "Camera" }
			.Select(n => Make(n + "Toggle").AddComponent<Toggle>()).ToArray();
		gm.otherToggles[3].interactable = false;//Opens once level 4 is reached.
		gm.otherToggles[1].isOn = true;//Real-time hazards start on.
		gm.graphics = Make("GraphicsDropdown").AddComponent<Dropdown>();
		gm.logoItems = new[] { "Background", "Logo", "Company", "BootBackground" }.Select(n => Make(n).AddComponent<Image>()).ToArray();
		gm.achieveIcon = Make("AchievementIcon").AddComponent<Image>();
		gm.achieveText = new[] { Label("AchievementName"), Label("AchievementDesc") };
		gm.specialButtons = new[] { "AbilityButton", "SpecialButton", "BuyButton", "UnlocksButton", "ShopButton", "RestartButton" }.Select(n => Make(n)).ToArray();
		gm.specialButtons[2].AddComponent<Button>();
		Anim(gm.specialButtons[4], "Flash");
		gm.menuFX = new[] { Make("AchievementFX"), Make("LevelFX") };
		gm.timeSlider = Make("DeathTimer").AddComponent<Slider>();
		gm.timeSliderColors = new[] { Color.green, Color.white, Color.red, Color.white, Color.black };
		gm.timeSliderParts = new[] { Make("TimerFill").AddComponent<Image>(), Make("TimerBack").AddComponent<Image>() };
		GameObject nightFX = new GameObject("NightFX");
		nightFX.AddComponent<DestroyTimer>().DestroyOnPlayerDist = true;
		gm.EnvFX = new[] { Engine.MakePrefab(nightFX) };
		gm.enemyMovePrefab = Engine.MakePrefab(Box(Make("EnemyMove", null, "EnemyMovement", Other), Vector3.zero, new Vector3(0.9f, 0.1f, 0.9f)));
		//The level builder and its prefabs.
		editor.gameManager = gm;
		editor.keys = new[] { "g", "", "", "r", "s", "s2", "f", "fi", "fa", "", "", "x", "z" };
		editor.prefabs = new[] { Tile("Grass", Ground), Tile("DarkGrass", Ground), WaterStrip(), Rock(), Spinner("Spinner", 1, -1), Spinner("SingleSpinner", 1),
			FallingTile(gm), FlipperTile(), Fan(), Coin(), Plain("Placeholder"), Block("Wall", "UnWalkable"), Tile("EndZone", Other, "EndZone") };
		//Logs of one, two and three tiles: [0..2] shot from the left, [3..5] from the right, [6] laid by "m1".
		GameObject[] logGibs = { LogGib("LogGib0", gm), LogGib("LogGib1", gm) };
		editor.logs = new[] { 1, 2, 3, 1, 2, 3, 1 }.Select((length, i) => Log("Log" + i, length, logGibs)).ToArray();
		editor.enemies = new[] { Enemy(gm, AIController.AItype.Stationary), Enemy(gm, AIController.AItype.MoveCycle, Vector2.right, Vector2.left),
			Enemy(gm, AIController.AItype.ChasePlayer, Vector2.up, Vector2.down, Vector2.left, Vector2.right),
			Enemy(gm, AIController.AItype.RandomMove, Vector2.zero, Vector2.zero) };
		GameObject shot = Box(Make("Shot", null, "Hazard", Blade), Vector3.zero, Vector3.one * 0.4f);
		DestroyTimer shotTimer = shot.AddComponent<DestroyTimer>();
		shotTimer.collisionDestroy = true;
		shotTimer.enabled = false;//The first touch starts it, the next one kills it.
		Engine.MakePrefab(shot);
		editor.launchers = new[] { Launcher("TurretLeft", 1, 5, 0.3f, shot), Launcher("TurretRight", -1, 5, 0.3f, shot),
			Launcher("LogLauncherLeft", 1, 1.5f, 0, null), Launcher("LogLauncherRight", -1, 1.5f, 0, null) };
		editor.BGEnv = Plain("Scenery", 8);
		editor.groundSides = Plain("Edge", 4);
		editor.doodads = Plain("Doodad", 3);
		editor.gameplayMarkers = new[] { Plain("LastDeath"), Plain("LevelBeaten") };
		editor.rocks = Enumerable.Range(0, 6).Select(i => new Mesh()).ToArray();
		editor.groundLayer = GroundMask;
		editor.detectLayers = OtherMask;
		editor.randomCoins = true;
		editor.offset = new Vector3(-3, 0, 0);
		editor.spawnChances = new int[6];
	}

	#region Prefabs
	/// <summary>The options kept across reloads, with achievements, unlockables and the unlock list entry.</summary>
	static GameObject SavedOptions()
	{
		GameObject saved = new GameObject("SavedOptions");
		saved.AddComponent<SaveOptions>().devMode = true;
		saved.AddComponent<AudioSource>().clip = Clip("BootMusic", 8);
		AchievementTracker achieves = saved.AddComponent<AchievementTracker>();
		achieves.achieveables = new[] { "Welcome|Start the game", "Signed In|Sign in to Game Jolt", "Long Way|Hop 100 rows", "Longer Way|Hop 200 rows",
			"Far Out|Hop 350 rows", "Marathon|Hop 500 rows", "Legend|Hop 750 rows", "Crusher|See three enemies crushed", "Night Owl|Hop until night falls",
			"Seen It All|Die every way there is", "Shopper|Buy a new look", "Saver|Collect 50 coins", "Collector|Collect 100 coins", "Hoarder|Collect 200 coins" }
			.Select((s, i) => new AchievementTracker.Achievement { myName = s.Split('|')[0], desc = s.Split('|')[1], hiddenDesc = "???",
				sprite = new Sprite(), maxCounter = i == 7 ? 3 : 0, trophyID = i + 1 }).ToArray();
		//counter is the price, maxCounter the skin, or -1 for the hard-mode entry.
		achieves.unlockables = new[] { ("Hard Mode", 20, -1, true), ("Red Paper", 10, 1, false), ("Blue Paper", 25, 2, false),
			("Gold Paper", 50, 3, true), ("Paper Crane", 100, 4, true) }
			.Select(u => new AchievementTracker.Achievement { myName = u.Item1, desc = "Costs " + u.Item2 + " coins", hiddenDesc = "Keep playing to find out",
				sprite = new Sprite(), counter = u.Item2, maxCounter = u.Item3, hidden = u.Item4 }).ToArray();
		achieves.skins = Plain("Skin", 5);
		achieves.unlockColors = new[] { Color.white, Color.green, Color.red, new Color(0.5f, 1, 0.5f), Color.black, new Color(0.5f, 0.5f, 0.5f), Color.white };
		achieves.hiddenSprite = new Sprite();
		GameObject entry = new GameObject("UnlockEntry");
		entry.AddComponent<Image>();
		ListButton button = entry.AddComponent<ListButton>();
		button.UItext = new[] { Label("Name", entry.transform), Label("Desc", entry.transform), Label("Price", entry.transform),
			Label("Mark", Make("MarkBox", entry.transform).transform) };
		button.icon = Make("Icon", entry.transform).AddComponent<Image>();
		achieves.unlockPrefab = Engine.MakePrefab(entry);
		return Engine.MakePrefab(saved);
	}

	/// <summary>A unit with its body, model, collider, void to fall into and debris physics; the player and the enemies.</summary>
	static Unit MakeUnit(GameObject root, GameManager gm)
	{
		Unit unit = root.AddComponent<Unit>();
		unit.gameManager = gm;
		unit.myTrans = root.transform;
		unit.rigid = root.AddComponent<Rigidbody>();
		unit.rigid.isKinematic = true;
		unit.myCol = Box(Make("Collider", root.transform), Vector3.up * 0.25f, Vector3.one * 0.5f);
		unit.myModel = Make("Model", root.transform);
		unit.HP = unit.maxHP = 1;
		unit.speed = 4;
		unit.hopMove = true;
		unit.baseLayers = BaseMask;
		unit.otherLayers = OtherMask;
		unit.zoneRef = new[] { Make("Zone", root.transform), Make("Void", root.transform, "Hazard", Water) };
		unit.moveSounds = new[] { Clip("Hop") };
		unit.atkSounds = new[] { Clip("Attack") };
		unit.deathFX = unit.gibs = new GameObject[0];
		Death death = root.AddComponent<Death>();
		death.gameManager = gm;
		death.myTrans = root.transform;
		death.rigid = unit.rigid;
		death.myCol = unit.myCol;
		death.enabled = false;
		return unit;
	}

	/// <summary>An enemy: its hurt zone, a child on layer 8 tagged Hazard, spares other enemies.</summary>
	static GameObject Enemy(GameManager gm, AIController.AItype type, params Vector2[] moveDirs)
	{
		GameObject root = Make("Enemy" + type, null, "Enemy");
		Unit unit = MakeUnit(root, gm);
		unit.hurtZone = Box(Make("HurtZone", root.transform, "Hazard", HurtZone), Vector3.up * 0.25f, new Vector3(0.8f, 0.5f, 0.8f));
		unit.baseCollision = unit.hurtZone.GetComponent<Collider>();
		AIController ai = root.AddComponent<AIController>();
		ai.myUnit = unit;
		ai.myAItype = type;
		ai.maxTurn = 1;
		ai.moveDirs = moveDirs;
		return Engine.MakePrefab(root);
	}

	/// <summary>A piece that flies off when a unit dies.</summary>
	static GameObject Debris(string name, Transform parent, GameManager gm)
	{
		GameObject piece = Make(name, parent);
		Death death = piece.AddComponent<Death>();
		death.gameManager = gm;
		death.myTrans = piece.transform;
		death.rigid = piece.AddComponent<Rigidbody>();
		death.rigid.isKinematic = true;
		death.myCol = Box(Make("Collider", piece.transform), Vector3.zero, Vector3.one * 0.3f);
		piece.SetActive(false);
		return piece;
	}

	/// <summary>A tile whose top is at its position's height, ground level for the ground tiles.</summary>
	static GameObject Tile(string name, int layer, string tag = "Untagged") =>
		Engine.MakePrefab(Box(Make(name, null, tag, layer), new Vector3(0, -0.25f, 0), new Vector3(1, 0.5f, 1)));

	/// <summary>The water strip: seven lanes wide, its top just under the ground's.</summary>
	static GameObject WaterStrip()
	{
		GameObject water = Box(Make("Water", null, "Hazard", Water), Vector3.zero, new Vector3(7, 0.1f, 1));
		water.transform.position = new Vector3(0, -0.1f, 0);
		return Engine.MakePrefab(water);
	}

	/// <summary>A block filling its tile: rocks (shaped by FixRock through their MeshFilter) and walls.</summary>
	static GameObject Block(string name, string tag) => Engine.MakePrefab(Box(Make(name, null, tag, Ground), Vector3.zero, Vector3.one));

	static GameObject Rock()
	{
		GameObject rock = Block("Rock", "ObstacleUnwalkable");
		rock.AddComponent<MeshFilter>().mesh = new Mesh();
		return rock;
	}

	/// <summary>A ground tile with a spinning blade: a hub over it and arms that sweep the tiles beside it.</summary>
	static GameObject Spinner(string name, params float[] arms)
	{
		GameObject root = Tile(name, Ground);
		GameObject blade = Box(Make("Blade", root.transform, "HazardUnwalkable", Blade), Vector3.zero, new Vector3(0.5f, 0.2f, 0.5f));
		blade.transform.localPosition = new Vector3(0, 0.3f, 0);
		blade.AddComponent<MySpin>();
		Anim(blade, "Spin");
		foreach (float x in arms)
			Box(Make("Arm", blade.transform, "HazardUnwalkable", Blade), Vector3.zero, new Vector3(0.5f, 0.2f, 0.5f)).transform.localPosition = new Vector3(x, 0, 0);
		return root;
	}

	/// <summary>A falling tile over water (layer 4, so the builder puts water under it), tagged Mover so it hears DoMover.</summary>
	static GameObject FallingTile(GameManager gm)
	{
		GameObject tile = Tile("FallingTile", Water, "Mover");
		Crumbler crumbler = tile.AddComponent<Crumbler>();
		crumbler.crumbleTime = 1;
		crumbler.resetTime = 3;
		crumbler.dunkFX = gm.splash;
		return tile;
	}

	/// <summary>A flipper over water: each flip swaps its front (safe, on top) and back (stab) faces,
	/// and midway neither covers the tile, leaving FlipperWater.</summary>
	static GameObject FlipperTile()
	{
		GameObject root = Make("Flipper", null, "Hazard", Water);
		Flipper flipper = root.AddComponent<Flipper>();
		flipper.myTrans = root.transform;
		flipper.frequency = 3;
		flipper.shakeTime = 0.5f;
		Box(Make("FlipperFront", root.transform, "Untagged", Ground), Vector3.zero, new Vector3(0.2f, 0.2f, 1)).transform.localPosition = new Vector3(0, 0.15f, 0);
		Box(Make("FlipperBack", root.transform, "Hazard", Ground), Vector3.zero, new Vector3(0.2f, 0.2f, 1)).transform.localPosition = new Vector3(0, -0.15f, 0);
		Box(Make("FlipperWater", root.transform, "Hazard", Water), Vector3.zero, new Vector3(0.1f, 0.1f, 1));
		return Engine.MakePrefab(root);
	}

	/// <summary>A fan whose wind reaches over the tile it blows to and a little above the ground, so a unit is carried the whole way.</summary>
	static GameObject Fan()
	{
		GameObject fan = Box(Make("Fan", null, "Mover", Other), new Vector3(0, -0.24f, 0.5f), new Vector3(1, 0.5f, 2));
		Blower blower = fan.AddComponent<Blower>();
		blower.speed = 2;
		blower.blowDir = Vector3.forward;
		return Engine.MakePrefab(fan);
	}

	static GameObject Coin()
	{
		GameObject coin = Make("Coin");
		coin.transform.position = new Vector3(0, 0.3f, 0);
		coin.AddComponent<MySpin>();
		Box(Make("Pickup", coin.transform, "Pickup", Other), Vector3.zero, Vector3.one * 0.5f);
		return Engine.MakePrefab(coin);
	}

	/// <summary>A log to ride, shot by a log launcher or laid on water by the level; its other tiles refer to it.</summary>
	static GameObject Log(string name, int length, GameObject[] gibs)
	{
		GameObject log = Box(Make(name, null, "Mover", Other), new Vector3(0, -0.05f, 0), new Vector3(1, 0.2f, 1));
		Mover mover = log.AddComponent<Mover>();
		mover.myTrans = log.transform;
		mover.myAnim = Anim(log, "Bob");
		mover.speed = 1.5f;
		mover.moveDirs = new Vector2[0];
		mover.FXTrails = new GameObject[0];
		mover.gibs = gibs;
		mover.sounds = new[] { Clip("LogLand") };
		for (int i = 1; i < length; i++)
		{
			GameObject part = Box(Make(name + "Part", log.transform, "Mover", Other), new Vector3(0, -0.05f, 0), new Vector3(1, 0.2f, 1));
			part.transform.localPosition = new Vector3(i, 0, 0);
			part.AddComponent<MoverReference>().myMover = mover;
		}
		return Engine.MakePrefab(log);
	}

	/// <summary>Half a log, thrown when a rider goes off the edge with it; gone when it lands.</summary>
	static GameObject LogGib(string name, GameManager gm)
	{
		GameObject piece = Debris(name, null, gm);
		piece.SetActive(true);
		piece.GetComponent<Rigidbody>().isKinematic = false;
		piece.AddComponent<DestroyTimer>().collisionDestroy = true;
		return Engine.MakePrefab(piece);
	}

	/// <summary>A turret or log launcher at the row's edge, firing along the row.</summary>
	static GameObject Launcher(string name, float dirX, float speed, float height, GameObject proj)
	{
		GameObject launcher = Box(Make(name, null, "UnWalkable", Ground), new Vector3(0, 0.25f, 0), new Vector3(1, 0.5f, 1));
		FireProjectile fire = launcher.AddComponent<FireProjectile>();
		fire.myTrans = launcher.transform;
		fire.myAudio = launcher.AddComponent<AudioSource>();
		fire.sounds = new[] { Clip(name + "Fire") };
		fire.chargeSounds = new[] { Clip(name + "Charge") };
		fire.proj = proj;
		fire.projSpeed = speed;
		fire.fireDelay = new Vector2(3, 3);
		fire.dir = new Vector2(dirX, 0);
		fire.offset = new Vector3(0, height, 0);
		return Engine.MakePrefab(launcher);
	}
	#endregion

	#region Helpers
	static GameObject Make(string name, Transform parent = null, string tag = "Untagged", int layer = 0)
	{
		GameObject go = new GameObject(name) { tag = tag, layer = layer };
		go.transform.SetParent(parent, false);
		return go;
	}

	static GameObject Box(GameObject go, Vector3 center, Vector3 size)
	{
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.center = center;
		box.size = size;
		return go;
	}

	static Text Label(string name, Transform parent = null) => Make(name, parent).AddComponent<Text>();

	static Animation Anim(GameObject go, string state)
	{
		Animation anim = go.AddComponent<Animation>();
		anim.AddClip(new AnimationClip { length = 0.25f }, state);
		return anim;
	}

	static AudioClip Clip(string name, float length = 1) => new AudioClip { name = name, length = length };

	static AudioClip[] Clips(string name, int count) => Enumerable.Range(0, count).Select(i => Clip(name + i)).ToArray();

	/// <summary>Prefabs with nothing to test: scenery, edges, markers, skins.</summary>
	static GameObject Plain(string name) => Engine.MakePrefab(new GameObject(name));

	static GameObject[] Plain(string name, int count) => Enumerable.Range(0, count).Select(i => Plain(name + i)).ToArray();

	/// <summary>An effect that goes a second after it appears.</summary>
	static GameObject Fx(string name)
	{
		GameObject fx = new GameObject(name);
		fx.AddComponent<DestroyTimer>().delay = 1;
		return Engine.MakePrefab(fx);
	}
	#endregion
}
