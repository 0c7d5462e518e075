using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The host's part: builds the scene, plays one typed command at a time and tells what a player
/// would see change.</summary>
public class Host
{
	static readonly string[] Keys = { "w", "a", "s", "d", "up", "down", "left", "right", "space", "escape", "backspace", "`" };
	readonly Dictionary<string, string> seen = new Dictionary<string, string>();
	GameManager shown;
	int hits;

	/// <summary>The scene's GameManager; a restart builds a new one.</summary>
	public GameManager Game => GameObject.Find("GameManager").GetComponent<GameManager>();

	public Host(int seed)
	{
		Engine.Reset();
		UnityEngine.Random.InitState(seed);
		Engine.RegisterScene(GameScene.Name, GameScene.Build);
		Engine.LoadScene(GameScene.Name);
		Look();
	}

	/// <summary>Runs one command, then about half a second of the game, and returns what changed.</summary>
	public string Do(string command)
	{
		string[] word = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (word.Length == 0)
			return string.Empty;
		GameManager gm = Game;
		float seconds = 0.5f;
		try
		{
			int n = word.Length > 1 && int.TryParse(word[1], out int parsed) ? parsed : 0;
			switch (word[0])
			{
				case "wait": seconds = Number(word[1]); break;
				case "click": Click(gm, word[1], word.Length > 2 ? int.Parse(word[2]) : 0); break;
				case "slider":
					gm.sliders[n].value = Number(word[2]);
					new Action[] { gm.ChangeTime, gm.ChangeInput, gm.ChangeVolume, gm.ChangeMusicVolume }[n]();
					break;
				case "toggle":
					if (!gm.otherToggles[n].interactable)
						break;
					gm.otherToggles[n].isOn = !gm.otherToggles[n].isOn;
					new Action[] { gm.DisablePickups, gm.DisableRealTimeHazards, gm.CoinReplenish, gm.StartDeathTimer, gm.ToggleFPS,
						gm.ToggleControls, gm.ToggleCamera }[n]();
					break;
				case "dropdown":
					gm.graphics.value = n;
					gm.SetGraphics();
					break;
				case "signin": GameJolt.UI.Manager.Instance.signinWindow.SignIn(word[1]); break;
				case "close": GameJolt.UI.Manager.Instance.signinWindow.Close(); break;
				case "quit": Application.Quit(); break;
				default:
					if (!Keys.Contains(word[0]))
						return "unknown command: " + command + "\n";
					Input.Press(word[0]);
					break;
			}
		}
		catch (Exception e)
		{
			return "error: " + (e.InnerException ?? e).Message + "\n";
		}
		Engine.Run(seconds);
		if (!ReferenceEquals(Game, gm))
			Engine.Step();//A scene loaded at the end of the last frame starts before it is looked at.
		return Look();
	}

	static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

	/// <summary>A button's handler: ListButton.ClickUnlockable on unlock entry N, LevelEditor.GenerateLevel, or GameManager's method by name.</summary>
	static void Click(GameManager gm, string name, int n)
	{
		if (name == "ClickUnlockable")
			gm.achieves.UnlockList[n].GetComponent<ListButton>().ClickUnlockable();
		else if (name == "GenerateLevel")
			gm.GetComponent<LevelEditor>().GenerateLevel();
		else
		{
			System.Reflection.MethodInfo method = typeof(GameManager).GetMethod(name) ?? throw new ArgumentException("no button " + name);
			method.Invoke(gm, method.GetParameters().Length == 0 ? null : new object[] { n });
		}
	}

	/// <summary>The lines that differ from the last look: texts in view, menus, the sign-in window, the player, analytics hits.</summary>
	string Look()
	{
		GameManager gm = Game;
		StringBuilder lines = new StringBuilder();
		bool print = shown is object;//The first look only takes note; a destroyed GameManager still counts here.
		if (print && !ReferenceEquals(shown, gm))
			lines.AppendLine("scene loaded");
		List<(string, string)> state = new List<(string, string)>();
		foreach (Text text in gm.UItext.Concat(gm.controlText).Concat(gm.sliderNums).Concat(gm.achieveText))
			state.Add((text.name, text.gameObject.activeInHierarchy ? text.text : null));
		for (int i = 0; i < gm.achieves.UnlockList.Count; i++)
			if (gm.achieves.UnlockList[i])
				foreach (Text text in gm.achieves.UnlockList[i].GetComponent<ListButton>().UItext)
					state.Add(("unlock " + i + " " + text.name, text.gameObject.activeInHierarchy ? text.text : null));
		for (int i = 0; i < gm.UIholders.Length; i++)
			state.Add(("menu " + i + " " + gm.UIholders[i].name, gm.UIholders[i].activeInHierarchy ? "open" : "closed"));
		state.Add(("sign-in window", GameObject.Find("SignInWindow") ? "open" : "closed"));
		Unit player = gm.player;
		state.Add(("player", player.HP > 0 ? "(" + Mathf.RoundToInt(player.myTrans.position.x) + ", " + Mathf.RoundToInt(player.myTrans.position.z) + ") HP " + player.HP : "HP 0"));
		foreach ((string label, string value) in state)
		{
			if (seen.TryGetValue(label, out string old) && old == value)
				continue;
			seen[label] = value;
			if (print && value != null)
				lines.AppendLine(label + ": " + value);
		}
		foreach (GoogleUniversalAnalytics.Hit hit in Analytics.gua.sentHits.Skip(hits))
			lines.AppendLine("analytics: " + hit);
		hits = Analytics.gua.sentHits.Count;
		shown = gm;
		return lines.ToString();
	}
}
