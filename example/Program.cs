// The start: does the host's part. It builds level 0 (the scene) from the game's classes, with blank placeholders
// for art, runs the frames, takes keys from standard input ("SECONDS KEY down|up") and prints what the screen shows.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Main seeds Random from args[0] when given one, lets Engine.Begin build the scene through Level,
/// then hands standard input to Play. Play runs frames through Frame up to each key line's time,
/// then presses or releases that key for the next frame. Frame steps the engine and uses Print to
/// stamp each line with the game time. It prints each story text that has changed since the shown
/// array last held it, and the plane's state every 50th frame. Level wires the plane, camera rig
/// and canvas into the Flight, Follow and Story scripts, with Child, Wheel and Line as its helpers.
/// </summary>
public static class Program {
	/// <summary>
	/// Never cleared, so after a restart a text equal to the one printed before stays silent.
	/// </summary>
	static string[] shown = new string[3];

	public static void Main (string[] args) {
		if (args.Length > 0) UnityEngine.Random.InitState(int.Parse(args[0]));
		Engine.Begin(Level);
		Play(Console.In);
	}

	// plays the keys, a line each ("SECONDS KEY down|up"), until the last line's time
	public static void Play (TextReader keys) {
		string line;
		while ((line = keys.ReadLine()) != null) {
			string[] p = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (p.Length < 3) continue;
			// Runs frames until frames times 0.02 s reaches the line's time, so 1.5 stops near
			// frame 75; a time already passed runs none.
			for (float t = float.Parse(p[0], CultureInfo.InvariantCulture); Engine.frames * Time.fixedDeltaTime < t; ) Frame();
			// The name must match a KeyCode member, such as A or F1, or Enum.Parse throws.
			KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), p[1]);
			// Any third word but down is a release; only the next Step sees it, so the last line's
			// key is never stepped.
			if (p[2] == "down") Engine.Press(key);
			else Engine.Release(key);
		}
	}

	static void Frame () {
		// Read before Step advances the count, so frames 0, 50, 100 and so on get the plane
		// report.
		bool second = Engine.frames % 50 == 0;
		Story s = Story.entity;
		Engine.Step();
		// level 0 was built again at the end of this frame: its scripts start in the next one
		if (s != Story.entity) return;
		Text[] texts = { s.dialogueText, s.statsText, s.helpText };
		for (int i = 0; i < texts.Length; i++) {
			if (!texts[i].enabled || texts[i].text == shown[i]) continue;
			shown[i] = texts[i].text;
			if (shown[i] != string.Empty) Print(texts[i].gameObject.name + ": " + shown[i]);
		}
		if (!second) return;
		Transform plane = Follow.entity.target;
		Rigidbody rb = plane.GetComponent<Rigidbody>();
		// x and z give the ground position and y the altitude; a kinematic body reports speed 0.
		Print(string.Format(CultureInfo.InvariantCulture, "plane at ({0:F0}, {1:F0}), altitude {2:F0} m, heading {3:F0}, speed {4:F0} m/s",
			plane.position.x, plane.position.z, plane.position.y, plane.eulerAngles.y, rb.isKinematic ? 0 : rb.velocity.magnitude));
	}

	static void Print (string s) {
		// A time of 1.5 prints as 1.50, padded to seven columns.
		Console.WriteLine(Time.time.ToString("F2", CultureInfo.InvariantCulture).PadLeft(7) + "  " + s);
	}

	// level 0: the scene's objects with their inspector values
	public static void Level () {
		new GameObject("Persistor").AddComponent<Persistor>();

		WorldMaker world = new GameObject("World").AddComponent<WorldMaker>();
		GameObject ground = new GameObject("Ground") { tag = "Explodium" };
		ground.AddComponent<Collider>().size = new Vector3(300, 1, 300);
		// Asset takes the ground out of the scene, so wheels find its collider only in copies that
		// Instantiate adds back.
		world.prefabs = new[] { Engine.Asset(ground) };
		GameObject airport = new GameObject("Airport");
		// the runway lies north-south; turned so that its local y runs across it, as the centreline score reads it
		Transform runway = Child("Runway", airport.transform, Vector3.zero);
		runway.localEulerAngles = new Vector3(0, 0, 90);
		// Stub boxes ignore rotation, so this one is 60 across x and 300 along z.
		runway.gameObject.AddComponent<Collider>().size = new Vector3(60, 1, 300);
		world.airportPrefabs = new[] { Engine.Asset(airport) };
		GameObject tender = new GameObject("CrashTender");
		tender.AddComponent<CrashTender>().sirenLight = Child("Siren", tender.transform, Vector3.up).gameObject.AddComponent<Light>();
		tender.AddComponent<RandomRot>();
		world.crashTenderPrefabs = new[] { Engine.Asset(tender) };

		GameObject plane = new GameObject("Airplane");
		plane.transform.position = new Vector3(0, 100, -1500);
		Rigidbody rb = plane.AddComponent<Rigidbody>();
		// In the stub's step, a drag of 0.5 keeps 99% of the speed per 0.02 s frame, and an
		// angular drag of 40 keeps 20% of the spin.
		rb.drag = 0.5f;
		rb.angularDrag = 40;
		Flight f = plane.AddComponent<Flight>();
		f.rb = rb;
		f.useKeyAll = false;
		f.startSpeed = 60;
		f.thrustForce = 15;
		f.upForce = 5;
		// Linear between keys and flat beyond: 0.5 at 30, 1.1 at 80, 1.2 from 100 on.
		f.liftSpeedCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(60, 1), new Keyframe(100, 1.2f));
		f.enginePitchFactorCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(60, 3));
		f.perlinScale = 0.5f;
		f.perlinHeightVSSpeed = new AnimationCurve(new Keyframe(0, 0), new Keyframe(60, 4));
		f.pivot = Child("Pivot", plane.transform, Vector3.zero);
		f.rockingPivot = Child("RockingPivot", f.pivot, Vector3.zero);
		f.airplane = Child("Body", f.rockingPivot, Vector3.zero);
		f.engineThrustPoint = new[] { Child("LeftEngine", f.airplane, new Vector3(-9, 0, 0)), Child("RightEngine", f.airplane, new Vector3(9, 0, 0)) };
		f.gears = Child("Gear", f.airplane, Vector3.zero).gameObject;
		f.wheels = new[] { Wheel(f.gears, new Vector3(0, -3, 8)), Wheel(f.gears, new Vector3(-3, -3, -1)), Wheel(f.gears, new Vector3(3, -3, -1)) };
		GameObject body = f.airplane.gameObject;
		f.particles = new[] { body.AddComponent<ParticleSystem>(), body.AddComponent<ParticleSystem>() };
		f.boomticles = new[] { body.AddComponent<ParticleSystem>() };
		f.flameticles = new[] { body.AddComponent<ParticleSystem>() };
		f.tireticles = new[] { body.AddComponent<ParticleSystem>() };
		f.fluidticles = body.AddComponent<ParticleSystem>();
		f.leftAudio = body.AddComponent<AudioSource>();
		f.rightAudio = body.AddComponent<AudioSource>();
		f.explosion = body.AddComponent<AudioSource>();
		f.tireSqueal = body.AddComponent<AudioSource>();
		f.boomRoot = new GameObject("Boom").transform;

		Follow camera = new GameObject("CameraRig").AddComponent<Follow>();
		camera.target = plane.transform;
		camera.useRigidbody = true;
		// Stores the keys the Flight holds now, after its Awake; later changes to key1 or key2 do
		// not reach these buttons.
		Engine.buttons["Left"] = f.key1;
		Engine.buttons["Right"] = f.key2;

		GameObject canvas = new GameObject("Canvas");
		Story story = canvas.AddComponent<Story>();
		story.flight = f;
		story.statsText = Child("stats", canvas.transform, Vector3.zero).gameObject.AddComponent<Text>();
		story.dialogueText = Child("dialogue", canvas.transform, Vector3.zero).gameObject.AddComponent<Text>();
		story.helpText = Child("help", canvas.transform, Vector3.zero).gameObject.AddComponent<Text>();
		story.helpText.text = "A: left engine, D: right engine; switch them fast to shake the gear down; R: restart; F1: this help";
		story.fadeScreen = canvas.AddComponent<Image>();
		story.cameraPivot = camera.transform;
		story.afterStart = new GameObject("AfterStart").transform;
		story.afterStart.position = new Vector3(0, 100, -810);
		story.dialogues = new[] {
			Line("Ladies and gentlemen, this is your captain speaking.", 0.5f, 2.5f, ""),
			Line("We are cruising to Ludum Dare 34.", 0.5f, 2.5f, ""),
			Line("BOOM!", 0.5f, 1.5f, "Boom"),
			Line("The fuel line is leaking.", 0.5f, 1.5f, "Wiggle"),
			Line("Hold on tight!", 0.5f, 1.5f, "WiggleJIC"),
			Line("The engines are yours: A is the left one, D the right one.", 0.5f, 2.5f, "Loose", true),
			Line("Mayday, mayday, mayday!", 1, 2, "Mayday"),
			Line("Nearest airport: _HEADING_", 0.5f, 4, "Heading", true),
			Line("Drop the gear: shake the plane!", 0, 3, "TalkAboutGears", true),
			Line("Gear down.", 0, 2, "DroppedGears", true),
			Line("We are out of fuel!", 0, 3, "OutOfFuel", true),
			Line("Touchdown!", 0, 2, "Touchdown", true)
		};
	}

	static Transform Child (string name, Transform parent, Vector3 position) {
		Transform t = new GameObject(name).transform;
		// The parent setter keeps the new object at the world origin, so the local position must
		// come after it to be relative to the parent.
		t.parent = parent;
		t.localPosition = position;
		return t;
	}

	static WheelCollider Wheel (GameObject gear, Vector3 position) {
		return Child("Wheel", gear.transform, position).gameObject.AddComponent<WheelCollider>();
	}

	static Story.Dialogue Line (string name, float timeToStart, float timeToEnd, string eventName, bool end = false) {
		return new Story.Dialogue { name = name, timeToStart = timeToStart, timeToEnd = timeToEnd, eventName = eventName, end = end };
	}
}
