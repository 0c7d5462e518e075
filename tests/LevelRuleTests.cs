/*
 * Checks LevelEditor's building rules by direct calls instead of hops. The constructor boots a
 * Host on seed 1, waits out the logos and closes the sign-in window, stopping before the key that
 * closes the licence menu; xUnit makes a new instance, and so a new game, for each test. Tests set
 * SaveOptions fields (bag, base and ramp difficulty, current level) or editor.col and editor.row.
 * They then call CreateBag, NextBagLevel, SetCurLevel, FindTile, ConstructLevel and the rest, and
 * inspect what lands under the GameManager holders. The private CheckValidity and ChooseTrap are
 * reached by reflection, and the helpers at the end build flat levels, stand rocks and count or
 * locate spawned children.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// <summary>The level-building rules: the bag of levels, tile codes, columns, paths, the generator's rows, rocks, reuse and Levels.txt.</summary>
public class LevelRuleTests
{
	readonly Host host;
	readonly LevelEditor editor;
	readonly SaveOptions saved;

	public LevelRuleTests()
	{
		host = new Host(1);
		host.Do("wait 5");
		host.Do("close");
		editor = host.Game.GetComponent<LevelEditor>();
		saved = host.Game.savedOptions;
	}

	[Fact]
	public void CreateBag_FillsEachSlotFromARisingWindowAndRepeatsOnlyWhenForced()
	{
		// 22 levels with difficulties i / 2, so 0, 0, 1, 1 up to 10, 10: every difficulty has two
		// levels.
		UseLevels(Enumerable.Range(0, 22).Select(i => i / 2).ToArray());
		// Twelve draws cycle the base through 0 to 3 and the ramp through 1 and 2.
		for (int draw = 0; draw < 12; draw++)
		{
			saved.levelBag = new int[5];
			saved.baseDifficulty = draw % 4;
			int ramp = saved.rampDifficulty = draw % 2 + 1;
			editor.CreateBag();
			int[] difficulty = saved.levelBag.Select(i => saved.levels[i].difficulty).ToArray();
			// The first slot lies in base to base + 2; each later slot is another level in prev +
			// ramp to prev + ramp + 2, the ends capped at 9 and 10. Example: base 1, ramp 2, first
			// at 2 gives the next in 4 to 6.
			Assert.InRange(difficulty[0], draw % 4, draw % 4 + 2);
			for (int i = 1; i < 5; i++)
			{
				Assert.NotEqual(saved.levelBag[i - 1], saved.levelBag[i]);
				Assert.InRange(difficulty[i], Mathf.Min(difficulty[i - 1] + ramp, 9), Mathf.Min(difficulty[i - 1] + ramp + 2, 10));
			}
		}
		saved.rampDifficulty = 1;
		//Empty windows raise the floor to the top; with one top level left it repeats.
		UseLevels(1, 6, 9);
		saved.levelBag = new int[5];
		saved.baseDifficulty = 0;
		editor.CreateBag();
		// Result: indexes 0, 1, 2 (difficulties 1, 6, 9), then index 2 twice more.
		Assert.Equal(new[] { 0, 1, 2, 2, 2 }, saved.levelBag);
		UseLevels(9, 9);
		saved.levelBag = new int[5];
		// Two top levels alternate, so no neighbours repeat.
		editor.CreateBag();
		for (int i = 1; i < 5; i++)
			Assert.NotEqual(saved.levelBag[i - 1], saved.levelBag[i]);
		UseLevels(1, 2);//Nothing at the top: the floor falls back.
		// Wait returns false if the draw has not ended within five seconds, so a draw that never
		// ends fails the test instead of hanging it.
		Assert.True(Task.Run(editor.CreateBag).Wait(5000));
	}

	[Fact]
	public void CreateBag_KeepsTheOldBagAndRaisesTheBaseOnlyWhenTheOldBagWasUsed()
	{
		// In the real list, indexes 0, 1, 2, 3 and 5 have difficulties 1, 2, 3, 5 and 9.
		saved.levelBag = new[] { 0, 1, 2, 3, 5 };
		saved.baseDifficulty = 1;
		editor.CreateBag();
		Assert.Equal(new[] { 0, 1, 2, 3, 5 }, saved.oldBag);
		// The used bag is copied to oldBag, the old base 1 goes to prevDifficulty and the base
		// rises to 3.
		Assert.Equal(1, saved.prevDifficulty);
		Assert.Equal(3, saved.baseDifficulty);
		Assert.InRange(saved.levels[saved.levelBag[0]].difficulty, 3, 5);
		saved.baseDifficulty = 4;
		editor.CreateBag();
		// From 4 the base rises to 5.
		Assert.Equal(5, saved.baseDifficulty);
		saved.levelBag = new[] { 2, 2, 2, 2, 2 };
		saved.baseDifficulty = 1;
		// A bag of one repeated index counts as unused: the base stays 1 and prevDifficulty keeps
		// the 4 set by the draw before.
		editor.CreateBag();
		Assert.Equal(new[] { 2, 2, 2, 2, 2 }, saved.oldBag);
		Assert.Equal(1, saved.baseDifficulty);
		Assert.Equal(4, saved.prevDifficulty);
	}

	[Fact]
	public void NextBagLevel_StepsThroughTheBagAndDrawsANewBagAfterTheLastSlot()
	{
		saved.levelBag = new[] { 0, 1, 2, 3, 5 };
		saved.curLevel = saved.levels[1];
		// levels[1] is in slot 1, so slot 2's index, 2, comes next and the bag is unchanged.
		Assert.Equal(2, editor.NextBagLevel());
		Assert.Equal(new[] { 0, 1, 2, 3, 5 }, saved.levelBag);
		saved.curLevel = saved.levels[6];
		// levels[6] is not in the bag; the result, 0, is here both the first slot and its index.
		Assert.Equal(0, editor.NextBagLevel());
		saved.curLevel = saved.levels[5];
		// levels[5] fills the last slot: a new bag is drawn, the old one kept, and the new bag's
		// first index returned.
		int next = editor.NextBagLevel();
		Assert.Equal(new[] { 0, 1, 2, 3, 5 }, saved.oldBag);
		Assert.Equal(saved.levelBag[0], next);
		Assert.InRange(saved.levels[next].difficulty, 2, 4);
	}

	[Fact]
	public void SetCurLevel_ADeathBeforeTheNextLevelStepsBackEvenIntoTheOldBag()
	{
		saved.levelBag = new[] { 0, 1, 2, 3, 5 };
		saved.baseDifficulty = 0;
		saved.curLevel = saved.levels[1];
		// Moves to slot 2.
		LoadNextLevel();
		Assert.Equal(2, saved.curLevel.pos);
		// A death before reaching it steps back one slot, to 1; a second death stays on 1.
		editor.SetCurLevel();
		Assert.Equal(1, saved.curLevel.pos);
		editor.SetCurLevel();
		Assert.Equal(1, saved.curLevel.pos);
		saved.curLevel = saved.levels[5];
		// From the last slot, the next level is the new bag's head and the base rises to 2.
		LoadNextLevel();
		Assert.Equal(saved.levelBag[0], saved.curLevel.pos);
		Assert.Equal(2, saved.baseDifficulty);
		// Stepping back restores level 5, the old bag and base 0.
		editor.SetCurLevel();
		Assert.Equal(5, saved.curLevel.pos);
		Assert.Equal(new[] { 0, 1, 2, 3, 5 }, saved.levelBag);
		Assert.Equal(0, saved.baseDifficulty);
		//The last level of the old bag, not in the current one, gives way to the current bag's head.
		saved.levelBag = new[] { 1, 2, 3, 4, 6 };
		editor.SetCurLevel();
		Assert.Equal(1, saved.curLevel.pos);
	}

	[Fact]
	public void FindTile_GivesEachCodesBaseTileAndSpawnsItsObject()
	{
		GameObject[] tiles = editor.prefabs;
		Transform[] holders = host.Game.holders.Select(h => h.transform).ToArray();
		editor.col = 100;
		// At even column 100 each code gives its base tile, an unknown code gives null, and "g"
		// gives tile 1.
		foreach ((string code, int tile) in new[] { ("g", 1), ("w", 2), ("r", 3), ("s", 4), ("s2", 5), ("f", 6), ("fi", 7), ("fa", 8), ("x", 11), ("z", 12) })
			Assert.Same(tiles[tile], editor.FindTile(code));
		Assert.Null(editor.FindTile("q"));
		// row is the lane x and col the z: "p" on row 2 places its object at (2, 0.3, 100) plus
		// offset in holder 4, and "pw" rests on tile 0.
		editor.row = 2;
		Assert.Same(tiles[1], editor.FindTile("p"));
		AssertAt(new Vector3(2, 0.3f, 100) + editor.offset, Last(holders[4]));
		Assert.Same(tiles[0], editor.FindTile("pw"));
		// At odd column 101, "g" and "p" rest on tile 0 instead of tile 1.
		editor.col = 101;
		Assert.Same(tiles[0], editor.FindTile("g"));
		Assert.Same(tiles[0], editor.FindTile("p"));
		AssertAt(new Vector3(2, 0.3f, 101) + editor.offset, Last(holders[4]));

		// "l" is a turret, facing left at row 0 and right at row 3; with no digits the fire delay
		// is (3, 3), "l-24" gives min 2 and max 4, and "l-5" gives 5 for both. The first shot
		// waits 30/9 at row 0 and 20/9 at row 3.
		editor.row = 0;
		Assert.Same(tiles[0], editor.FindTile("l"));
		FireProjectile turret = Last(holders[1]).GetComponent<FireProjectile>();
		Assert.StartsWith("TurretLeft", turret.name);
		Assert.Equal(new Vector2(3, 3), turret.fireDelay);
		Assert.Equal(30 / 9f, turret.initDelay, 4);
		Assert.Same(host.Game, turret.gameManager);
		editor.row = 3;
		editor.FindTile("l-24");
		turret = Last(holders[1]).GetComponent<FireProjectile>();
		Assert.StartsWith("TurretRight", turret.name);
		Assert.Equal(new Vector2(2, 4), turret.fireDelay);
		Assert.Equal(20 / 9f, turret.initDelay, 4);
		editor.FindTile("l-5");
		Assert.Equal(new Vector2(5, 5), Last(holders[1]).GetComponent<FireProjectile>().fireDelay);

		// "e3" spawns a chasing enemy at lane 4; "e2-7" spawns a cycling one, recorded as special
		// mover 7 with its own (row, col), (4, 101), as first point.
		editor.row = 4;
		Assert.Same(tiles[0], editor.FindTile("e3"));
		Assert.Equal(AIController.AItype.ChasePlayer, Last(holders[0]).GetComponent<AIController>().myAItype);
		AssertAt(new Vector3(4, 0, 101) + editor.offset, Last(holders[0]));
		editor.FindTile("e2-7");
		LevelEditor.SpecialMover path = editor.specialMovers.Single(m => m.identity == 7);
		Assert.Same(Last(holders[0]).gameObject, path.mover);
		Assert.Equal(AIController.AItype.MoveCycle, path.mover.GetComponent<AIController>().myAItype);
		Assert.Equal(new[] { new Vector2(4, 101) }, path.moves);

		// "m1" rests on tile 2 and lays logs[6].
		Assert.Same(tiles[2], editor.FindTile("m1"));
		Mover log = Last(holders[2]).GetComponent<Mover>();
		Assert.StartsWith(editor.logs[6].name, log.name);
		Assert.Same(host.Game, log.gameManager);

		// "mr2-34" at row 0 adds one child, a left-facing launcher that fires logs[1] every 3 to 4
		// and has its column listed in contMovers.
		editor.row = 0;
		int made = holders[2].childCount;
		Assert.Same(tiles[2], editor.FindTile("mr2-34"));
		FireProjectile launcher = Last(holders[2]).GetComponent<FireProjectile>();
		Assert.StartsWith("LogLauncherLeft", launcher.name);
		Assert.Equal(new Vector2(3, 4), launcher.fireDelay);
		Assert.Same(editor.logs[1], launcher.proj);
		Assert.Same(host.Game, launcher.gameManager);
		Assert.Contains(101, editor.contMovers);
		Assert.Equal(made + 1, holders[2].childCount);
		//Near the player a launcher also lays its first log.
		editor.row = 6;
		editor.col = 5;
		// "mr3-5" at row 6 faces right, fires logs[5] at a fixed delay of 5, and adds two
		// children, the launcher and its first log, hence made + 3.
		editor.FindTile("mr3-5");
		launcher = Last(holders[2]).GetComponent<FireProjectile>();
		Assert.StartsWith("LogLauncherRight", launcher.name);
		Assert.Equal(new Vector2(5, 5), launcher.fireDelay);
		Assert.Same(editor.logs[5], launcher.proj);
		Assert.Equal(made + 3, holders[2].childCount);

		// "@" and "#" set points of special mover 8, which has no object; the digit after the dash
		// is the slot, so slot 1 holds (5, 102), slot 2 holds (3, 102) and slot 0 stays zero.
		editor.row = 3;
		editor.col = 102;
		Assert.Same(tiles[1], editor.FindTile("@8-2"));
		editor.row = 5;
		Assert.Same(tiles[2], editor.FindTile("#8-1"));
		LevelEditor.SpecialMover points = editor.specialMovers.Single(m => m.identity == 8);
		Assert.Null(points.mover);
		Assert.Equal(new[] { Vector2.zero, new Vector2(5, 102), new Vector2(3, 102) }, points.moves);
	}

	[Fact]
	public void ConstructLevel_LaysSevenCodesAColumnWithStripedGrassAndOneWaterStripPerWaterColumn()
	{
		// Six rows laid from column 100 end at 106, with row reset to 0.
		editor.col = 100;
		editor.ConstructLevel("g,g,g,g,g,g,g,\nw,w,m1,w,w,w,w,\nf,w,g,g,g,w,f,\ng,q,g,g,g,g,g,\nw,w,w,w,w,w,q,\nw,w,w,w,w,w,w,\n");
		Assert.Equal(106, editor.col);
		Assert.Equal(0, editor.row);
		// Traced per column: 100 is seven dark grass; 102 has three dark grass and its two f codes
		// as falling tiles; 103's q becomes a placeholder at lane 1 beside six grass; the m1 log
		// sits at lane 2 of 101.
		Assert.Equal(7, Count("DarkGrass(Clone)", 100));
		Assert.Equal(6, Count("Grass(Clone)", 103));
		Assert.Equal(3, Count("DarkGrass(Clone)", 102));
		Assert.Equal(2, Count("FallingTile(Clone)", 102));
		AssertAt(new Vector3(2, 0, 101) + editor.offset, host.Game.holders[2].transform.Cast<Transform>().Single(t => t.name == "Log6(Clone)"));
		AssertAt(new Vector3(1, 0, 103) + editor.offset, GameObject.Find("Placeholder(Clone)").transform);
		// Each column holding water gets one strip, however many w codes it has; 103 has none.
		for (int z = 101; z < 106; z++)
			Assert.True(Count("Water(Clone)", z) == (z == 103 ? 0 : 1), "water strips in column " + z + ": " + Count("Water(Clone)", z));
	}

	[Fact]
	public void SetSpecialMovers_WalksEnemyPathsAxisByAxisBackToTheStartAndGivesLogsStepOffsets()
	{
		editor.col = 100;
		editor.ConstructLevel("g,e2-1,g,g,g,@1-1,g,\ng,g,g,g,g,g,g,\ng,g,g,g,g,@1-2,g,\nw,m1-2,w,w,#2-1,w,w,\nw,w,w,w,w,w,w,\nw,w,w,w,#2-2,w,w,\n");
		editor.SetSpecialMovers();
		Vector2 r = Vector2.right, l = Vector2.left, u = Vector2.up, d = Vector2.down;
		AIController enemy = editor.specialMovers.Single(m => m.identity == 1).mover.GetComponent<AIController>();
		// Enemy 1 starts at lane 1 of 100, with points (5, 100) and (5, 102). Traced: four right
		// to lane 5, two up to 102, then four left and two down back to the start, x before z on
		// each leg.
		Assert.Equal(new[] { r, r, r, r, u, u, l, l, l, l, d, d }, enemy.moveDirs);
		Mover log = editor.specialMovers.Single(m => m.identity == 2).mover.GetComponent<Mover>();
		// Log 2 starts at lane 1 of 103 and gets one offset per point, each from the point before:
		// (4 - 1, 0), then (0, 105 - 103), with no return leg, and it keeps its start in
		// originPos.
		Assert.Equal(new[] { new Vector2(3, 0), new Vector2(0, 2) }, log.moveDirs);
		Assert.Equal(log.transform.position, log.originPos);
	}

	[Fact]
	public void CheckValidity_KeepsAGrassColumnGoingAndMakesCrowdedRowsALauncherRow()
	{
		MethodInfo check = typeof(LevelEditor).GetMethod("CheckValidity", BindingFlags.NonPublic | BindingFlags.Instance);
		MethodInfo choose = typeof(LevelEditor).GetMethod("ChooseTrap", BindingFlags.NonPublic | BindingFlags.Instance);
		string[] Check(string[] row, string[] last) => (string[])check.Invoke(editor, new object[] { row, last });

		editor.spawnChances = new[] { 0, -5, 25, 3, -100, 9 };
		// With these chances ChooseTrap gives 3 and sets slot 2 to 0.
		Assert.Equal(3, choose.Invoke(editor, null));
		Assert.Equal(0, editor.spawnChances[2]);
		editor.spawnChances = new[] { 0, 5, -100, -100, -100, -100 };
		// Here it gives 0 and leaves slots 1 to 5 as they were.
		Assert.Equal(0, choose.Invoke(editor, null));
		Assert.Equal(new[] { 5, -100, -100, -100, -100 }, editor.spawnChances.Skip(1));

		string[] last = { "G", "W", "W", "W", "W", "W", "W" };
		// The last row's only grass is lane 0; the result must keep some lane grass in both rows.
		string[] row = Check(new[] { "W", "W", "G", "G", "G", "G", "W" }, last);
		Assert.Equal(7, row.Length);
		Assert.Contains(Enumerable.Range(0, 7), i => last[i] == "G" && row[i] == "G");
		// A launcher in the previous row is turned to water in place, and the new row gets a run
		// of three grass.
		last = new[] { "MR2-34", "W", "W", "W", "W", "W", "W" };
		row = Check(new[] { "G", "W", "G", "W", "G", "W", "G" }, last);
		Assert.Equal("W", last[0]);
		Assert.Contains("GGG", string.Concat(row));
		for (int i = 0; i < 8; i++)
		{
			row = Check(new[] { "W", "G", "W", "G", "W", "G", "W" }, new[] { "G", "G", "G", "G", "G", "G", "G" });
			Assert.Equal(6, row.Count(c => c == "W"));
			Match launcher = Regex.Match(row[0] + row[6], "^W?MR([1-3])-(\\d)(\\d)W?$");
			Assert.True(launcher.Success, string.Join(",", row));
			int size = int.Parse(launcher.Groups[1].Value);
			Assert.Equal(size + 1, int.Parse(launcher.Groups[2].Value));
			Assert.InRange(int.Parse(launcher.Groups[3].Value), size + 1, size + 3);
		}
	}

	[Fact]
	public void FixRock_PicksTheMeshAndTurnFromTheFourSideNeighbours()
	{
		// Rocks stand ten apart in z, so each case sees only its own neighbours, and diagonals
		// don't count. Zero side neighbours give rocks[0], one rocks[1], two opposite rocks[2],
		// two at a corner rocks[3], three rocks[4] and four rocks[5], each with the turn shown.
		Assert.Same(editor.rocks[0], Rock(200, out _, (1, 1), (-1, -1)));
		Assert.Same(editor.rocks[1], Rock(210, out Quaternion end, (0, -1), (1, 1)));
		Assert.Equal(Quaternion.Euler(-90, 180, 0), end);
		Assert.Same(editor.rocks[2], Rock(220, out Quaternion straight, (-1, 0), (1, 0)));
		Assert.Equal(Quaternion.Euler(-90, 90, 0), straight);
		Assert.Same(editor.rocks[3], Rock(230, out Quaternion corner, (0, 1), (1, 0)));
		Assert.Equal(Quaternion.Euler(-90, -90, 0), corner);
		Assert.Same(editor.rocks[4], Rock(240, out Quaternion tee, (0, 1), (-1, 0), (1, 0)));
		Assert.Equal(Quaternion.Euler(-90, 90, 0), tee);
		Assert.Same(editor.rocks[5], Rock(250, out _, (0, 1), (0, -1), (-1, 0), (1, 0)));
	}

	[Fact]
	public void RecycleObject_ReusesTheOldestTileOnlyOnceThePlayerIsPastIt()
	{
		Transform player = host.Game.player.myTrans;
		GameObject oldest = editor.recDarkGround[0];
		Assert.Equal(0, oldest.transform.position.z);
		int count = editor.recDarkGround.Count;
		// With the player exactly maxDist ahead, building adds seven new tiles and leaves the
		// oldest at z 0.
		player.position = new Vector3(0, 0, host.Game.maxDist);
		editor.col = 100;
		editor.ConstructLevel("g,g,g,g,g,g,g,\n");
		Assert.Equal(count + 7, editor.recDarkGround.Count);
		Assert.Equal(0, oldest.transform.position.z);
		// One step further the oldest is passed: the count holds, the oldest moves to column 102
		// and joins the end of the list.
		player.position = new Vector3(0, 0, host.Game.maxDist + 1);
		editor.col = 102;
		editor.ConstructLevel("g,g,g,g,g,g,g,\n");
		Assert.Equal(count + 7, editor.recDarkGround.Count);
		AssertAt(new Vector3(0, 0, 102) + editor.offset, oldest.transform);
		Assert.Same(oldest, editor.recDarkGround[count]);
	}

	[Fact]
	public void SetLevelList_ReadsEveryLevelOfLevelsTxtAndEachBuildsWithoutPlaceholders()
	{
		// Carriage returns are removed so headers and rows split on \n alone.
		string text = saved.levelString.Replace("\r", string.Empty);
		string[] headers = text.Split('\n').Where(line => line.Contains("|")).ToArray();
		saved.levels.Clear();
		saved.SetLevelList();
		// The text starts with "LC:" and the level count, and each header line reads
		// name|difficulty in list order.
		Assert.StartsWith("LC:" + saved.totalLevels + "\n", text);
		Assert.Equal(headers.Length, saved.totalLevels);
		Assert.Equal(headers.Length, saved.levels.Count);
		editor.col = 100;
		for (int i = 0; i < saved.levels.Count; i++)
		{
			LevelEditor.Level level = saved.levels[i];
			Assert.Equal(headers[i], level.name + "|" + level.difficulty);
			Assert.Equal(i, level.pos);
			string[] rows = level.level.Split('\n').Where(line => line.Length > 0).ToArray();
			// Each row is seven codes, each ending in a comma.
			Assert.All(rows, line => Assert.Matches("^([^,|]+,){7}$", line));
			int start = editor.col;
			// Each level builds one column per row; with no placeholder anywhere, every code in
			// the file is a known one.
			editor.ConstructLevel(level.level);
			Assert.Equal(start + rows.Length, editor.col);
		}
		Assert.Null(GameObject.Find("Placeholder(Clone)"));
		Assert.All(saved.levels, level => Assert.InRange(level.difficulty, 0, 10));
		Assert.Contains(saved.levels, level => level.difficulty >= 9);
	}

	/// <summary>
	/// Replaces the list with one-row grass levels of the given difficulties, named and positioned
	/// by index, and zeroes oldBag.
	/// </summary>
	void UseLevels(params int[] difficulties)
	{
		saved.levels = difficulties.Select((d, i) => new LevelEditor.Level { name = "Level" + i, pos = i, difficulty = d, level = "g,g,g,g,g,g,g,\n" }).ToList();
		saved.oldBag = new int[5];
	}

	/// <summary>What hopping near the end of the built level does: the next level is built and set, not yet reached.</summary>
	void LoadNextLevel()
	{
		// scoreMove equal to col puts the player at the end of the built columns for
		// CheckLevelLoad.
		host.Game.scoreMove = editor.col;
		editor.CheckLevelLoad();
	}

	/// <summary>
	/// Stands a rock at (0, 0, z) and more at the given (x, dz) offsets, runs FixRock from 2.5
	/// above it, and returns the mesh and turn chosen.
	/// </summary>
	Mesh Rock(int z, out Quaternion turn, params (int x, int z)[] neighbours)
	{
		GameObject rock = GameObject.Instantiate(editor.prefabs[3], new Vector3(0, 0, z), Quaternion.identity);
		foreach ((int x, int dz) in neighbours)
			GameObject.Instantiate(editor.prefabs[3], new Vector3(x, 0, z + dz), Quaternion.identity);
		editor.FixRock(new Vector3(0, 2.5f, z), rock);
		turn = rock.transform.rotation;
		return rock.GetComponent<MeshFilter>().mesh;
	}

	/// <summary>
	/// Counts children of every holder with that name at exactly that z.
	/// </summary>
	int Count(string name, float z) =>
		host.Game.holders.SelectMany(h => h.transform.Cast<Transform>()).Count(t => t.name == name && t.position.z == z);

	/// <summary>
	/// The newest child, since each spawn is added last.
	/// </summary>
	static Transform Last(Transform holder) => holder.GetChild(holder.childCount - 1);

	/// <summary>
	/// Compares with == and puts both values in the failure message.
	/// </summary>
	static void AssertAt(Vector3 expected, Transform t) => Assert.True(expected == t.position, expected + " != " + t.position);
}
