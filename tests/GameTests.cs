/*
 * Drives level 0 headlessly with scripted keys and fixed-step frames, then checks world layout,
 * dialogue, flight physics, landing rules, scoring and restarts. Begin reseeds Unity's random
 * generator, clears Story's private static hasRepeated flag and starts the engine, so each test
 * begins from the same world. Play hands timed key lines to Program.Play and steps frames up to a
 * target time. Watch steps the same way while recording dialogue changes. All tests share static
 * engine state, and the assembly attribute turns off parallel runs so their frames never
 * interleave.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test a job of the game through level 0 as the example builds it, then the rules the jobs rest on.
public class GameTests {
	// the README's landing on seed 5: both engines, a shake (26 to 26.8 s), a dip (35 s), engines off (38 s), F1
	static readonly string[] land = File.ReadAllLines("land.keys");

	/// <summary>
	/// Seed 5 by default, the seed the land.keys landing was recorded on.
	/// </summary>
	static Flight Begin (int seed = 5) {
		UnityEngine.Random.InitState(seed);
		// The flag is static, so without this reset a value left by an earlier test would carry
		// into this run.
		typeof(Story).GetField("hasRepeated", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		Engine.Begin(Program.Level);
		return Story.entity.flight;
	}

	/// <summary>
	/// Key times are absolute simulation seconds, not offsets from the call. If frames already
	/// reach until, no frame is stepped.
	/// </summary>
	static void Play (float until, params string[] keys) {
		Program.Play(new StringReader(string.Join("\n", keys)));
		while (Engine.frames * Time.fixedDeltaTime < until) Engine.Step();
	}

	// the dialogue lines as they appear, with their times
	static List<string> Watch (float until) {
		List<string> seen = new List<string>();
		// last starts empty on each call and is updated after every step. Text that clears and
		// then reappears unchanged is therefore recorded again, while blank text is never
		// recorded.
		for (string last = ""; Engine.frames * Time.fixedDeltaTime < until; last = Story.entity.dialogueText.text) {
			Engine.Step();
			if (Story.entity.dialogueText.text != last && Story.entity.dialogueText.text != "") seen.Add(Time.time.ToString("F2", CultureInfo.InvariantCulture) + " " + Story.entity.dialogueText.text);
		}
		return seen;
	}

	static string Dialogue { get { return Story.entity.dialogueText.text; } }

	/// <summary>
	/// Tests compare against the i-th dialogue entry's name rather than literal wording.
	/// </summary>
	static string Line (int i) { return Story.entity.dialogues[i].name; }

	[Fact]
	public void WorldLaysTheTilesAndAirportsInTheirBands () {
		Begin();
		Engine.Step();
		Collider[] tiles = UnityEngine.Object.FindObjectsOfType<Collider>();
		Collider[] runways = tiles.Where(c => c.tag != "Explodium").ToArray();
		// Of 400 colliders, exactly 6 are not tagged Explodium and are taken as runways.
		Assert.Equal(400, tiles.Length);
		Assert.Equal(6, runways.Length);
		foreach (Collider r in runways) {
			// (x + 3000) / 300 turns a position into a 300 m cell index, for example x = -2100
			// gives 3. Runways may sit only in cells 2–5 or 9–12 on each axis.
			Assert.Contains((r.transform.position.x + 3000) / 300, new float[] { 2, 3, 4, 5, 9, 10, 11, 12 });
			Assert.Contains((r.transform.position.z + 3000) / 300, new float[] { 2, 3, 4, 5, 9, 10, 11, 12 });
		}
		// Other tiles may be turned only 0, 90 or 180 degrees.
		int[] turns = tiles.Except(runways).Select(c => Mathf.RoundToInt(c.transform.eulerAngles.y)).Distinct().OrderBy(a => a).ToArray();
		Assert.Equal(new[] { 0, 90, 180 }, turns);
	}

	[Fact]
	public void HeadingNamesTheNearestAirport () {
		Begin(9);
		Play(22);
		Assert.Equal("Nearest airport: <color=red>Northwest at 320</color>", Dialogue);
	}

	[Fact]
	public void IntroTellsTheStoryThenFreesThePlane () {
		Flight f = Begin();
		List<string> seen = Watch(10.6f);
		Assert.True(f.fluidticles.enableEmission && !f.wiggle);
		seen.AddRange(Watch(19));
		// Each expected time is paired by position with dialogue entries 0 to 6.
		Assert.Equal(new[] { 3, 6, 9, 11, 13, 15, 18.5 }.Select((t, i) => t.ToString("F2", CultureInfo.InvariantCulture) + " " + Line(i)), seen);
		Assert.Equal(0, Story.entity.fadeScreen.alpha);
		Assert.True(f.fluidticles.enableEmission && f.wiggle && !f.startSQ);
	}

	[Fact]
	public void EnginesThrustTurnLiftAndBurnFuel () {
		Flight f = Begin();
		// Holding A from 5 s burns no fuel up to 17.6 s.
		Play(17.6f, "5 A down");
		Assert.Equal(10000, f.fuel);
		// A is released and pressed again once the plane is free. The left engine alone must swing
		// the heading into 30–180 degrees.
		Play(20, "17.6 A up", "17.7 A down");
		Assert.InRange(f.transform.eulerAngles.y, 30, 180);
		Assert.True(f.particles[0].enableEmission && !f.particles[1].enableEmission);
		Assert.True(f.leftAudio.volume > f.rightAudio.volume);
		// Pitch tracks volume plus 0.5.
		Assert.Equal(f.leftAudio.volume + 0.5f, f.leftAudio.pitch);
		float heading = f.transform.eulerAngles.y;
		// Adding D keeps the heading within 2 degrees while the plane climbs faster than 55.
		Play(36, "20 D down");
		Assert.Equal(heading, f.transform.eulerAngles.y, 2f);
		Assert.True(f.rb.velocity.y > 0 && f.rb.velocity.magnitude > 55);
		int fuel = f.fuel;
		Engine.Step();
		// Both engines together burn 2 units per frame.
		Assert.Equal(fuel - 2, f.fuel);
	}

	[Fact]
	public void GearIsTalkedAboutThenDropsWhenShaken () {
		Flight f = Begin();
		Play(40.1f, land[0], land[1]);
		Assert.Equal(Line(8), Dialogue);
		Assert.False(f.gears.activeSelf);
		Play(41.2f, land.Skip(2).Take(10).Select(k => (float.Parse(k.Split(' ')[0], CultureInfo.InvariantCulture) + 14.2f).ToString(CultureInfo.InvariantCulture) + k.Substring(k.IndexOf(' '))).ToArray());
		Assert.True(f.gears.activeSelf);
		Assert.Equal(Line(9), Dialogue);
	}

	[Fact]
	public void OutOfFuelStopsTheEnginesAndTheLeak () {
		Flight f = Begin();
		// At 2 units per frame, 300 units run out long before 23 s.
		f.fuel = 300;
		Play(23, land[0], land[1]);
		Assert.Equal(0, f.fuel);
		Assert.Equal(Line(10), Dialogue);
		Assert.False(f.particles[0].enableEmission || f.particles[1].enableEmission || f.fluidticles.enableEmission);
	}

	[Fact]
	public void TouchdownScoresAndTheAirplaneRollsOnItsOwn () {
		Flight f = Begin();
		Play(37.76f, land.Take(16).ToArray());
		Assert.Equal(Line(11), Dialogue);
		Assert.InRange(f.scoreVerticalSpeed, -8, 0);
		Assert.InRange(f.scoreCenterline, -30, 30);
		Assert.True(f.tireSqueal.isPlaying && f.tireticles[0].emitted == 5);
		// After touchdown the airplane is detached from its parent, and its own rigidbody becomes
		// f.rb and the camera target.
		Assert.Null(f.airplane.parent);
		Assert.Same(f.airplane.GetComponent<Rigidbody>(), f.rb);
		Assert.Same(f.airplane, Follow.entity.target);
		CrashTender[] tenders = UnityEngine.Object.FindObjectsOfType<CrashTender>();
		Assert.InRange(tenders.Length, 3, 5);
		Assert.All(tenders, t => Assert.InRange(Vector3.Distance(t.transform.position, f.airplane.position), 0, 210));
	}

	[Fact]
	public void StoppedAirplaneShowsTheLandingScore () {
		Begin();
		Play(84, land.Take(18).ToArray());
		Assert.Contains("Vertical speed: -2.49 > 975pts", Story.entity.statsText.text);
		Assert.Contains("SCORE: * 5005pts *", Story.entity.statsText.text);
		Assert.Contains("Press SPACE to try again", Story.entity.statsText.text);
		Assert.False(Story.entity.dialogueText.enabled);
	}

	[Fact]
	public void FallingPlaneExplodes () {
		Flight f = Begin();
		// With no keys pressed, the plane falls and explodes by 25 s.
		Play(25);
		Assert.Equal("Press SPACE to try again", Dialogue);
		Assert.True(f.flameticles[0].enableEmission && f.boomticles[0].emitted == 50 && f.explosion.isPlaying);
		Assert.True(f.rb.isKinematic && !f.enabled && f.leftAudio.volume == 0);
		Assert.Equal(f.transform.position.z, f.boomRoot.position.z);
	}

	[Fact]
	public void SpaceAfterTheEndStartsTheNextRunWithoutTheIntro () {
		Flight f = Begin();
		// Space after the end destroys the old Flight, so it compares false, and leaves a single
		// Persistor.
		Play(25.06f, "25 Space down");
		Assert.False(f);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<Persistor>());
		Assert.Equal(Story.entity.afterStart.position.z, Story.entity.flight.transform.position.z, 3f);
		// The next run reaches entry 4 1.52 s after the key frame. Skipping the intro from a fresh
		// start gives 2.00 s, and the R reload gives 7.52 s after R at 6 s.
		Assert.Equal("26.52 " + Line(4), Watch(28)[0]);
	}

	[Fact]
	public void F1TogglesTheHelp () {
		Begin();
		Play(1, "0.5 F1 down");
		Assert.StartsWith("A: left engine", Story.entity.helpText.text);
		Play(2, "1.5 F1 down");
		// A second F1 collapses the help back to its label.
		Assert.Equal("F1", Story.entity.helpText.text);
	}

	[Fact]
	public void CrashTendersDriveToTheAirplaneAndStop () {
		Flight f = Begin();
		Play(37.76f, land.Take(16).ToArray());
		CrashTender[] tenders = UnityEngine.Object.FindObjectsOfType<CrashTender>();
		// The tenders start on differing headings.
		Assert.True(tenders.Select(t => t.transform.eulerAngles.y).Distinct().Count() > 1);
		Play(200, land[16], land[17]);
		Assert.All(tenders, t => Assert.InRange(Vector3.Distance(t.transform.position, f.airplane.position), 15, 25));
		Assert.All(tenders, t => Assert.InRange(t.sirenLight.intensity, 0, 4));
		Vector3 p = tenders[0].transform.position;
		Engine.Step();
		// Stopped tenders move less than 0.01 in one more frame.
		Assert.Equal(0, Vector3.Distance(p, tenders[0].transform.position), 0.01f);
	}

	[Fact]
	public void CameraFollowsThePlaneAndLeadsAfterTouchdown () {
		Flight f = Begin();
		Play(25, land[0], land[1]);
		Assert.InRange(Vector3.Distance(Follow.entity.transform.position, f.transform.position), 0, 1.5f);
		Play(40, land.Skip(2).Take(16).ToArray());
		// After touchdown the camera runs 20 to 60 m ahead of the airplane on z.
		Assert.InRange((Follow.entity.transform.position - f.airplane.position).z, 20, 60);
	}

	[Fact]
	public void TouchdownRulesExplodeTheRest () {
		// sinking faster than 8 m/s onto the runway
		Flight f = Begin();
		// Ending at key 14 leaves out the later keys, so the plane sinks faster than 8 m/s.
		Play(40, land.Take(14).ToArray());
		Assert.True(f.scoreVerticalSpeed < -8 && !f.enabled);
		// wheels on the ground before the runway
		f = Begin();
		// Both engines are cut at 30 s and restarted at 30.4 s, putting the wheels down short of z
		// 450.
		Play(40, land.Take(12).Concat(new[] { "30 A up", "30 D up", "30.4 A down", "30.4 D down" }).ToArray());
		Assert.True(f.gears.activeSelf && f.scoreVerticalSpeed == 0 && !f.enabled && f.transform.position.z < 450);
		// a belly landing on the runway with the gear up
		f = Begin();
		Play(40, land[0], land[1], "34 A up", "34 D up", "35.2 A down", "35.2 D down");
		Assert.True(!f.gears.activeSelf && !f.enabled);
		Assert.InRange(f.transform.position.z, 450, 750);
		Assert.Equal("Press SPACE to try again", Dialogue);
	}

	[Fact]
	public void KeyAllDrivesBothEnginesWithS () {
		Flight f = Begin();
		// With useKeyAll, A alone burns nothing and S burns 2 units per frame.
		f.useKeyAll = true;
		Play(19, "18 A down");
		Assert.Equal(10000, f.fuel);
		Play(20, "19 S down");
		int fuel = f.fuel;
		Engine.Step();
		Assert.Equal(fuel - 2, f.fuel);
	}

	[Fact]
	public void SkipIntroGoesStraightToWiggleJIC () {
		Begin();
		Story.entity.skipIntro = true;
		Assert.Equal("2.00 " + Line(4), Watch(3)[0]);
	}

	[Fact]
	public void UnknownEventIsOnlyLogged () {
		Begin();
		Play(4);
		TextWriter err = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetError(log);
		// An unknown event name only writes one line to Console.Error. The intro dialogue still
		// reaches entry 1 by 6.1 s.
		Story.entity.StartSequenceByEventName("Nope");
		Console.SetError(err);
		Assert.Equal("Sequence with eventName Nope not found", log.ToString().Trim());
		Play(6.1f);
		Assert.Equal(Line(1), Dialogue);
	}

	[Fact]
	public void SpaceWaitsForTheEndButRReloadsAtAnyTime () {
		Begin();
		Story first = Story.entity;
		// Space during a run keeps the same Story, while R replaces it at once.
		Play(6, "5 Space down");
		Assert.Same(first, Story.entity);
		Play(7, "6 R down");
		Assert.False(first);
		Assert.Equal("7.52 " + Line(4), Watch(9)[0]);
	}
}
