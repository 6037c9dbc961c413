/*
 * Plays the level through Game.Start and Game.Do as typed commands would, then checks positions,
 * held objects, Animator parameters and the sounds played. Engine objects, Time, Input and the
 * sound list are static, so the assembly attribute below turns off parallel runs. xUnit makes a
 * new JobTests for each test, so the constructor rebuilds the level before each one. Time.time is
 * never reset, so the checks count frames rather than reading clock values.
 */
using System.Linq;
using System.Reflection;
using cakeslice;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the start's level (or title) through the stand-in engine, as typed commands do.
public class JobTests
{
	public JobTests()
	{
		Game.Start("Level");
	}

	/// <summary>
	/// First throws if no object has the name; when names repeat, the earliest in Engine.objects
	/// wins.
	/// </summary>
	private static GameObject Find(string name) => Engine.objects.First(g => g.name == name);
	private static T Get<T>(string name) => Find(name).GetComponent<T>();
	private static Vector3 At(string name) => Find(name).transform.position;
	private static void Place(string name, float x, float y) => Find(name).transform.position = new Vector3(x, y, 0f);
	private static string Held() => string.Join(",", Find("Possessions").transform.Cast<Transform>().Select(t => t.gameObject.name));
	/// <summary>
	/// Only non-public fields declared on the runtime type are found.
	/// </summary>
	private static object Field(object target, string field) => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

	/// <summary>
	/// Clears the list, so the next call sees only the sounds played after this one.
	/// </summary>
	private static string Sounds()
	{
		string sounds = string.Join(",", AudioSource.played);
		AudioSource.played.Clear();
		return sounds;
	}

	// Puts an object in flight, its bottom half a unit above a spot's middle, as if thrown there.
	private static void ThrowAt(string name, Vector3 spot)
	{
		// The centre goes half the collider's height above the spot; for Item1 (height 1) that is
		// 0.5 up, so its bottom sits level with the spot's middle.
		Find(name).transform.position = spot + new Vector3(0f, Get<BoxCollider2D>(name).size.y / 2f, 0f);
		Get<Item>(name).Throw(0f);
		// One frame lets the thrown object reach what it was aimed at.
		Game.Do("wait");
	}

	[Fact]
	public void TitleMenuWrapsLoadsAndCancels()
	{
		Game.Start("Title");
		string Shown() => string.Join(",", Engine.objects.Where(g => g.activeInHierarchy && g.GetComponent<MenuOption>()).Select(g => g.name));
		// Only the selected option is active; with two options, "up" from Play wraps to Credits
		// and "down" wraps back.
		Assert.Equal("Play", Shown());
		Game.Do("up");
		Assert.Equal("Credits", Shown());
		Game.Do("down");
		Assert.Equal("Play", Shown());
		Game.Do("up");
		Game.Do("jump");
		Assert.Equal("Credits", Engine.activeScene);
		Game.Do("cancel");
		Assert.Equal("Title", Engine.activeScene);
		// Cancel on Credits goes back to Title; cancel on Title quits.
		Game.Do("cancel");
		Assert.True(Application.quit);
	}

	[Fact]
	public void PlayerWalksTurnsJumpsAndLands()
	{
		Game.Do("right 31");
		Assert.Equal(2.5f, At("Player").x, 2);
		Assert.True(Find("Player").transform.localScale.x > 0f);
		Game.Do("left");
		Assert.True(Find("Player").transform.localScale.x < 0f);
		Game.Do("jump");
		Game.Do("wait 10");
		Assert.True(At("Player").y > 2f);
		Game.Do("wait 60");
		// y 1 is the ground's top at 0 plus half of the player's height of 2.
		Assert.Equal(1f, At("Player").y, 3);
		Assert.True(Get<Player>("Player").grounded);
		Assert.Equal(At("Player").x, At("Camera").x, 1);
	}

	[Fact]
	public void PickupOutlinesFirstStacksAndDropsFromTheBottomOverTheLimit()
	{
		Place("Item2", 0.5f, 0.5f);
		Game.Do("wait");
		Assert.True(Get<Outline>("Item2").enabled);
		Place("Item1", 0f, 0.5f);
		Game.Do("wait");
		// Once Item1 is at the player's own x, the outline moves from Item2 to Item1.
		Assert.True(Get<Outline>("Item1").enabled);
		Assert.False(Get<Outline>("Item2").enabled);
		Game.Do("pickup");
		Game.Do("pickup");
		Assert.Equal("Item1,Item2", Held());
		Game.Do("wait 30");
		Assert.True(At("Item2").y > At("Item1").y);
		Place("Item3", 0f, 0.5f);
		Game.Do("pickup");
		// After a third pickup only Item3 is held, and Item1 has been let go.
		Assert.Equal("Item3", Held());
		Assert.False(Get<Item>("Item1").beingHeld);
	}

