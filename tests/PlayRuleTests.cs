/*
 * Exercises gameplay rules by booting a game through Host, placing prefabs from the level editor's
 * lists at chosen coordinates, then advancing time with Engine.Run or Engine.Step and asserting on
 * positions, UI texts, saved options and achievement state. Every test starts from its own Boot
 * call. Small helpers place objects (Put), find named children (Child), make tagged objects
 * (Tagged), kill the player by a given cause (Kill) and run the high-score coroutine (Score), so
 * each test body reads as a timeline of inputs and expected results.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayRuleTests
{
	/// <summary>
	/// Builds a host with argument 1 and sends it "wait 5" then "close" before returning its
	/// GameManager, so each test works against a game that has already gone through those commands.
	/// </summary>
	static GameManager Boot()
	{
		Host host = new Host(1);
		host.Do("wait 5");
		host.Do("close");
		return host.Game;
	}

	static LevelEditor Editor(GameManager gm) => gm.GetComponent<LevelEditor>();

	/// <summary>
	/// Keeps the prefab's own height and rotation and only sets x and z, so placed tiles and units
	/// sit at the level the prefab defines.
	/// </summary>
	static GameObject Put(GameObject prefab, float x, float z) =>
		Object.Instantiate(prefab, new Vector3(x, prefab.transform.position.y, z), prefab.transform.rotation);

	/// <summary>
	/// Searches direct children only; First throws when no child has the name, so a renamed prefab
	/// part fails the test at once.
	/// </summary>
	static GameObject Child(GameObject root, string name) => root.transform.Cast<Transform>().First(t => t.name == name).gameObject;

	/// <summary>
	/// The object's name equals its tag; CommonCheck is only fed tags here, so nothing else is set.
	/// </summary>
	static GameObject Tagged(string tag) => new GameObject(tag) { tag = tag };

	[Fact]
	public void CommonCheckRefusesUnwalkableTagsAlwaysAndEachFlaggedTagOnlyWhenAsked()
	{
		Unit player = Boot().player;
		foreach (string tag in new[] { "UnWalkable", "HazardUnwalkable", "ObstacleUnwalkable" })
			Assert.False(player.CommonCheck(Tagged(tag), false, false, false, false));
		// For ("Hazard", 1) the first call passes false, true, false, false and must be refused;
		// the second passes true, false, true, true and must be accepted.
		foreach ((string tag, int flag) in new[] { ("EnemyMovement", 0), ("Hazard", 1), ("Mover", 2) })
		{
			GameObject tile = Tagged(tag);
			Assert.False(player.CommonCheck(tile, flag == 0, flag == 1, flag == 2, false));
			Assert.True(player.CommonCheck(tile, flag != 0, flag != 1, flag != 2, true));
		}
		Assert.True(player.CommonCheck(Tagged("Untagged"), true, true, true, true));
	}

	/// <summary>
	/// HP is set to 1 so one point of damage kills; the caller gets the message from UItext[1]
	/// while this helper checks HP reaches 0 and deathScore[record] rises by exactly one.
	/// </summary>
	static string Kill(GameManager gm, GameObject cause, int record)
	{
		int before = gm.savedOptions.deathScore[record];
		gm.player.HP = 1;
		gm.player.Hurt(cause, 1);
		Assert.Equal(0, gm.player.HP);
		Assert.Equal(before + 1, gm.savedOptions.deathScore[record]);
		return gm.UItext[1].text;
	}

	[Fact]
	public void DeathCheckShowsTheMessageAndCountsTheRecordOfEachCause()
	{
		GameManager gm = Boot();
		LevelEditor editor = Editor(gm);
		// With deathTimer on, deathDel 0.1 s ahead and deathDelAdd 10, running 0.2 s lets the
		// timer expire, which must count under deathScore[9] and show a timeout message.
		gm.savedOptions.deathTimer = true;
		gm.deathDelAdd = 10;
		gm.deathDel = Time.time + 0.1f;
		Engine.Run(0.2f);
		Assert.Contains(gm.UItext[1].text, new[] { "You ran out of time!", "You stopped moving too long." });
		Assert.Equal(1, gm.savedOptions.deathScore[9]);
		// Switched off so the timer cannot kill the player during the cause checks below.
		gm.savedOptions.deathTimer = false;

		Assert.Contains(Kill(gm, Put(editor.prefabs[2], 0, 30), 2), new[] { "You fell into the drink.", "Sadly paper cannot swim." });
		// A water death stores a lastDeathPos whose y is -0.1.
		Assert.Equal(-0.1f, gm.savedOptions.lastDeathPos.y);
		GameObject flipper = Put(editor.prefabs[7], 20, 30);
		// Both FlipperWater and FlipperBack count as stabbing under record 3.
		Assert.Equal("You've been stabbed!", Kill(gm, Child(flipper, "FlipperWater"), 3));
		Assert.Equal("You've been stabbed!", Kill(gm, Child(flipper, "FlipperBack"), 3));
		Assert.Equal("You have been blasted.", Kill(gm, Put(editor.launchers[0].GetComponent<FireProjectile>().proj, 20, 30), 4));
		gm.player.gibs = gm.player.gibs.Take(1).ToArray();
		Assert.Contains(Kill(gm, Child(Put(editor.prefabs[4], 20, 30), "Blade"), 5), new[] { "You've been diced.", "You've been sliced." });
		Assert.Contains(Kill(gm, Child(Put(editor.enemies[1], 20, 40), "HurtZone"), 6), new[] { "You were killed by Movey.", "Movey ran into you." });
		Assert.Contains(Kill(gm, Child(Put(editor.enemies[3], 21, 40), "HurtZone"), 7), new[] { "You were killed by Randy.", "Randy found a way." });
		Assert.Contains(Kill(gm, Child(Put(editor.enemies[2], 22, 40), "HurtZone"), 8), new[] { "You were killed by Chasey.", "Chasey killed you." });

		// A cause with no recognised name ("Stone") shows the generic message and adds nothing to
		// deathScore, yet deaths still counts it: timer, water, two flipper parts, projectile,
		// blade, three enemies and the stone make 10.
		int recorded = gm.savedOptions.deathScore.Sum();
		gm.player.HP = 1;
		gm.player.Hurt(new GameObject("Stone"), 1);
		Assert.Equal("You died.", gm.UItext[1].text);
		Assert.Equal(recorded, gm.savedOptions.deathScore.Sum());
		Assert.Equal(10, gm.savedOptions.deaths);

		gm.player.HP = 1;
		// One Engine.Step with the player at (4,0,0) must produce a record-1 death with one of the
		// sea messages.
		gm.player.myTrans.position = new Vector3(4, 0, 0);
		Engine.Step();
		Assert.Contains(gm.UItext[1].text, new[] { "The sea is a dangerous place.", "Shark Attack!" });
		Assert.Equal(1, gm.savedOptions.deathScore[1]);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AnEnemyCrushedNearTheLivingPlayerCountsAchievementPointSeven()
	{
		// Both enemies die by the same water object; the one at (20,20) leaves counter 7 at 0
		// while the one at (20,3) raises it to 1, and deaths staying 0 shows the player was not
		// killed.
		GameManager gm = Boot();
		GameObject water = Put(Editor(gm).prefabs[2], 0, 30);
		Put(Editor(gm).enemies[0], 20, 20).GetComponent<Unit>().Hurt(water, 1);
		Assert.Equal(0, gm.achieves.achieveables[7].counter);
		Unit near = Put(Editor(gm).enemies[0], 20, 3).GetComponent<Unit>();
		near.Hurt(water, 1);
		Assert.Equal(0, near.HP);
		Assert.Equal(1, gm.achieves.achieveables[7].counter);
		Assert.Equal(0, gm.savedOptions.deaths);
	}

	/// <summary>
	/// The caller reads UItext[4] straight after StartCoroutine with no engine step, so HighScore
	/// must write its texts before its first yield.
	/// </summary>
	static string Score(GameManager gm, int moves, int best)
	{
		gm.savedOptions.highScoreMove = best;
		gm.scoreMove = moves;
		gm.StartCoroutine(gm.HighScore(GameManager.deathTypes.Water));
		return gm.UItext[4].text;
	}

	[Fact]
	public void HighScoreGivesFirstTryTextsByScoreThenComparesWithTheRecord()
	{
		GameManager gm = Boot();
		// With a best of 0 the run is a first try: 18 moves shows no text but sets pro tip 9, 50
		// gives the lowest line, 100 the middle one and 101 the top one.
		Assert.Equal(string.Empty, Score(gm, 18, 0));
		Assert.Equal("Pro Tip: " + gm.proTips[9], gm.UItext[5].text);
		Assert.Equal("You can do better next time!", Score(gm, 50, 0));
		Assert.Equal("That was good for your first try!", Score(gm, 100, 0));
		Assert.Equal("You have some skill for a first try!", Score(gm, 101, 0));
		// Against a best of 10, 7 moves reports 10 - 7 = 3 away and keeps the record; 10 matches
		// it; 12 replaces it and reports 12 - 10 = 2 more.
		Assert.Equal("last Record: 10\n3 away.", Score(gm, 7, 10));
		Assert.Equal("You scored 7!", gm.UItext[3].text);
		Assert.Equal(10, gm.savedOptions.highScoreMove);
		Assert.Equal("You matched your last high score!", Score(gm, 10, 10));
		Assert.Equal("It's a new Record!\n2 more than your last best!", Score(gm, 12, 10));
		Assert.Equal(12, gm.savedOptions.highScoreMove);
		// lifetimeMove adds every run's moves, whatever text was shown.
		Assert.Equal(18 + 50 + 100 + 101 + 7 + 10 + 12, gm.savedOptions.lifetimeMove);
	}

	[Fact]
	public void HighScoreEarnsDistanceAndCoinAchievementsAtTheirThresholdsAndTheFirstLevelBonusOnce()
	{
		GameManager gm = Boot();
		AchievementTracker.Achievement[] a = gm.achieves.achieveables;
		// rows are the move thresholds for achievements 2 to 6; moves go one below then at each
		// threshold, so 99 earns none, 100 only achievement 2, and 750 all five, with earned flags
		// staying set as moves rise.
		int[] rows = { 100, 200, 350, 500, 750 };
		foreach (int moves in new[] { 99, 100, 199, 200, 349, 350, 499, 500, 749, 750 })
		{
			Score(gm, moves, 0);
			for (int i = 0; i < rows.Length; i++)
				Assert.Equal(moves >= rows[i], a[2 + i].earned);
		}
		// 49 lifetime coins and no beaten levels leave achievement 11 unearned.
		gm.savedOptions.lifetimeCoins = 49;
		Score(gm, 1, 0);
		Assert.False(a[11].earned);
		gm.savedOptions.lifetimeCoins = 0;
		// One beaten level pays a 50-coin bonus into lifetimeCoins and scoreCoins, shows "50c" and
		// earns achievement 11.
		gm.savedOptions.lifetimeBeatenLevels = 1;
		Score(gm, 1, 0);
		Assert.Equal(50, gm.savedOptions.lifetimeCoins);
		Assert.Equal(50, gm.scoreCoins);
		Assert.Equal("50c", gm.UItext[10].text);
		Assert.True(a[11].earned);
		// lifetimeCoins staying at 50 on the next run shows the bonus is not paid again.
		gm.scoreCoins = 0;
		Score(gm, 1, 0);
		Assert.Equal(50, gm.savedOptions.lifetimeCoins);
		// Achievement 12 is earned at 100 coins and 13 at 200, neither at one below.
		foreach ((int coins, int achievement) in new[] { (99, 12), (100, 12), (199, 13), (200, 13) })
		{
			gm.savedOptions.lifetimeCoins = coins;
			Score(gm, 1, 0);
			Assert.Equal(coins % 100 == 0, a[achievement].earned);
		}
	}

	[Fact]
	public void EarnAchievementNeedsTheCounterAndSetAchievementShowsEachPopupOnce()
	{
		// SetAchievement shows nothing for an unearned entry; once earned it opens UIholders[6]
		// with title, description and sprite, and a second call leaves the text as it is, so each
		// popup appears once.
		GameManager gm = Boot();
		AchievementTracker achieves = gm.achieves;
		achieves.SetAchievement(0);
		Assert.False(gm.UIholders[6].activeSelf);
		achieves.EarnAchievement(0);
		Assert.True(achieves.achieveables[0].earned);
		achieves.SetAchievement(0);
		Assert.True(gm.UIholders[6].activeSelf);
		Assert.Equal("Welcome", gm.achieveText[0].text);
		Assert.Equal("Start the game", gm.achieveText[1].text);
		Assert.Same(achieves.achieveables[0].sprite, gm.achieveIcon.sprite);
		gm.achieveText[0].text = "seen";
		achieves.SetAchievement(0);
		Assert.Equal("seen", gm.achieveText[0].text);

		// Achievement 7 needs three AddPoint calls before EarnAchievement takes effect; the
		// counter keeps rising after it is earned.
		achieves.AddPoint(7);
		achieves.AddPoint(7);
		achieves.EarnAchievement(7);
		Assert.False(achieves.achieveables[7].earned);
		achieves.AddPoint(7);
		achieves.EarnAchievement(7);
		Assert.True(achieves.achieveables[7].earned);
		achieves.SetAchievement(7);
		Assert.Equal("Crusher", gm.achieveText[0].text);
		achieves.AddPoint(7);
		Assert.Equal(3, achieves.achieveables[7].counter);
	}

	[Fact]
	public void TheShopChargesThePriceWithinTheBalanceSkipsHiddenEntriesAndPutsOnSkins()
	{
		GameManager gm = Boot();
		AchievementTracker shop = gm.achieves;
		SaveOptions saved = gm.savedOptions;
		// The balance is lifetimeCoins minus spentCoins; UpdateCoins raises lifetimeCoins to
		// spentCoins when below it, so 40 against 60 becomes 60 and shows 0c.
		saved.lifetimeCoins = 40;
		saved.spentCoins = 60;
		gm.UpdateCoins();
		Assert.Equal(60, saved.lifetimeCoins);
		Assert.Equal("0c", gm.UItext[11].text);
		// 90 - 60 = 30c to spend.
		saved.lifetimeCoins = 90;
		gm.UnlockScreen();
		Assert.Equal("30c", gm.UItext[10].text);
		Assert.False(shop.CanBuy(-1));
		Assert.False(shop.CanBuy(0));//Hidden, though 20 is within 30.

		// Entry 2 is affordable: its button takes unlockColors[6] and the buy button is enabled;
		// buying moves spentCoins from 60 to 85 (balance 5c), marks it earned, puts on skin 2 and
		// earns achievement 10.
		shop.SelectUnlock(2);
		Assert.Equal(shop.unlockColors[6], shop.UnlockList[2].GetComponent<Image>().color);
		Assert.True(gm.specialButtons[2].GetComponent<Button>().interactable);
		gm.Unlock();
		Assert.True(shop.unlockables[2].earned);
		Assert.Equal(85, saved.spentCoins);
		Assert.Equal("5c", gm.UItext[10].text);
		Assert.Equal(2, saved.curSkin);
		Assert.Equal("Skin2(Clone)", gm.player.myModel.name);
		Assert.True(gm.achieves.achieveables[10].earned);

		// Entry 1 costs more than the 5 coins left, so it shows unlockColors[2] and Unlock changes
		// nothing.
		shop.SelectUnlock(1);
		Assert.Equal(shop.unlockColors[2], shop.UnlockList[1].GetComponent<Image>().color);
		gm.Unlock();
		Assert.False(shop.unlockables[1].earned);
		Assert.Equal(85, saved.spentCoins);

		// Once affordable, buying entry 1 wears skin 1, and selecting the owned entry 2 switches
		// curSkin and the model back.
		saved.lifetimeCoins = 200;
		shop.SelectUnlock(1);
		gm.Unlock();
		Assert.Equal("Skin1(Clone)", gm.player.myModel.name);
		shop.SelectUnlock(2);
		Assert.Equal(2, saved.curSkin);
		Assert.Equal("Skin2(Clone)", gm.player.myModel.name);

		// Hidden entry 0 shows unlockColors[4] and cannot be bought; four beaten levels and
		// UnhideUnlocks make it buyable, raising spentCoins by 30.
		shop.SelectUnlock(0);
		Assert.Equal(shop.unlockColors[4], shop.UnlockList[0].GetComponent<Image>().color);
		gm.Unlock();
		Assert.False(shop.unlockables[0].earned);
		saved.lifetimeBeatenLevels = 4;
		shop.UnhideUnlocks();
		shop.SelectUnlock(0);
		gm.Unlock();
		Assert.True(shop.unlockables[0].earned);
		Assert.Equal(115, saved.spentCoins);
		// Selecting the owned entry 0 toggles deathTimer on, marking its button "X", and selecting
		// it again toggles it off.
		shop.SelectUnlock(0);
		Assert.True(saved.deathTimer);
		Assert.Equal("X", shop.UnlockList[0].GetComponent<ListButton>().UItext[3].text);
		shop.SelectUnlock(0);
		Assert.False(saved.deathTimer);
	}

	[Fact]
	public void UpdateDeathTimeTurnsTheBarRedBelowAQuarterAndFlashesInItsBands()
	{
		GameManager gm = Boot();
		Image fill = gm.timeSliderParts[0], back = gm.timeSliderParts[1];
		Color[] c = gm.timeSliderColors;
		// Time left is given as a fraction of deathDelAdd, 10 s, so 0.1 puts deathDel one second
		// ahead.
		gm.deathDelAdd = 10;
		void At(float left, Color f, Color b)
		{
			gm.deathDel = Time.time + left * 10;
			gm.UpdateDeathTime();
			Assert.Equal(f, fill.color);
			Assert.Equal(b, back.color);
		}
		// Above a quarter both parts stay white; below it the fill takes c[2] and the back
		// alternates with the exact fraction: 0.175 gives c[3], while 0.1, 0.165 and 0.215 give
		// c[4].
		At(0.5f, Color.white, Color.white);
		At(0.1f, c[2], c[4]);
		At(0.175f, c[2], c[3]);
		At(0.165f, c[2], c[4]);
		At(0.215f, c[2], c[4]);
		// After the bar has gone red, 0.5 gives c[0] and c[1] instead of white, and 0.175 now
		// gives the same pair, so the colours depend on earlier calls and not only on the
		// fraction.
		At(0.5f, c[0], c[1]);
		At(0.175f, c[0], c[1]);
	}

	[Fact]
	public void FadeSpriteReachesItsTargetAlphaAndSwitchesAFullyFadedImageOff()
	{
		GameManager gm = Boot();
		Image outImage = new GameObject("Out").AddComponent<Image>(), inImage = new GameObject("In").AddComponent<Image>();
		// After 0.5 s the 1→0 fade with argument 1 is near 0.5 and the 0→0.5 fade with argument
		// 0.5 near 0.25; by 1.1 s both reach their targets, and only the image at 0 is switched
		// off.
		gm.StartCoroutine(gm.FadeSprite(outImage, 1, new Vector2(1, 0)));
		gm.StartCoroutine(gm.FadeSprite(inImage, 0.5f, new Vector2(0, 0.5f)));
		Engine.Run(0.5f);
		Assert.InRange(outImage.color.a, 0.4f, 0.6f);
		Assert.InRange(inImage.color.a, 0.2f, 0.3f);
		Engine.Run(0.6f);
		Assert.InRange(outImage.color.a, 0, 0.01f);
		Assert.False(outImage.gameObject.activeSelf);
		Assert.InRange(inImage.color.a, 0.49f, 0.5f);
		Assert.True(inImage.gameObject.activeSelf);
	}

	[Fact]
	public void DisplayMsgClearsOnlyItsOwnText()
	{
		GameManager gm = Boot();
		// "first" ends at 1.0 s while "second" is showing and must not clear it; "second", started
		// at 0.5 s, is cleared by 1.6 s.
		gm.StartCoroutine(gm.DisplayMsg("first", 1));
		Engine.Run(0.5f);
		gm.StartCoroutine(gm.DisplayMsg("second", 1));
		Engine.Run(0.6f);
		Assert.Equal("second", gm.UItext[1].text);
		Engine.Run(0.5f);
		Assert.Equal(string.Empty, gm.UItext[1].text);
		// With a zero duration "now" is not in UItext[1] right after starting.
		gm.StartCoroutine(gm.DisplayMsg("now", 0));
		Assert.Equal(string.Empty, gm.UItext[1].text);
	}

	/// <summary>
	/// A log going right then up at speed 2 from (x,5); once makes it run its path a single time.
	/// </summary>
	static Mover Log(GameManager gm, float x, bool once)
	{
		Mover log = Put(Editor(gm).logs[6], x, 5).GetComponent<Mover>();
		log.gameManager = gm;
		log.moveDirs = new[] { Vector2.right, Vector2.up };
		log.speed = 2;
		log.once = once;
		return log;
	}

	[Fact]
	public void MovetileStepsThroughMoveDirsThenLoopsHomeOrGoesWhenOnce()
	{
		GameManager gm = Boot();
		Mover loop = Log(gm, 20, false), once = Log(gm, 30, true), snap = Log(gm, 40, false);
		snap.interpLastMove = false;
		List<Vector2> targets = new List<Vector2>();
		bool onceCameBack = false, snapWentAgain = false;
		// loop's NextPos is recorded whenever it changes; from (20,5) it targets (21,5), (21,6),
		// then home (20,5), and repeats.
		for (int i = 0; i < 200; i++)
		{
			Engine.Step();
			if (targets.Count == 0 || !targets.Last().Equals(loop.NextPos))
				targets.Add(loop.NextPos);
			snapWentAgain |= snap.curPos == 1 && targets.Count > 3;
			// The Unity bool check on once stops reading a destroyed log; once must be destroyed
			// without ever returning to x 30 after moving.
			onceCameBack |= once && once.curPos > 0 && once.myTrans.position == new Vector3(30, once.myTrans.position.y, 5);
		}
		Vector2[] path = { new Vector2(21, 5), new Vector2(21, 6), new Vector2(20, 5) };
		Assert.Equal(path.Concat(path), targets.Take(6));
		Assert.False(once);
		Assert.False(onceCameBack);
		Assert.True(snapWentAgain);
	}

	[Fact]
	public void MoveCycleAdvancesOnlyOnAllowedStepsAndRetriesABlockedOne()
	{
		GameManager gm = Boot();
		LevelEditor editor = Editor(gm);
		// Tiles on both neighbours, and an enemy-move marker on (20,51) blocking the up step: a
		// blocked step returns zero and is retried on the next call instead of skipped, leaving
		// turnMod at 1.
		AIController ai = Put(editor.enemies[1], 20, 50).GetComponent<AIController>();
		ai.moveDirs = new[] { Vector2.right, Vector2.up };
		Put(editor.prefabs[0], 21, 50);
		Put(editor.prefabs[0], 20, 51);
		GameObject marker = Object.Instantiate(gm.enemyMovePrefab, new Vector3(20, 0.1f, 51), Quaternion.identity);
		Assert.Equal(Vector2.right, ai.MoveCycle());
		Assert.Equal(Vector2.zero, ai.MoveCycle());
		Assert.Equal(Vector2.zero, ai.MoveCycle());
		Assert.Equal(1, ai.turnMod);
		marker.SetActive(false);
		// With the marker off, up is taken and the cycle wraps to right.
		Assert.Equal(Vector2.up, ai.MoveCycle());
		Assert.Equal(Vector2.right, ai.MoveCycle());
		ai.maxTurn = 0.5f;
		// TakeTurn must return within 5000 ms on a worker task; turnMod ending at 1 is consistent
		// with two steps through the two-entry cycle.
		Assert.True(Task.Run(ai.TakeTurn).Wait(5000));//Acts twice.
		Assert.Equal(1, ai.turnMod);
		ai.maxTurn = 0;
		Assert.True(Task.Run(ai.TakeTurn).Wait(5000));//Acts once.
	}

	[Fact]
	public void MoveAtTakesTheNearestAllowedStepAndRandomMoveOnlyStraightOnes()
	{
		GameManager gm = Boot();
		LevelEditor editor = Editor(gm);
		AIController chaser = Put(editor.enemies[2], 30, 50).GetComponent<AIController>();
		GameObject[] around = chaser.moveDirs.Select(d => Put(editor.prefabs[0], 30 + d.x, 50 + d.y)).ToArray();
		Transform target = new GameObject("Target").transform;
		// The target is 1 right and 3 down; distances from each neighbour are down 2.24, right 3,
		// left 3.61, up 4.12, so down wins while allowed.
		target.position = new Vector3(31, 0, 47);
		Assert.Equal(Vector2.down, chaser.MoveAt(target));
		// The rock on (30,49) rules out down, leaving right as nearest.
		GameObject rock = Put(editor.prefabs[3], 30, 49);
		Assert.Equal(Vector2.right, chaser.MoveAt(target));
		// Removing the tile for moveDirs[3] leaves left as nearest allowed step.
		around[3].SetActive(false);
		Assert.Equal(Vector2.left, chaser.MoveAt(target));
		foreach (GameObject tile in around)
			tile.SetActive(false);
		Assert.Equal(Vector2.up, chaser.MoveAt(target));//None allowed: the first, unchecked.

		AIController randy = Put(editor.enemies[3], 40, 50).GetComponent<AIController>();
		GameObject[] tiles = chaser.moveDirs.Select(d => Put(editor.prefabs[0], 40 + d.x, 50 + d.y)).ToArray();
		// Forty picks with all four neighbours tiled must stay within moveDirs and hit all four;
		// with no tiles RandomMove returns zero.
		Vector2[] steps = Enumerable.Range(0, 40).Select(i => randy.RandomMove()).ToArray();
		Assert.All(steps, s => Assert.Contains(s, chaser.moveDirs));
		Assert.Equal(4, steps.Distinct().Count());
		foreach (GameObject tile in tiles)
			tile.SetActive(false);
		Assert.Equal(Vector2.zero, randy.RandomMove());
	}

	/// <summary>
	/// The front child's height tells which way up the flipper lies.
	/// </summary>
	static bool FrontUp(GameObject flipper) => Child(flipper, "FlipperFront").transform.position.y > 0;

	[Fact]
	public void FlipperFlipsOverAfterItsFrequencyAndBack()
	{
		GameManager gm = Boot();
		GameObject root = Put(Editor(gm).prefabs[7], 20, 5);
		Flipper flipper = root.GetComponent<Flipper>();
		flipper.gameManager = gm;
		// With frequency 2, at 0.3 s the flip is under way with the front still up; it is down at
		// 1.2 s and 1.8 s, up again at 3.0 s at its placed position, up at 4.6 s and down at 6.2
		// s.
		flipper.frequency = 2;
		Engine.Run(0.3f);
		Assert.True(flipper.inTrans);
		Assert.True(FrontUp(root));
		Engine.Run(0.9f);
		Assert.False(FrontUp(root));
		Engine.Run(0.6f);
		Assert.False(FrontUp(root));
		Engine.Run(1.2f);
		Assert.True(FrontUp(root));
		Assert.Equal(new Vector3(20, 0, 5), root.transform.position);
		Engine.Run(1.6f);
		Assert.True(FrontUp(root));
		Engine.Run(1.6f);
		Assert.False(FrontUp(root));
	}

	[Fact]
	public void CrumblerShakesSinksOneUnitAndRisesAfterResetTime()
	{
		GameManager gm = Boot();
		GameObject tile = Put(Editor(gm).prefabs[6], 20, 5);
		Crumbler crumbler = tile.GetComponent<Crumbler>();
		crumbler.gameManager = gm;
		// During the 0.3 s crumble the tile shakes within 0.05 of (20,5) at height 0; it then sits
		// at -1 through 5.15 s, is back at (20,0,5) by 6.75 s and sinks again on the next DoMover.
		crumbler.crumbleTime = 0.3f;
		crumbler.resetTime = 1;
		Engine.Step();
		crumbler.DoMover(gm.player);
		Engine.Run(0.15f);
		Vector3 shaken = tile.transform.position;
		Assert.True(Mathf.Abs(shaken.x - 20) <= 0.05f && Mathf.Abs(shaken.z - 5) <= 0.05f && shaken.y == 0);
		crumbler.DoMover(gm.player);
		Engine.Run(4.5f);
		Assert.Equal(-1, tile.transform.position.y);
		Engine.Run(0.5f);
		Assert.Equal(-1, tile.transform.position.y);
		Engine.Run(1.6f);
		Assert.Equal(new Vector3(20, 0, 5), tile.transform.position);
		crumbler.DoMover(gm.player);
		Engine.Run(1.5f);
		Assert.True(tile.transform.position.y < -0.1f);
	}

	[Fact]
	public void BlowerCarriesItsUnitToItsPositionPlusBlowDirAndLetsItGo()
	{
		GameManager gm = Boot();
		LevelEditor editor = Editor(gm);
		GameObject fan = Put(editor.prefabs[8], 20, 50);
		Unit rider = Put(editor.enemies[0], 20, 50).GetComponent<Unit>(), stranger = Put(editor.enemies[0], 25, 50).GetComponent<Unit>();
		Engine.Step();
		// Only the rider is parented to the fan and has it as myMover.
		rider.myTrans.SetParent(fan.transform);
		rider.myMover = fan;
		fan.SendMessage("DoMover", rider, SendMessageOptions.RequireReceiver);
		Put(editor.prefabs[8], 25, 50).SendMessage("DoMover", stranger, SendMessageOptions.RequireReceiver);//Not riding that fan, so not pushed.
		// At 0.15 s the rider has not moved; by 1.15 s it stands one cell further along z and its
		// myMover is cleared.
		Engine.Run(0.15f);
		Assert.Equal(new Vector3(20, 0, 50), rider.myTrans.position);
		Engine.Run(1);
		Assert.Equal(new Vector3(20, 0, 51), rider.myTrans.position);
		Assert.Equal(new Vector3(25, 0, 50), stranger.myTrans.position);
		Assert.Null(rider.myMover);
	}

	[Fact]
	public void FireProjectileFiresAfterInitDelayEveryFireDelayAndTheShotFliesAlongDirThenGoes()
	{
		GameManager gm = Boot();
		FireProjectile turret = Put(Editor(gm).launchers[0], 20, 5).GetComponent<FireProjectile>();
		// A renamed copy of the projectile so the shot can be found as "Bolt(Clone)".
		GameObject bolt = Object.Instantiate(turret.proj, Vector3.zero, Quaternion.identity);
		bolt.name = "Bolt";
		turret.proj = Engine.MakePrefab(bolt);
		turret.gameManager = gm;
		// initDelay is an absolute time one second ahead.
		turret.initDelay = Time.time + 1;
		turret.projSpeed = 5;
		turret.StartCoroutine(turret.Activate());
		// No shot at 0.9 s; at 1.5 s it is near x 22.5, about 0.5 s at speed 5, at height 0.3;
		// near x 29 at 2.8 s, gone by 3.3 s, and a new shot near the turret by 4.1 s.
		Engine.Run(0.9f);
		Assert.Null(GameObject.Find("Bolt(Clone)"));
		Engine.Run(0.6f);
		Vector3 shot = GameObject.Find("Bolt(Clone)").transform.position;
		Assert.InRange(shot.x, 21.5f, 23.5f);
		Assert.Equal(new Vector2(0.3f, 5), new Vector2(shot.y, shot.z));
		Engine.Run(1.3f);
		Assert.InRange(GameObject.Find("Bolt(Clone)").transform.position.x, 28, 30.5f);
		Engine.Run(0.5f);
		Assert.Null(GameObject.Find("Bolt(Clone)"));
		Engine.Run(0.8f);
		Assert.InRange(GameObject.Find("Bolt(Clone)").transform.position.x, 20, 22);
	}

	[Fact]
	public void DestroyTimerGoesAfterItsDelayOnLateCollisionsOnKillThisAndFarBehindThePlayer()
	{
		GameManager gm = Boot();
		LevelEditor editor = Editor(gm);
		GameObject fx = Put(gm.splash, 20, 5);
		GameObject gib = editor.logs[0].GetComponent<Mover>().gibs[0];
		Put(editor.prefabs[0], 22, 5);
		Put(editor.prefabs[0], 24, 5);
		// The gib starting 0.6 above its tile lands early and survives; the one starting at 4
		// lands late and is destroyed by 1.5 s, as is the splash effect.
		GameObject early = Object.Instantiate(gib, new Vector3(22, 0.6f, 5), Quaternion.identity);
		GameObject late = Object.Instantiate(gib, new Vector3(24, 4, 5), Quaternion.identity);
		Engine.Run(0.9f);
		Assert.True(fx);
		Engine.Run(0.6f);
		Assert.False(fx);
		Assert.True(early);
		Assert.False(late);

		DestroyTimer shot = Put(editor.launchers[0].GetComponent<FireProjectile>().proj, 20, 30).GetComponent<DestroyTimer>();
		GameObject night = Put(gm.EnvFX[0], 0, -11), farNight = Put(gm.EnvFX[0], 0, -13);
		night.GetComponent<DestroyTimer>().gameManager = farNight.GetComponent<DestroyTimer>().gameManager = gm;
		// KillThis does nothing while the shot's DestroyTimer is disabled and destroys it once
		// enabled; night at z -11 survives KillThis, while farNight at z -13 is gone after one
		// step without it.
		gm.StartCoroutine(shot.KillThis());
		gm.StartCoroutine(night.GetComponent<DestroyTimer>().KillThis());
		Engine.Step();
		Assert.True(shot);
		Assert.True(night);
		Assert.False(farNight);
		shot.enabled = true;
		gm.StartCoroutine(shot.KillThis());
		Engine.Step();
		Assert.False(shot);
	}

	[Fact]
	public void DeathDebrisSplashesBelowTheWaterLineSettlesAndGoesFiveSecondsLaterUnlessKept()
	{
		GameManager gm = Boot();
		GameObject gib = Editor(gm).logs[0].GetComponent<Mover>().gibs[0];
		GameObject sinker = Object.Instantiate(gib, new Vector3(20, 0, 5), Quaternion.identity);
		// Two kinematic pieces at height 1, the second kept by cantDestObj; sinker starts at
		// height 0 and must splash within 0.5 s.
		Death[] still = new[] { 30, 32 }.Select(x => Object.Instantiate(gib, new Vector3(x, 1, 5), Quaternion.identity).GetComponent<Death>()).ToArray();
		foreach (Death piece in still)
			piece.rigid.isKinematic = true;
		still[1].cantDestObj = true;
		Engine.Run(0.5f);
		Assert.NotNull(GameObject.Find("Splash(Clone)"));
		// Times from the start: collider object still on at 2.8 s, off with drag 10 at 3.3 s;
		// sinker still there at 5.0 s; still[0] there at 7.9 s and gone at 8.5 s, while still[1]
		// stays and sinker is gone.
		Engine.Run(2.3f);
		Assert.True(still[0].myCol.activeSelf);
		Engine.Run(0.5f);
		Assert.False(still[0].myCol.activeSelf);
		Assert.Equal(10, still[0].rigid.drag);
		Engine.Run(1.7f);
		Assert.True(sinker);
		Engine.Run(2.9f);
		Assert.True(still[0]);
		Engine.Run(0.6f);
		Assert.False(still[0]);
		Assert.True(still[1]);
		Assert.False(sinker);
	}
}
