/*
 * Plays the game end to end through Host, one test per job. Each test boots on a seed, sends Do
 * commands (hop keys, waits in seconds, clicks, toggles, sliders and dropdowns), then checks the
 * text Do returns along with GameManager, SaveOptions and the scene objects. Play and Run wrap the
 * usual boot and command chains. Held finds spawned tiles by holder, row and lane, and Stored
 * reads the data store through a callback and one Engine.Step. Every test but the last ends by
 * requiring Engine.errors to be empty; the last only rejects logged exceptions.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>One test for each job in shared/JOBS.md, played through the example's host as a player would.</summary>
public class JobTests
{
	/// <summary>Boots on the seed, optionally on another level of the list, closes the sign-in window and the licence menu.</summary>
	static Host Play(int seed, int level = -1)
	{
		Host host = new Host(seed);
		// Five seconds take the boot past the logos to the open sign-in window, as the first test
		// checks.
		host.Do("wait 5");
		if (level >= 0)
			host.Game.savedOptions.curLevel = host.Game.savedOptions.levels[level];
		// "close" shuts the sign-in window and opens the main menu; the "w" after it only
		// dismisses the licence menu and moves nothing, as the first test shows with "d".
		host.Do("close");
		host.Do("w");
		return host;
	}

	/// <summary>Runs the commands, separated by commas, and joins what each returned.</summary>
	static string Run(Host host, string commands) => string.Concat(commands.Split(',').Select(c => host.Do(c.Trim())));

	/// <summary>The first "name(Clone)" under the holder on row z, and lane x when given.</summary>
	static GameObject Held(GameManager gm, int holder, string name, float z, float? x = null) =>
		gm.holders[holder].transform.Cast<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name + "(Clone)" &&
			Mathf.Abs(g.transform.position.z - z) < 0.1f && (x == null || Mathf.Abs(g.transform.position.x - x.Value) < 0.1f));

	/// <summary>What the Game Jolt data store holds for the signed-in user, read the way the game reads it.</summary>
	static string Stored(string key)
	{
		string value = null;
		// The callback fills value only when the request is processed; the single Engine.Step is
		// the frame it must arrive in, or null is returned.
		GameJolt.API.DataStore.Get(key, false, v => value = v);
		Engine.Step();
		return value;
	}

	[Fact]
	public void BootShowsLogosSignInAndLicenceThenLaterBootsPlayAtOnce()
	{
		// Not booted through Play, because this test checks each boot stage itself.
		Host host = new Host(2);
		Assert.Contains("sign-in window: open", host.Do("wait 5"));
		GameManager gm = host.Game;
		SaveOptions saved = gm.savedOptions;
		// After five seconds the second logo item is switched off.
		Assert.False(gm.logoItems[1].gameObject.activeSelf);
		Assert.Equal(7, saved.levels.Count);
		Assert.Equal("BootMusic", saved.GetComponent<AudioSource>().clip.name);
		Assert.Contains("menu 1 MainMenu: open", host.Do("close"));
		// Closing the window without signing in leaves the Game Jolt API off.
		Assert.False(gm.useGameJoltAPI);
		Assert.DoesNotContain("player", host.Do("d"));//The first key only closes the licence.
		Assert.Contains("player: (0, 1) HP 1", host.Do("w"));
		// Two seconds into play the saved options' audio source has moved from BootMusic to the
		// loop clip.
		host.Do("wait 2");
		Assert.Same(gm.musicLoop, saved.GetComponent<AudioSource>().clip);
		// Changed on the saved options object; the restart shows it in MoveTimeNum and, by
		// Assert.Same, keeps that same object, with no main menu on the way.
		saved.moveTime = 0.3f;
		string reboot = Run(host, "click CallRestart, wait 1");
		Assert.Contains("MoveTimeNum: 0.3", reboot);
		Assert.DoesNotContain("MainMenu: open", reboot);
		Assert.Same(saved, host.Game.savedOptions);
		// After a restart one hop plays at once, with no licence key first.
		Assert.Contains("player: (0, 1) HP 1", host.Do("w"));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void LevelBuildingPlacesEveryTileOfTheFirstLevel()
	{
		Host host = Play(2);
		GameManager gm = host.Game;
		LevelEditor editor = gm.GetComponent<LevelEditor>();
		Assert.Equal(new[] { "Meadow", "Brook", "Rocky Pass", "Spin Cycle", "Flip Side", "Night Run", "The Gauntlet" }, gm.savedOptions.levels.Select(l => l.name));
		Assert.Equal(new[] { 1, 2, 3, 5, 7, 9, 10 }, gm.savedOptions.levels.Select(l => l.difficulty));
		// Seed 2 starts on list entry 1, Brook, shown as the run's first level.
		Assert.Equal("Welcome to Level 1 Brook", gm.UItext[1].text);
		// col counts columns laid from zero, so 22 means rows z 0 to 21 are built.
		Assert.Equal(22, editor.col);
		Assert.NotNull(Held(gm, 1, "DarkGrass", 0, 0));
		Assert.NotNull(Held(gm, 1, "Grass", 1, 0));
		// The rock at lane -2 of row 2 is the one the hopping test bumps into.
		GameObject rock = Held(gm, 1, "Rock", 2, -2);
		Assert.Equal("ObstacleUnwalkable", rock.tag);
		Assert.Same(editor.rocks[0], rock.GetComponent<MeshFilter>().mesh);
		Assert.NotNull(Held(gm, 4, "Coin", 2, 2));
		Assert.NotNull(Held(gm, 1, "Water", 3, 0));
		Assert.NotNull(Held(gm, 5, "Edge1", 3, 0));//The bank facing the grass row before the water.
		Assert.NotNull(Held(gm, 3, "Log6", 3, 0));
		// The log on row 9 has a single move step of four lanes along x.
		Assert.Equal(new[] { new Vector2(4, 0) }, Held(gm, 3, "Log6", 9).GetComponent<Mover>().moveDirs);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void HoppingScoresForwardRowsStopsAtRocksAndCountsABeatenLevel()
	{
		Host host = Play(2);
		GameManager gm = host.Game;
		SaveOptions saved = gm.savedOptions;
		// Each first hop onto a new row adds a point: z 1 gives 1, z 2 gives 2.
		Assert.Contains("Score: 1", host.Do("w"));
		Assert.Contains("Score: 2", host.Do("w"));
		Assert.Equal(43, gm.sunRot);
		gm.otherToggles[3].interactable = true;//As once level 4 is reached.
		Run(host, "toggle 3, wait 1");
		Assert.Equal(1, gm.player.HP);//Hard mode switched on mid-run waits for the next row.
		Assert.True(gm.GetComponent<LevelEditor>().col > 22);//The next level is built ahead.
		Assert.Contains("player: (-1, 2) HP 1", Run(host, "a, a"));//The second hop is into a rock.
		// Hopping back to a row already passed adds nothing, so no Score text appears.
		Assert.DoesNotContain("Score", host.Do("s"));
		// Traced: (0, 2), left to (-1, 2), blocked by the rock at lane -2, then back to (-1, 1).
		Assert.True(gm.player.myTrans.position == new Vector3(-1, 0, 1));
		// Placed on Brook's last built row, z 21, so the next hop crosses into the following
		// level.
		gm.player.myTrans.position = new Vector3(0, 0, 21);
		Assert.Contains("Welcome to Level 2 Rocky Pass", host.Do("w"));
		Run(host, "toggle 3, wait 16, toggle 3, wait 1");
		Assert.Equal(1, gm.player.HP);//Switched on again, it waits for the next row too.
		// Reaching Rocky Pass beat one level and set the highest level reached to 2.
		Assert.Equal(1, saved.beatenLevels);
		Assert.Equal(2, saved.highScoreLevel);
		Assert.NotNull(GameObject.Find("LevelBeaten(Clone)"));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void CoinsCountRefillTheHardModeTimerAndGo()
	{
		Host host = Play(1);
		GameManager gm = host.Game;
		gm.otherToggles[3].interactable = true;//As once level 4 is reached.
		host.Do("toggle 3");
		// Four hops from (0, 0) reach (0, 4); the timer is read before any coin.
		Run(host, "w, w, w, w");
		float timer = gm.deathDel;
		// Left to (-1, 4) takes the coin there, which adds time to deathDel.
		Assert.Contains("Coins: 1c", host.Do("a"));
		Assert.True(gm.deathDel > timer);
		// Traced: back to (0, 4), up to (0, 5) and (0, 6), then right to the second coin at (1,
		// 6).
		Assert.Contains("Coins: 2c", Run(host, "d, w, w, d"));
		host.Do("wait 1");
		Assert.Equal(2, gm.scoreCoins);
		// A second later both taken coins are gone from holder 4.
		Assert.Null(Held(gm, 4, "Coin", 4, -1));
		Assert.Null(Held(gm, 4, "Coin", 6, 1));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void DrowningShowsTheMessageRecordsTheDeathAndOpensTheScoreMenu()
	{
		Host host = Play(2);
		SaveOptions saved = host.Game.savedOptions;
		// Traced: (0, 1), (0, 2), right to (1, 2), then into the water row at (1, 3); the message
		// is one of two.
		string death = Run(host, "w, w, d, w");
		Assert.True(death.Contains("Message: You fell into the drink.") || death.Contains("Message: Sadly paper cannot swim."));
		// Score 2: the hop into the water does not count.
		Assert.Contains("YouScored: You scored 2!", death);
		Assert.Equal(1, saved.deaths);
		// deathScore index 2 holds the water deaths.
		Assert.Equal(1, saved.deathScore[2]);
		// The death spot is the water tile's lane and row, with y at -0.1.
		Assert.True(saved.lastDeathPos == new Vector3(1, -0.1f, 3));
		Assert.Equal(string.Empty, host.Game.UItext[4].text);
		// The score menu opens two seconds after the death; space then reloads the scene and the
		// LastDeath marker stands at the saved spot.
		Assert.Contains("menu 4 ScoreMenu: open", host.Do("wait 2"));
		Assert.Contains("scene loaded", host.Do("space"));
		Assert.True(GameObject.Find("LastDeath(Clone)").transform.position == saved.lastDeathPos);
		// The same route scores 2 again, equal to the best so far.
		Assert.Contains("Record: You matched your last high score!", Run(host, "wait 1, w, w, d, w"));
		Assert.Equal(2, saved.deaths);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void EnemiesCycleChaseAndKillAndACrushedOneCountsAPoint()
	{
		// Seed 1 on entry 6, The Gauntlet.
		Host host = Play(1, 6);
		GameManager gm = host.Game;
		// The cycling enemy on row 5 steps three lanes right, then three back.
		Transform movey = Held(gm, 0, "EnemyMoveCycle", 5).transform;
		Assert.Equal(new[] { Vector2.right, Vector2.right, Vector2.right, Vector2.left, Vector2.left, Vector2.left },
			movey.GetComponent<AIController>().moveDirs);
		float x = movey.position.x;
		// The player is put on row 16, beside the water the stationary enemy is moved into.
		gm.player.myTrans.position = new Vector3(0, 0, 16);
		Held(gm, 0, "EnemyStationary", 18).transform.position = new Vector3(-1, 0, 13);//Into the water beside the player.
		host.Do("wait 1");
		// One second is enough for the cycling enemy to leave its lane.
		Assert.NotEqual(x, movey.position.x);
		Assert.NotNull(GameObject.Find("EnemyMove(Clone)"));
		// Achievement 7's counter reaches 1 once that enemy is in the water.
		Assert.Equal(1, gm.achieves.achieveables[7].counter);
		// Within three more seconds a chasing enemy kills the player; deathScore index 8 counts
		// it.
		Assert.Contains("Chasey", host.Do("wait 3"));
		Assert.Equal(1, gm.savedOptions.deathScore[8]);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void FansBlowLaunchedLogsCarryAndTheSeaTakesTheRider()
	{
		// Seed 1 on entry 4, Flip Side, with a flipper at (-2, 2) in holder 3.
		Host host = Play(1, 4);
		GameManager gm = host.Game;
		Transform flipper = Held(gm, 3, "Flipper", 2, -2).transform;
		Quaternion turn = flipper.rotation;
		// Traced: left to (-1, 0), four hops to (-1, 4), and within the second the fan carries the
		// player on to (-1, 5).
		Run(host, "a, w, w, w, w, wait 1");
		Assert.True(gm.player.myTrans.position == new Vector3(-1, 0, 5));//The fan blew the player a row on.
		Assert.NotEqual(turn, flipper.rotation);
		host.Do("d");//Then waits for a launched log to come near.
		// Steps at most 200 frames until something tagged Mover is at (-0.3, 0, 6), just ahead of
		// the player at (0, 5); a null from CheckOther counts as no log yet.
		for (int i = 0; i < 200 && gm.player.CheckOther(new Vector3(-0.3f, 0, 6))?.tag != "Mover"; i++)
			Engine.Step();
		// Hopping forward lands on the log, which becomes the player's parent and carries it along
		// x.
		host.Do("w");
		GameObject log = gm.player.myMover;
		Assert.Same(log.transform, gm.player.myTrans.parent);
		float x = gm.player.myTrans.position.x;
		host.Do("wait 1");
		Assert.True(gm.player.myTrans.position.x > x + 1);
		// Steps until the player is dead; by then the log is destroyed and its debris spawned.
		for (int i = 0; i < 200 && gm.player.HP > 0; i++)
			Engine.Step();
		Assert.False(log);
		Assert.NotNull(GameObject.Find("LogGib0(Clone)"));
		string death = host.Do("wait 1");
		// The sea death shows one of two messages and counts under deathScore index 1.
		Assert.True(death.Contains("Shark Attack!") || death.Contains("The sea is a dangerous place."));
		Assert.Equal(1, gm.savedOptions.deathScore[1]);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void TheEndZoneWinsAndRestarts()
	{
		Host host = Play(1, 6);
		// From row 23 one hop enters the end zone.
		host.Game.player.myTrans.position = new Vector3(0, 0, 23);
		Assert.Contains("Message: YOU WON.", host.Do("w"));
		// Two seconds after the win the scene reloads, and no death is counted.
		Assert.Contains("scene loaded", host.Do("wait 2"));
		Assert.Equal(0, host.Game.savedOptions.deaths);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AKeyRestartsTheLevelAndTheRestartButtonTheNextInANewBag()
	{
		Host host = Play(2);
		SaveOptions saved = host.Game.savedOptions;
		Run(host, "w, w, d, w, wait 2");
		Assert.Contains("scene loaded", host.Do("w"));//A hop key on the score menu restarts too.
		// A death keeps the same level, Brook.
		Assert.Equal("Brook", saved.curLevel.name);
		Run(host, "wait 1, w, w, d, w, wait 2");
		// Cloned so later changes to levelBag leave the copy as it was.
		int[] bag = (int[])saved.levelBag.Clone();
		// The Restart button moves on to a fresh bag: the old one goes to oldBag and play starts
		// on the new bag's head.
		Assert.Contains("scene loaded", Run(host, "click Restart, wait 0.5"));
		Assert.Equal(bag, saved.oldBag);
		Assert.Same(saved.levels[saved.levelBag[0]], saved.curLevel);
		// Both drownings are counted; the score is back to zero.
		Assert.Equal(2, saved.deaths);
		Assert.Equal(0, host.Game.scoreMove);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void PauseMenusLinksDevPanelAndQuit()
	{
		Host host = Play(2);
		GameManager gm = host.Game;
		gm.Pause();//The pause button; the key pressed while its menu slides in is ignored.
		host.Do("escape");
		// While paused, time stands still and hop keys give no player line.
		Assert.True(gm.paused);
		Assert.Equal(0, Time.timeScale);
		Assert.DoesNotContain("player", host.Do("w"));
		// GameOptions opens the options panel, UIholders[8], from the pause menu.
		host.Do("click GameOptions");
		Assert.True(gm.UIholders[8].activeSelf);
		// Escape closes the pause menu together with the options and restores time.
		Assert.Contains("menu 3 PauseMenu: closed", host.Do("escape"));
		Assert.False(gm.gameOptions);
		Assert.Equal(1, Time.timeScale);
		// Backspace toggles the pause menu open and shut, as the tip button does for the tip.
		Assert.Contains("menu 3 PauseMenu: open", host.Do("backspace"));
		Assert.Contains("menu 3 PauseMenu: closed", host.Do("backspace"));
		Assert.Contains("menu 7 Tip: open", host.Do("click ShowTip"));
		Assert.Contains("menu 7 Tip: closed", host.Do("click ShowTip"));
		Assert.Contains("menu 1 MainMenu: open", host.Do("click MainMenu"));
		// The newsletter link is written to Console.Out, so the console is captured for the click
		// and restored before the check.
		StringWriter links = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(links);
		host.Do("click NewsLetter");
		Console.SetOut(console);
		Assert.StartsWith("http://newsletter.example/subscribe", links.ToString());
		// The backtick key opens the dev options, and ShowOptions closes them.
		Assert.Contains("menu 0 DevOptions: open", host.Do("`"));
		Assert.Contains("menu 0 DevOptions: closed", host.Do("click ShowOptions"));
		// Quit is seen only through Engine.quit.
		host.Do("click Quit");
		Assert.True(Engine.quit);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void OptionsChangeControlsAndHardModeKillsWhenTheTimerRunsOut()
	{
		Host host = Play(2);
		GameManager gm = host.Game;
		// Slider 0 is the move time, and its value reaches the player's moveDelay.
		Assert.Contains("MoveTimeNum: 0.3", host.Do("slider 0 0.3"));
		Assert.Equal(0.3f, gm.player.GetComponent<PlayerController>().moveDelay);
		// Slider 2 at 0 shows 0 and sets the SFXVol mixer parameter to -80.
		Assert.Contains("VolumeNum: 0", host.Do("slider 2 0"));
		Assert.True(gm.mixers[1].GetFloat("SFXVol", out float volume) && volume == -80);
		host.Do("dropdown 2");
		Assert.Equal(2, QualitySettings.GetQualityLevel());
		// Toggles 4 to 6 change the frame rate, the control scheme and the camera view, each
		// echoed in its label.
		Assert.Contains("FPS: 50.00", host.Do("toggle 4"));
		Assert.Contains("ControlScheme: Scheme B", host.Do("toggle 5"));
		Assert.Contains("CameraView: View B", host.Do("toggle 6"));
		// After these, holder 4 is inactive and enemy hopping is on.
		Run(host, "toggle 0, toggle 2, click HopEnemies");
		Assert.False(gm.holders[4].activeSelf);
		Assert.True(gm.player.GetComponent<PlayerController>().enemyHop);
		host.Do("toggle 3");//Refused before level 4.
		Assert.False(gm.savedOptions.deathTimer);
		gm.otherToggles[3].interactable = true;
		// Once interactable, the toggle turns hard mode on: ten seconds a refill, and the timer
		// slider shown.
		host.Do("toggle 3");
		Assert.Equal(10, gm.deathDelAdd);
		Assert.True(gm.timeSlider.gameObject.activeSelf);
		// With scheme B and view B set, the right key hops forward to (0, 1).
		Assert.Contains("player: (0, 1) HP 1", host.Do("right"));
		// Ten seconds without a hop run the timer out; the slider shows its third colour and
		// deathScore index 9 counts it.
		string death = host.Do("wait 10");
		Assert.True(death.Contains("You ran out of time!") || death.Contains("You stopped moving too long."));
		Assert.Equal(gm.timeSliderColors[2], gm.timeSliderParts[0].color);
		Assert.Equal(1, gm.savedOptions.deathScore[9]);
		host.Do("toggle 1");//Real-time hazards start on, so one press turns them off.
		Assert.False(gm.holders[6].activeSelf);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void StatsShowTheBestsTheMostFrequentDeathAndTheHighestLevel()
	{
		Host host = Play(2);
		SaveOptions saved = host.Game.savedOptions;
		saved.deathScore = new[] { 0, 1, 0, 1, 1, 1, 1, 1, 1, 2 };//Every cause but water met on earlier runs.
		saved.highScoreLevel = 3;
		// The drowning fills the last zero (water, index 2, becomes 1); the timer's 2 stays
		// largest, hence MostDeaths: Timer.
		Run(host, "w, w, d, w, wait 2");
		string stats = host.Do("click StatsScreen");
		Assert.Contains("StatsBest: Distance: 2m\nCoins: 0", stats);
		Assert.Contains("MostDeaths: Timer", stats);
		Assert.Contains("HighestLevel: 3", stats);
		// With every cause now met, achievement 9 is earned; a second click returns to the score
		// menu.
		Assert.True(host.Game.achieves.achieveables[9].earned);
		Assert.Contains("menu 4 ScoreMenu: open", host.Do("click StatsScreen"));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void TheShopSellsSkinsAndHardModeButNotBeyondTheCoins()
	{
		Host host = Play(2);
		GameManager gm = host.Game;
		SaveOptions saved = gm.savedOptions;
		AchievementTracker.Achievement[] shop = gm.achieves.unlockables;
		saved.lifetimeCoins = 40;
		saved.lifetimeBeatenLevels = 4;
		Run(host, "w, w, d, w, wait 2");//Beating a level adds 50 coins, and the score menu unhides entries.
		Assert.Equal("Flash", gm.specialButtons[4].GetComponent<Animation>().playing);
		Assert.Contains("unlock 3 Price: 50", host.Do("click UnlockScreen"));
		// 40 coins held plus 50 for beating Brook shows 90c.
		Assert.Equal("90c", gm.UItext[11].text);
		// Item 3 costs 50: 90 less 50 leaves 40.
		Assert.Contains("ShopCoins: 40c", Run(host, "click ClickUnlockable 3, click Unlock"));
		Assert.Equal(3, saved.curSkin);
		Assert.Equal("Skin3(Clone)", gm.player.myModel.name);
		Assert.True(gm.achieves.achieveables[10].earned);
		// Item 0 costs 20: 40 less 20 leaves 20; buying it does not turn hard mode on, choosing it
		// again does.
		Assert.Contains("ShopCoins: 20c", Run(host, "click ClickUnlockable 0, click Unlock"));
		Assert.False(saved.deathTimer);
		host.Do("click ClickUnlockable 0");
		Assert.True(saved.deathTimer);
		Run(host, "click ClickUnlockable 2, click Unlock");//25 coins, 20 left.
		Assert.False(shop[2].earned);
		// Spent: 50 plus 20.
		Assert.Equal(70, saved.spentCoins);
		Assert.True(shop[4].hidden);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void NightFallsAfterTheSunSetsAndTheNightOwlShowsAtTheNextDeath()
	{
		Host host = Play(10);
		GameManager gm = host.Game;
		gm.sunRot = 2;//As after many rows.
		// From sun angle 2, two hops and five seconds bring night: sun colour 1, ambient colour 3
		// and the night effect.
		Run(host, "w, w, wait 5");
		Assert.Equal(gm.sunColor[1], gm.sun.color);
		Assert.Equal(gm.sunColor[3], RenderSettings.ambientLight);
		Assert.NotNull(GameObject.Find("NightFX(Clone)"));
		// At angle 178 two more hops earn achievement 8.
		gm.sunRot = 178;
		Run(host, "w, w");
		Assert.True(gm.achieves.achieveables[8].earned);
		// With four deaths recorded, the next death screen names Night Owl, and the one after
		// shows Fun Fact.
		gm.savedOptions.deaths = 4;
		Assert.Contains("AchievementName: Night Owl", Run(host, "d, wait 2"));
		Assert.Contains("AchievementName: Fun Fact!", Run(host, "space, wait 1, w, w, d, w, wait 2"));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void GameJoltSignInReadsAndWritesStatsUnlocksAndTrophies()
	{
		// Booted without Play, so that signing in happens while the window is open.
		Host host = new Host(2);
		host.Do("wait 5");
		GameJolt.UI.Manager.Instance.signinWindow.SignIn("Ann");
		GameJolt.API.DataStore.Set("lifetimeCoins", "70", false, null);//Saved from another device.
		GameJolt.API.DataStore.Set("Unlocks", "Blue Paper", false, null);
		Assert.Contains("sign-in window: closed", host.Do("wait 1"));
		GameManager gm = host.Game;
		Assert.True(gm.useGameJoltAPI);
		// The 70 stored coins and the Blue Paper unlock set before the window closed are what the
		// game shows.
		Assert.Equal("70c", gm.UItext[10].text);
		Assert.True(gm.achieves.unlockables[2].earned);
		Run(host, "w, w, w, d, w, wait 2");
		// The run's best distance is written to the store as text.
		Assert.Equal("2", Stored("highScoreMove"));
		GameJolt.API.Trophy trophy = null;
		GameJolt.API.Trophies.Get(12, t => trophy = t);
		Engine.Step();
		Assert.True(trophy.Unlocked);//Achievement 11, 50 coins.
		// Red Paper costs 10; Unlocks gets its name appended with no separator, and the worn skin
		// is saved as 1.
		Run(host, "click UnlockScreen, click ClickUnlockable 1, click Unlock");
		Assert.Equal("Blue PaperRed Paper", Stored("Unlocks"));
		Assert.Equal("10", Stored("spentCoins"));
		Assert.Equal("1", Stored("curSkin"));//Red Paper, worn.
		GameJolt.API.DataStore.Set("lifetimeCoins", "5", false, null);//Fewer coins on the other device: its stats are not taken.
		GameJolt.API.DataStore.Set("curSkin", "0", false, null);
		Run(host, "click UnlockScreenBack, space, wait 1");
		// The local skin stays 1.
		Assert.Equal(1, host.Game.savedOptions.curSkin);
		Run(host, "w, w, w, d, wait 2");//Still signed in after the restart.
		// The next run's best, 3, is written too.
		Assert.Equal("3", Stored("highScoreMove"));
		GameJolt.API.Trophies.Get(11, t => trophy = t);
		Engine.Step();
		Assert.True(trophy.Unlocked);//Shopper.
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AnalyticsReportTheLevelTheSettingsAndTheDeath()
	{
		Host host = Play(2);
		// View B, then the drowning route; the four hits are compared in the order sent.
		Run(host, "toggle 6, w, w, d, w");
		Assert.Equal(new[] { "Event GamePlayInfo/LevelComplete/Brook = 1 (non-interaction)", "Event GamePlayInfo/LevelsBeaten/0 = 1 (non-interaction)",
			"Event GamePlayInfo/CameraSettings/Control/Camera = 12 (non-interaction)", "Event GamePlayInfo/DeathTracking/Water = 1 (non-interaction)" },
			Analytics.gua.sentHits.Select(h => h.ToString()));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void TheDevPanelGeneratesPlayableTestLevels()
	{
		Host host = Play(1);
		SaveOptions saved = host.Game.savedOptions;
		Assert.Contains("menu 0 DevOptions: open", host.Do("`"));
		// Each click appends one generated level, named after its list position.
		Run(host, "click GenerateLevel, click GenerateLevel");
		Assert.Equal(new[] { "TestLevel7", "TestLevel8" }, saved.levels.Skip(7).Select(l => l.name));
		LevelEditor.Level level = saved.levels[7];
		Assert.Equal(7, level.pos);
		// The first and last rows are all grass.
		Assert.StartsWith("G,G,G,G,G,G,G,", level.level);
		Assert.EndsWith("G,G,G,G,G,G,G,\n", level.level);
		// Seven codes on each of 52 rows.
		Assert.Equal(52 * 7, level.level.Replace("\n", string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries).Length);
		saved.curLevel = level;
		// Made current, the generated level builds after a restart as level 1, 52 columns long.
		Assert.Contains("Welcome to Level 1 TestLevel7", Run(host, "click CallRestart, wait 1"));
		Assert.Equal(52, host.Game.GetComponent<LevelEditor>().col);
		// Only logged exceptions fail this test; other logged errors are allowed.
		Assert.DoesNotContain(Engine.errors, e => e.Contains("Exception"));
	}
}