	[Fact]
	public void PickingAnItemUpFreesWhatIsStuckToIt()
	{
		Place("Item1", 5f, 0.5f);
		Place("Item2", 5f, 3f);
		Game.Do("wait 60");
		Assert.Equal(Find("Item1").transform, Get<Item>("Item2").stuckTo);
		// 1.5 is Item1's top at 1 plus half of Item2's height; when Item1 is lifted, Item2 comes
		// free and falls to 0.5 on the ground.
		Assert.Equal(1.5f, At("Item2").y, 3);
		Place("Player", 5f, 1f);
		Game.Do("pickup");
		Assert.Null(Get<Item>("Item2").stuckTo);
		Game.Do("wait 60");
		Assert.Equal(0.5f, At("Item2").y, 3);
	}

	[Fact]
	public void ThrowSendsTheBottomAheadAndTheStackClosesUp()
	{
		Place("Item1", 0f, 0.5f);
		Game.Do("pickup");
		Place("Item2", 0f, 0.5f);
		Game.Do("pickup");
		Game.Do("wait 30");
		Game.Do("throw");
		Assert.Equal("throw", Sounds().Split(',').Last());
		Assert.Equal("Item2", Held());
		Game.Do("wait 60");
		Assert.InRange(At("Item1").x, 3f, 8f);
		Assert.Equal(0.5f, At("Item1").y, 3);
		Assert.False(Get<Item>("Item1").beingThrown);
		Assert.Equal(2.5f, At("Item2").y, 2);
		// With Item2 still in hand Holding stays true; it turns false only after the last throw.
		Assert.Equal(true, Get<Animator>("Player").parameters["Holding"]);
		Game.Do("throw");
		Assert.Equal(false, Get<Animator>("Player").parameters["Holding"]);
	}

	[Fact]
	public void ThrownItemIsFlushedAndHeavyOneShakesTheCamera()
	{
		Place("Player", 4.5f, 1f);
		Place("Item1", 4.5f, 0.5f);
		Game.Do("pickup");
		Game.Do("wait 30");
		Sounds();
		Game.Do("throw");
		Game.Do("wait 60");
		Assert.False(Find("Item1").activeSelf);
		Assert.StartsWith("throw,splash", Sounds());
		// A count of 1 means the stub's SetTrigger fired Flush once.
		Assert.Equal(1, Get<Animator>("Toilet").parameters["Flush"]);
		Vector3 still = At("Camera");
		ThrowAt("Item3", At("Toilet"));
		Assert.False(Find("Item3").activeSelf);
		// Item3, weight 3, is the heavy one whose flush moves the camera.
		Assert.NotEqual(still, At("Camera"));
	}

	[Fact]
	public void ToiletTakesItemsAndEnemiesWhenWorkingAndTheBossWhenBroken()
	{
		// The boss is marked dead so it can be thrown; the broken toilet turns Item1 away and the
		// working one turns the boss away.
		Get<Boss>("Boss").dead = true;
		ThrowAt("Item1", At("BrokenToilet"));
		ThrowAt("Boss", At("Toilet"));
		Assert.True(Find("Item1").activeSelf);
		Assert.True(Find("Boss").activeSelf);
		ThrowAt("Item1", At("Toilet"));
		ThrowAt("ToiletPaper1", At("Toilet"));
		ThrowAt("Boss", At("BrokenToilet"));
		Assert.False(Find("Item1").activeSelf);
		Assert.False(Find("ToiletPaper1").activeSelf);
		Assert.False(Find("Boss").activeSelf);
	}

	[Fact]
	public void ThrownItemDazesToiletPaperWhichIsCarriedAndWakes()
	{
		ToiletPaper paper = Get<ToiletPaper>("ToiletPaper1");
		ThrowAt("Item1", new Vector3(At("ToiletPaper1").x, 1f, 0f));
		Assert.True(paper.dazed);
		// Zero decimal places rounds the comparison, so any bounce speed that rounds to 4 passes.
		Assert.Equal(4f, Get<Item>("Item1").velocity.y, 0);
		Place("ToiletPaper1", 0f, 0.5f);
		Game.Do("wait");
		Assert.True(Get<Outline>("ToiletPaper1").enabled);
		Game.Do("pickup");
		Game.Do("wait 30");
		Game.Do("throw");
		Game.Do("wait 60");
		float rest = At("ToiletPaper1").x;
		// The daze lasts 5 s, 300 frames at 1/60, and restarts on landing; about 260 frames after
		// the throw it is in its last, shaking second, and 100 more frames take it past the end.
		Game.Do("wait 200");
		Assert.True(paper.dazed);
		Assert.NotEqual(rest, At("ToiletPaper1").x);
		Game.Do("wait 100");
		Assert.False(paper.dazed);
		Assert.Equal(false, Get<Animator>("ToiletPaper1").parameters["Dazed"]);
	}

	[Fact]
	public void TouchingToiletPaperHurtsDropsTheStackAndBlinks()
	{
		Place("Item1", 0f, 0.5f);
		Game.Do("pickup");
		Place("ToiletPaper1", 0.5f, 0.5f);
		Sounds();
		Game.Do("wait");
		Assert.Equal("hurt", Sounds());
		Assert.Equal(9, Field(Get<Player>("Player"), "health"));
		Assert.Equal("", Held());
		// Being hurt drops the stack and launches it upward.
		Assert.True(Get<Item>("Item1").velocity.y > 8f);
		Game.Do("wait 10");
		Assert.True(At("Player").x < -1f);
		Assert.NotEqual(1f, Get<SpriteRenderer>("Player").color.a);
		Place("ToiletPaper1", At("Player").x, 0.5f);
		Game.Do("wait");
		// A second touch while blinking plays no hurt sound.
		Assert.Equal("", Sounds());
		Game.Do("wait 180");
		Assert.Equal(1f, Get<SpriteRenderer>("Player").color.a);
	}

