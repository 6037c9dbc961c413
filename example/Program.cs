/*
 * Runs the game as a text program: Main loads the title scene, then reads one command per line,
 * passes it to Do and prints Screen after each, until Application.quit is set or input ends. Start
 * registers the three scene builders with Engine and asks for a load; no frame is running, so the
 * load and the Awake and Start calls happen at once, and then one frame is stepped. Do turns a
 * command into Input axes and buttons, steps frames and clears the input again. Title, Credits and
 * Level build the objects by hand and fill private fields through Set, as the inspector would.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using cakeslice;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;

/// <summary>
/// The start: does Unity's part. It builds the scenes in code, runs the frames and takes typed
/// commands, one a line, printing the screen as text after each.
/// </summary>
public static class Game
{
	public static void Main()
	{
		Start("Title");
		Console.Write(Screen());

		string line;
		while (!Application.quit && (line = Console.ReadLine()) != null)
		{
			Do(line);
			Console.Write(Screen());
		}
	}

	public static void Start(string scene)
	{
		// Assigning by key makes repeated Start calls overwrite the entries instead of throwing,
		// so tests can call Start again and again; later loads by name, from a menu or GameOver,
		// find the builder here.
		Engine.scenes["Title"] = Title;
		Engine.scenes["Credits"] = Credits;
		Engine.scenes["Level"] = Level;
		// A quit from an earlier run would otherwise stop Main's loop and Do's frame loop straight
		// away.
		Application.quit = false;
		AudioSource.played.Clear();
		SceneManager.LoadScene(scene);
		// Because of this step, the first screen shows the state after one frame of Updates, not
		// the state just after building.
		Engine.Step();
	}

	// left/right N hold a direction for N frames; wait N waits; cinematic sets the camera's
	// cinematicTrigger; any other word presses that button for one frame.
	public static void Do(string line)
	{
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
		{
			return;
		}

		switch (words[0])
		{
			case "left":
			case "right":
				Input.axes["Horizontal"] = words[0] == "left" ? -1f : 1f;
				break;
			case "up":
			case "down":
				Input.axes["Vertical"] = words[0] == "up" ? 1f : -1f;
				// Vertical is both a held axis and a button; the button lasts only the first frame
				// because Do clears buttons after each step.
				Input.buttonsDown.Add("Vertical");
				break;
			case "wait":
				break;
			case "cinematic":
				Camera.main.GetComponent<CameraSystem>().cinematicTrigger = true;
				break;
			default:
				// The first letter is upper-cased, so "pickup" presses "Pickup" and "jump" presses
				// "Jump"; RemoveEmptyEntries means the word always has a first character.
				Input.buttonsDown.Add(char.ToUpper(words[0][0]) + words[0].Substring(1));
				break;
		}

		// For "right 31" this runs 31 frames; a count that is not a number makes int.Parse throw,
		// and zero or less steps no frame.
		int frames = words.Length > 1 ? int.Parse(words[1]) : 1;
		for (int i = 0; i < frames && !Application.quit; i++)
		{
			Engine.Step();
			// Cleared after each step, so GetButtonDown is true for the first frame only, while
			// the axes stay set for every frame of the command.
			Input.buttonsDown.Clear();
		}
		Input.axes.Clear();
	}

	public static string Screen()
	{
		StringBuilder text = new StringBuilder($"[{Engine.activeScene}]\n");
		// Objects without components are left out, such as the Items, Enemies and Possessions
		// holders, because Transform is not kept in the components list.
		foreach (GameObject g in Engine.objects.Where(g => g.activeInHierarchy && g.components.Count > 0))
		{
			text.Append($"{g.name} ({g.transform.position.x:0.00}, {g.transform.position.y:0.00})");

			if (g.transform.localScale.x < 0f)
			{
				text.Append(" facing left");
			}

			SpriteRenderer sr = g.GetComponent<SpriteRenderer>();
			if (sr && sr.color.a != 1f)
			{
				text.Append($" alpha {sr.color.a}");
			}

			if (g.GetComponent<Outline>()?.enabled == true)
			{
				text.Append(" outlined");
			}

			// Each Animator parameter is shown, with floats at two decimals; triggers show as
			// counts.
			foreach (KeyValuePair<string, object> p in g.GetComponent<Animator>()?.parameters ?? new Dictionary<string, object>())
			{
				text.Append($" {p.Key}={(p.Value is float f ? f.ToString("0.00") : p.Value)}");
			}

			if (g.GetComponent<Player>())
			{
				// GetChild(0) is Possessions, because Level makes it the player's first child.
				text.Append(" holds [" + string.Join(", ", g.transform.GetChild(0).Cast<Transform>().Select(t => t.gameObject.name)) + "]");
			}
			text.Append('\n');
		}

		text.Append("sounds: " + string.Join(", ", AudioSource.played) + "\n\n");
		// Emptied here so that each screen lists only the sounds played since the one before.
		AudioSource.played.Clear();
		return text.ToString();
	}

	// Sets a field as the scene would in Unity's inspector.
	public static void Set(object target, string field, object value)
	{
		// GetField looks only at the runtime type, and a misspelled name returns null, so SetValue
		// then throws a NullReferenceException.
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
	}

	private static void Title()
	{
		Menu(("Play", "Level"), ("Credits", "Credits"));
	}

	private static void Credits()
	{
		Menu(("Back", "Title"));
	}

	private static void Menu(params (string name, string scene)[] choices)
	{
		GameObject menu = new GameObject("Menu");
		List<Transform> options = new List<Transform>();
		foreach ((string name, string scene) in choices)
		{
			// y is -options.Count, so the options sit at 0, -1, -2 in order, with the first one on
			// top.
			GameObject option = Body<BoxCollider2D>(name, 0f, -options.Count, 4f, 1f);
			option.AddComponent<MenuOption>().scene = scene;
			options.Add(option.transform);
		}
		Set(menu.AddComponent<Menu>(), "options", options);
	}

	private static void Level()
	{
		// The ground's top edge is at y 0 (centre -0.5, height 1), so objects 1 high placed at y
		// 0.5 and 2 high at y 1 start out resting on it.
		Body<BoxCollider2D>("Ground", 0f, -0.5f, 200f, 1f, "Ground");
		Transform items = new GameObject("Items").transform;
		Transform enemies = new GameObject("Enemies").transform;
		AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

		GameObject manager = new GameObject("GameManager");
		manager.AddComponent<AudioSource>();
		GameManager gameManager = manager.AddComponent<GameManager>();
		gameManager.bossMode = true;
		gameManager.itemContainer = items;
		gameManager.enemyContainer = enemies;
		foreach (string clip in new[] { "jump", "throw", "hurt", "splash", "boss", "kill", "emerge" })
		{
			// "jump" fills the field jumpClip with a clip named "jump"; that name is what shows in
			// the sounds line.
			Set(gameManager, clip + "Clip", new AudioClip { name = clip });
		}

		GameObject player = Body<BoxCollider2D>("Player", 0f, 1f, 1f, 2f, "Player");
		player.AddComponent<Animator>();
		Player playerClass = player.AddComponent<Player>();
		GameObject possessions = new GameObject("Possessions");
		// Possessions must stay the player's first child for Screen and for the tests' Held
		// helper.
		possessions.transform.parent = player.transform;
		Set(playerClass, "possessions", possessions);
		Set(playerClass, "animationCurve", curve);

		float[] itemX = { 2f, -3f, 4f };
		for (int weight = 1; weight <= 3; weight++)
		{
			GameObject item = Body<BoxCollider2D>("Item" + weight, itemX[weight - 1], 0.5f, 1f, 1f, "Item", items);
			item.AddComponent<Outline>().enabled = false;
			item.AddComponent<Item>().weight = weight;
		}

		AddPaper("ToiletPaper1", 18f, enemies);
		AddPaper("ToiletPaper2", 21f, enemies);
		// The boss's prefab stays out of the scene, as an asset would.
		GameObject prefab = AddPaper("ToiletPaper", 0f, null);
		// Once removed from Engine.objects, the prefab is never woken or updated and is not found
		// by tag or by FindObjectsOfType; with no parent it is not in Enemies either.
		Engine.objects.Remove(prefab);

		AddToilet("Toilet", 9f, false);
		AddToilet("BrokenToilet", 14f, true);

		Door doorA = AddDoor("DoorA", -6f);
		Door doorB = AddDoor("DoorB", -12f);
		// Each door points at the other, so both work in either direction.
		doorA.opposite = doorB.transform;
		doorB.opposite = doorA.transform;

		GameObject boss = Body<BoxCollider2D>("Boss", 30f, 1f, 2f, 2f, "Boss");
		boss.AddComponent<Animator>();
		boss.AddComponent<Outline>().enabled = false;
		Boss bossClass = boss.AddComponent<Boss>();
		bossClass.weight = 3;
		bossClass.capacity = 3f;
		Set(bossClass, "toiletpaper", prefab.transform);
		Set(bossClass, "jump", new Vector2(0.05f, 12f));
		Set(bossClass, "thinkTime", 1f);
		Set(bossClass, "spawnTime", 1.5f);
		Set(bossClass, "jumpsToSpawn", 3);
		Set(bossClass, "totalHealth", 3);
		Set(bossClass, "dazeTime", 6f);

		GameObject camera = new GameObject("Camera") { tag = "MainCamera" };
		// y 4 is the player's y of 1 plus the camera's yOffset of 3.
		camera.transform.position = new Vector3(0f, 4f, -10f);
		camera.AddComponent<Camera>();
		CameraSystem cameraSystem = camera.AddComponent<CameraSystem>();
		cameraSystem.target = player.transform;
		cameraSystem.yOffset = 3f;
		Set(cameraSystem, "animationCurve", curve);
		// The bars are children of the camera at local y 6 and -6, so they move with it.
		Set(cameraSystem, "topBar", Body<BoxCollider2D>("TopBar", 0f, 6f, 20f, 1f, parent: camera.transform).transform);
		Set(cameraSystem, "bottomBar", Body<BoxCollider2D>("BottomBar", 0f, -6f, 20f, 1f, parent: camera.transform).transform);
		Set(cameraSystem, "shakePower", 0.2f);
		Set(cameraSystem, "shakeDuration", 0.25f);
	}

	// An object with a blank sprite and a collider of the given size.
	private static GameObject Body<T>(string name, float x, float y, float width, float height, string tag = "Untagged", Transform parent = null) where T : Collider2D, new()
	{
		GameObject body = new GameObject(name) { tag = tag };
		// The parent is set before localPosition, so x and y are read relative to the parent when
		// there is one.
		body.transform.parent = parent;
		body.transform.localPosition = new Vector3(x, y, 0f);
		body.AddComponent<SpriteRenderer>();
		body.AddComponent<T>().size = new Vector2(width, height);
		return body;
	}

	private static GameObject AddPaper(string name, float x, Transform parent)
	{
		GameObject paper = Body<BoxCollider2D>(name, x, 0.5f, 1f, 1f, "Enemy", parent);
		paper.AddComponent<Animator>();
		paper.AddComponent<Outline>().enabled = false;
		paper.AddComponent<ToiletPaper>();
		return paper;
	}

	private static void AddToilet(string name, float x, bool broken)
	{
		GameObject toilet = Body<BoxCollider2D>(name, x, 0.5f, 1f, 1f);
		toilet.AddComponent<Animator>();
		toilet.AddComponent<Toilet>().broken = broken;
	}

	private static Door AddDoor(string name, float x)
	{
		GameObject door = Body<TilemapCollider2D>(name, x, 1f, 1f, 2f);
		door.AddComponent<Outline>().enabled = false;
		return door.AddComponent<Door>();
	}
}
