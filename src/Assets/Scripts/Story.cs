/*
 * Runs the game's scripted dialogue and events. Fadeout reveals the scene and ramps up the audio,
 * then a Sequence coroutine shows each Dialogue entry in turn and fires its event, which drives
 * the Flight. Story.entity is set in Awake, so other scripts can start sequences by event name
 * from their own Start onward. Finished turns Flight's touchdown values into a score, and Update
 * reloads the level on R, or on Space once RestartEnd has run.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class Story : MonoBehaviour {

	public static Story entity;

	public Text dialogueText;
	public Flight flight;
	public bool skipIntro;

	/// <summary>
	/// This is static, so it outlives the level reload in Update; a replay skips the intro and
	/// starts from afterStart.
	/// </summary>
	static bool hasRepeated = false;

	[System.Serializable]
	public class Dialogue {
		public string name;
		public float timeToStart;
		public float timeToEnd;
		public string eventName;
		public bool end;
	}

	public Dialogue[] dialogues;

	private Vector3 startPos;

	public Transform afterStart;
	public Transform cameraPivot;

	public Image fadeScreen;

	private float startTime;
	private float endTime;
	public float maxVolume = 0.5f;

	public Text statsText;

	private bool canRestart;

	public Text helpText;
	private string helpTextText;

	private bool helpOn;

	public float closestAirportHeading = -1f;

	void Awake () {
		entity = this;
	}

	// Use this for initialization
	void Start () {

		startPos = flight.pivot.position;

		if (hasRepeated) {
			flight.rb.transform.position = afterStart.position;
			cameraPivot.position = afterStart.position;
		}

		dialogueText.text = string.Empty;
		statsText.text = string.Empty;

		helpTextText = helpText.text;
		helpText.text = "F1";

		StartCoroutine(Fadeout());
	}

	IEnumerator Fadeout () {
		yield return new WaitForSeconds(1);

		fadeScreen.CrossFadeAlpha(0, 1, false);

		// Volume rises by one unit per second, so going from zero to 0.5 takes about half a
		// second.
		while (AudioListener.volume < maxVolume) {
			AudioListener.volume += 1 * Time.deltaTime;
			yield return null;
		}
		AudioListener.volume = maxVolume;

		if (skipIntro)
			StartSequenceByEventName("WiggleJIC");
		else if (!hasRepeated) {
			yield return new WaitForSeconds(1f);
			
			StartSequence(0);
			hasRepeated = true;
		}
		else {
			StartSequenceByEventName("WiggleJIC");
		}
	}

	public void StartSequenceByEventName (string eventName) {
		for (int i = 0; i < dialogues.Length; i++) {
			if (dialogues[i].eventName == eventName) {
				StartSequence(i);
				return;
			}
		}

		Debug.Log("Sequence with eventName " + eventName + " not found");
	}

	/// <summary>
	/// StopAllCoroutines cancels any running sequence, and Fadeout as well, so only one dialogue
	/// chain runs at a time.
	/// </summary>
	public void StartSequence(int i) {
		StopAllCoroutines();
		StartCoroutine(Sequence(i));
	}

	public void StopSequence () {
		StopAllCoroutines();
	}

	IEnumerator Sequence(int i) {
		// Entries run from i in array order until one is flagged end or the array runs out. Each
		// waits timeToStart, shows its text for timeToEnd, then clears the text and fires its
		// event.
		while (i < dialogues.Length) {
			yield return new WaitForSeconds(dialogues[i].timeToStart);

			dialogueText.text = dialogues[i].name;

			if (dialogues[i].eventName == "Heading") {
				dialogueText.text = dialogueText.text.Replace("_HEADING_", AirportReplaceText());
			}

			yield return new WaitForSeconds(dialogues[i].timeToEnd);

			dialogueText.text = string.Empty;

			DoEvent(dialogues[i].eventName);

			if (dialogues[i].end) break;

			i++;
		}
	}

	public void Started () {
		startTime = Time.realtimeSinceStartup;
	}

	public void Finished () {
		endTime = Time.realtimeSinceStartup - startTime;
		
		float pivotScore = flight.scoreAngle;
		float centerScore = flight.scoreCenterline;

		float vSpeedScore = flight.scoreVerticalSpeed;

		// Example: an angle of -5 gives 1750, a centerline offset of 2 gives 450, a vertical speed
		// of -3 gives 970 and 30 s gives 3500 time points, 6670 in total. Time points reach zero
		// at 100 s.
		pivotScore = (180 - Mathf.Abs(pivotScore)) * 10;
		centerScore = (20 - Mathf.Abs(centerScore)) * 25;
		vSpeedScore = (100 - Mathf.Abs(vSpeedScore)) * 10;

		float timeScore = Mathf.Clamp(5000f - 50f*endTime, 0, float.PositiveInfinity);

		float totalScore = Mathf.RoundToInt(pivotScore) + Mathf.RoundToInt(centerScore) + Mathf.RoundToInt(vSpeedScore) + Mathf.RoundToInt(timeScore);

		statsText.text = "Landed!\n" + 
			"Touchdown Score:" +
				"\nTime: " + endTime.ToString("F2") + " > " + Mathf.RoundToInt(timeScore) + "pts" +
				"\nAiplane angle: " + flight.scoreAngle.ToString("F2") + " > " + Mathf.RoundToInt(pivotScore) + "pts" +
				"\nCenterline offset: " + flight.scoreCenterline.ToString("F2") + " > " + Mathf.RoundToInt(centerScore) + "pts" +
				"\nVertical speed: " + flight.scoreVerticalSpeed.ToString("F2") + " > " + Mathf.RoundToInt(vSpeedScore) + "pts" +
				"\n-----------------------"+
				"\n<color=red>SCORE: * " + Mathf.RoundToInt(totalScore)+ "pts *</color>" +
				"\n\nPress SPACE to try again\n" +
				"made by <color=red>Sample Dev</color> for LD34";

		dialogueText.enabled = false;

		fadeScreen.CrossFadeAlpha(0.5f, 0.5f, false);

		RestartEnd ();
	}

	public void RestartEnd() {
		dialogueText.text = "Press SPACE to try again";
		canRestart = true;
	}

	string AirportReplaceText () {
		Debug.Log("Getting airports");

		closestAirportHeading = WorldMaker.entity.GetClosestAirportDirection(flight.transform.position);
		
		return "<color=red>" + GetRose(closestAirportHeading) + " at " + Mathf.RoundToInt(closestAirportHeading) + "</color>";
	}
	void DoEvent(string eventName) {
		if (eventName == string.Empty) {
			return;
		}

		if (eventName == "Boom") {
			flight.Slit();
		}

		// Hands control to the player: Flight starts taking input, the clock starts for scoring,
		// and the Mayday sequence replaces the current one.
		if (eventName == "Loose") {
			flight.Slit();
			flight.wiggle = true;

			flight.enabled = true;
			flight.startSQ = false;
			Started();

			StartSequenceByEventName("Mayday");

			Debug.Log("Position difference: " + (startPos - flight.pivot.position));
		}

		if (eventName == "Wiggle") {
			flight.wiggle = true;
		}

		if (eventName == "WiggleJIC")  {
			flight.wiggle = true;
			flight.Slit();

		}
	}

	string GetRose (float heading) {


		string[] roses = {"North", "Northeast", "East", "Southeast", "South", "Southwest", "West", "Northwest", "North"};
		// There are nine entries because headings near 360 round up: 350/45 is about 7.8, which
		// rounds to 8, the second North.
		return roses[Mathf.RoundToInt(heading/45)];
	}

	// Update is called once per frame
	void Update () {

		if (Input.GetKeyDown(KeyCode.R)) {
			Application.LoadLevel(0);
		}

		if (Input.GetKeyDown(KeyCode.F1)) {
			helpOn = !helpOn;

			if (helpOn) helpText.text = helpTextText;
			else helpText.text = "F1";
		}

		if (canRestart) {
			if (Input.GetKeyDown(KeyCode.Space)) {
				Application.LoadLevel(0);
			}
		}
	}
}