	[Fact]
	public void ZeroHealthEndsTheRun()
	{
		GameObject player = Find("Player");
		Game.Set(player.GetComponent<Player>(), "health", 1);
		Place("ToiletPaper1", 0.5f, 0.5f);
		Game.Do("wait");
		// The reload happens at the end of the frame and builds new objects, so Find returns a new
		// Player and ToiletPaper1 is back at its built x of 18.
		Assert.NotSame(player, Find("Player"));
		Assert.Equal(18f, At("ToiletPaper1").x);
	}

	[Fact]
	public void DoorLeadsToTheBottomOfTheOppositeDoor()
	{
		Place("Player", -6f, 1f);
		Game.Do("wait");
		Assert.True(Get<Outline>("DoorA").enabled);
		Game.Do("up");
		Assert.Equal(-12f, At("Player").x);
		// DoorB is at x -12, and y 1 means the player stands on the ground.
		Assert.Equal(1f, At("Player").y, 3);
	}

	[Fact]
	public void BossJumpsAtThePlayerAndSummonsReusingInactivePaper()
	{
		Sounds();
		// At 1/60 s a frame, 61 frames is just over the boss's thinkTime of 1 s.
		Game.Do("wait 61");
		Assert.Equal("jump", Sounds());
		Assert.True(Find("Boss").transform.localScale.x < 0f);
		Get<ToiletPaper>("ToiletPaper2").ByeBye();
		Game.Do("wait 420");
		Assert.True(Find("ToiletPaper2").activeSelf);
		Assert.Contains("emerge", Sounds());
		// The inactive ToiletPaper2 is switched back on rather than cloned, so the count stays 2;
		// the prefab is not counted because it is not in Engine.objects.
		Assert.Equal(2, Engine.objects.Count(g => g.CompareTag("Enemy")));
		Game.Do("wait 420");
		Assert.Equal(3, Engine.objects.Count(g => g.CompareTag("Enemy")));
		// The third enemy is a clone, and GetEnemies has picked it up too.
		Assert.Equal(3, GameManager.instance.GetEnemies().Count);
	}

	[Fact]
	public void BossIsHitOncePerThrowDazedThenFilledAndKilled()
	{
		Boss boss = Get<Boss>("Boss");
		Vector3 spot = At("Boss");
		ThrowAt("Item1", spot);
		ThrowAt("Item1", spot);
		Assert.Equal("boss", Sounds());
		// Two throws with no wait between them count as one hit: one "boss" sound, and health goes
		// from 3 to 2.
		Assert.Equal(2, Field(boss, "health"));
		Game.Do("wait 20");
		ThrowAt("Item1", spot);
		Assert.Equal(1, Field(boss, "health"));
		Place("Item1", 25f, 0.5f);
		ThrowAt("Item2", spot);
		Assert.True(boss.dazed);
		// Being dazed sets health back to 3, the totalHealth given in the level.
		Assert.Equal(3, Field(boss, "health"));
		Game.Do("wait 20");
		ThrowAt("Item2", At("Boss"));
		Assert.False(Find("Item2").activeSelf);
		Assert.False(boss.dead);
		ThrowAt("Item1", At("Boss"));
		Assert.True(boss.dead);
		Assert.Equal("boss,boss,splash,splash,kill", Sounds());
		Assert.False(Find("ToiletPaper1").activeSelf);
		Place("Player", At("Boss").x, 1f);
		Game.Do("wait 30");
		Game.Do("pickup");
		Assert.Equal("Boss", Held());
	}

	[Fact]
	public void CameraFollowsAndSlidesCinematicBars()
	{
		// The stub starts these at 1 and -1, so these values show that something in the level
		// changed them.
		Assert.Equal(0, QualitySettings.vSyncCount);
		Assert.Equal(60, Application.targetFrameRate);
		CameraSystem cameraSystem = Get<CameraSystem>("Camera");
		Game.Do("cinematic");
		Game.Do("wait 60");
		Assert.Equal(5f, Find("TopBar").transform.localPosition.y, 3);
		Assert.Equal(-5f, Find("BottomBar").transform.localPosition.y, 3);
		Assert.Equal(1.325f, cameraSystem.yOffset, 3);
		// After 60 frames yOffset has gone from 3 to 1.325, so the camera sits at the player's y
		// of 1 plus 1.325, and the bars have moved from 6 and -6 to 5 and -5.
		Assert.Equal(1f + 1.325f, At("Camera").y, 2);
		Game.Do("cinematic");
		Game.Do("wait 60");
		Assert.Equal(6f, Find("TopBar").transform.localPosition.y, 3);
		Assert.Equal(3f, cameraSystem.yOffset, 3);
	}
}
