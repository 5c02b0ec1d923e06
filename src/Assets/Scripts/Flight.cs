using UnityEngine;
using System.Collections;
#if UNITY_EDITOR || UNITY_STANDALONE
using UnityEngine.VR;
#endif

public class Flight : MonoBehaviour {

	public Rigidbody rb;
	public Transform pivot;
	public Transform rockingPivot;
	public Transform airplane;

	public float startSpeed = 50f;
	public float thrustForce = 1000f;
	public float upForce = 10f;
	public bool setCoM;
	public Transform CoM;
	public Transform[] engineThrustPoint;
	public ParticleSystem[] particles;

	public KeyCode key1 = KeyCode.A;
	public KeyCode key2 = KeyCode.D;

	private bool[] keyDown = new bool[2];
	private bool[] keyUp = new bool[2];

	private bool[] engineOn = new bool[2];

	public bool useKeyAll = true;

	[Range(0,2)]
	public float aerodynamicEffect = 0.5f;

	public Transform boomRoot;
	public ParticleSystem[] boomticles;
	public ParticleSystem[] flameticles;
	public ParticleSystem fluidticles;
	public ParticleSystem[] tireticles;

	public AnimationCurve gravityForceMult;

	public bool calculateProperAero;

	public float perlinScale;
	public AnimationCurve perlinHeightVSSpeed;

	public bool startSQ = true;

	public bool wiggle;

	private float aeroFactor;

	public AudioSource leftAudio;
	public float leftAudioVolume = 1f;
	public AudioSource rightAudio;
	public float rightAudioVolume = 1f;
	public AudioSource explosion;
	public AudioSource tireSqueal;

	public float leftAudioVel = 1f;
	public float rightAudioVel = 1f;
	
	public AnimationCurve liftSpeedCurve;

	private Vector3 prevForward;
	private Vector3 prevVelocity;

	private Vector3 smoothVelocity;
	private Vector3 refVelocity;

	public AnimationCurve enginePitchFactorCurve;

	private float refPitch;
	private float enginePitch;

	private bool left;
	private bool right;

	public int fuel = 10000;
	public float enginePitchFactor = 10f;

	public WheelCollider[] wheels;

	private bool touched;
	private bool ended;

	private bool hasSpokenAboutGears;

	[HideInInspector] public float scoreAngle;
	[HideInInspector] public float scoreCenterline;
	[HideInInspector] public float scoreVerticalSpeed;

	private float angularAcceleration;
	private float amassAngVel;
	private Vector3 prevAngVel;

	private bool gearDown;
	private Vector3 touchPosition;
	private WheelHit wheelHit;

	private bool noFuel;

	public GameObject gears;

	public bool useTouch;

	// Use this for initialization
	void Start () {
		if (setCoM) {
			SetCenterOfMassToCoM();
		}

		gears.SetActive(false);

		rb.velocity = transform.forward * startSpeed;
	}

	public void Slit() {
		fluidticles.enableEmission = true;
	}

	void SetCenterOfMassToCoM() {
		rb.centerOfMass = transform.InverseTransformPoint(CoM.position);
	}

	void GetInput() {
		keyDown[0] = Input.GetButtonDown("Left");
		keyDown[1] = Input.GetButtonDown("Right");
		keyUp[0] = Input.GetButtonUp("Left");
		keyUp[1] = Input.GetButtonUp("Right");

		if (useKeyAll) {
			keyDown[0] = Input.GetKeyDown(KeyCode.S);
			keyDown[1] = Input.GetKeyDown(KeyCode.S);
			keyUp[0] = Input.GetKeyUp(KeyCode.S);
			keyUp[1] = Input.GetKeyUp(KeyCode.S);
		}
	}

	void Update() {
		fluidticles.emissionRate = fuel/90f;

		if (startSQ) {
			return;
		}

		if (Time.timeSinceLevelLoad > 40 &&  !hasSpokenAboutGears) {
			Story.entity.StartSequenceByEventName("TalkAboutGears");
			hasSpokenAboutGears = true;
		}

		if (fuel <= 0) {
			StopEngine(0);
			StopEngine(1);
		} 
		else GetInput();

		// Left and right sound
		DoAudio();

		for (int i = 0; i < keyDown.Length; i++) {
			if (keyDown[i]) StartEngine(i);
			if (keyUp[i]) StopEngine(i);
		}
		// END SOUND

		if (touched) {
			if (rb.velocity.magnitude < 0.01f) End();
		}
	}

	void FixedUpdate() {
		// ANGULAR ACCELERATION
		if (!gearDown) {
			angularAcceleration = (rb.angularVelocity - prevAngVel).magnitude / Time.fixedDeltaTime;
			prevAngVel = rb.angularVelocity;
			
			amassAngVel = Mathf.Clamp(amassAngVel + angularAcceleration  - Time.fixedDeltaTime * 200, 0, float.PositiveInfinity);
			if (amassAngVel > 150) {
				DropGear();
			}
		}
		// END ANGULAR ACCELERATION

		if (touched) {
			// ON GROUND

			for (int i = 0; i < 2; i++) {
				if (fuel > 0) {
					if (engineOn[i]) {
						rb.AddForceAtPosition(transform.forward * thrustForce / 2f, engineThrustPoint[i].position, ForceMode.Acceleration);
						fuel--;
					}
				}
				else OutOfFuel();
			}

			return;
		}

		// TOUCHDOWN CHECK

		foreach (WheelCollider wheel in wheels) {
			WheelHit hit;

			if (wheel.GetGroundHit(out hit)) {
				if (hit.collider.tag!="Explodium") {
					touchPosition = hit.point;
					wheelHit = hit;
					TestTouchdown();
				}
				else Explode();
			}
		}

		if (wiggle) {
			Rocking();
		}

		if (startSQ) {
			rb.velocity = transform.forward * startSpeed;

			return;
		}



		CalculateForwardSpeed();
		
		float throttle = 0;
		for (int i = 0; i < 2; i++) {
			if (fuel > 0) {

				if (engineOn[i]) {
					rb.AddForceAtPosition(transform.forward * thrustForce, engineThrustPoint[i].position, ForceMode.Acceleration);
					rb.AddForce(Vector3.up * upForce * liftSpeedCurve.Evaluate(ForwardSpeed), ForceMode.Acceleration);

					throttle++;
					fuel--;
				}
			}
			else OutOfFuel();
		}

		enginePitch = Mathf.SmoothDamp(enginePitch, throttle * enginePitchFactorCurve.Evaluate(ForwardSpeed), ref refPitch, 1f);

		


		smoothVelocity = Vector3.SmoothDamp(smoothVelocity, rb.velocity, ref refVelocity, 0.2f);

		pivot.localEulerAngles = Vector3.right * (-smoothVelocity.y * 5f - enginePitch);
		prevVelocity = rb.velocity;

		transform.localEulerAngles = new Vector3 (0, transform.localEulerAngles.y, 0);
	}
	
	void OutOfFuel () {
		if (noFuel) return;
		Story.entity.StartSequenceByEventName("OutOfFuel");
		fluidticles.enableEmission = false;
		noFuel = true;
	}

	void DropGear () {
  		gears.SetActive(true);
		rb.velocity = prevVelocity;

  		Story.entity.StartSequenceByEventName("DroppedGears");
  		hasSpokenAboutGears = true;

  		gearDown = true;
  	}

	void Rocking() {
		float x = 0;
		float z = 0;

		x = (-0.5f + Mathf.PerlinNoise(Time.time * perlinScale, 0f)) * perlinHeightVSSpeed.Evaluate(ForwardSpeed);
		z = (-0.5f + Mathf.PerlinNoise(0f, Time.time * perlinScale)) * perlinHeightVSSpeed.Evaluate(ForwardSpeed);

		rockingPivot.localEulerAngles = new Vector3(0f, x, z);
	}

	void OnCollisionEnter(Collision col) {
		Debug.Log (col.impulse);
		Explode ();
	}

	void TestTouchdown() {
		if (touched) return;

		wiggle = false;

		Debug.Log("point " + wheelHit.point);

		// get pivot eulerangles
		if (pivot.localEulerAngles.x < 180) 
			scoreAngle = -pivot.localEulerAngles.x;
		else 
			scoreAngle = Mathf.Abs(360-pivot.localEulerAngles.x);

		// get hit point centerline recalc
		Vector3 tPoint = wheelHit.collider.transform.InverseTransformPoint(wheelHit.point);
		Debug.Log("Transformed point: " + tPoint);

		scoreCenterline = tPoint.y;

		// get vertical velocity
		scoreVerticalSpeed = prevVelocity.y;
		Debug.Log("Vspeed: " + scoreVerticalSpeed);

		if (verticalSpeed < -8) {
			Explode();
			return;
		}

		// play tire squeal
		tireSqueal.Play();
		foreach (ParticleSystem tire in tireticles) {
			tire.Emit(5);
			tire.enableEmission = true;
		}

		StartCoroutine(StopTireSmoke());

		Story.entity.StartSequenceByEventName("Touchdown");


		// reset CoM
		if (setCoM) {
			SetCenterOfMassToCoM();
		}

		rb.constraints = RigidbodyConstraints.None;

		Rigidbody rb2 = airplane.gameObject.AddComponent<Rigidbody>();

		airplane.transform.parent = null;
		rb2.mass = 1000f;
		rb2.velocity = rb.velocity;
		rb2.drag = 0.2f;


		// to brake
		foreach (WheelCollider wheel in wheels) {
			wheel.wheelDampingRate = 5;
		}

		// fix CoM issues
		rb.isKinematic = true;

		rb = rb2;


		Follow.entity.SetTarget(airplane);

		fluidticles.enableEmission = false;

		touched = true;

		// spawn crash tenders
		for (int i = 0; i < Random.Range(3, 6); i++) {
			Vector3 randPos = Random.insideUnitCircle;
			randPos.z = randPos.y;
			randPos.y = 0;

			Vector3 pos = touchPosition + randPos * 200;

			Instantiate(WorldMaker.entity.crashTenderPrefabs[Random.Range(0, WorldMaker.entity.crashTenderPrefabs.Length)], pos, Quaternion.identity);
		}
	}

	IEnumerator StopTireSmoke () {
		yield return null;

		foreach (ParticleSystem tire in tireticles) {
			tire.Play();
		}
		yield return new WaitForSeconds(1);

		foreach (ParticleSystem tire in tireticles) {
			tire.enableEmission = false;
		}
	}

	void Explode() {
		boomRoot.position = transform.position;

		foreach (ParticleSystem flame in flameticles) {
			flame.enableEmission = true;
		}

		foreach (ParticleSystem boom in boomticles) {
			boom.Emit(50);
		}

		rb.isKinematic = true;

		StopEngine(0);
		StopEngine(1);

		fluidticles.enableEmission = false;
		leftAudio.volume = 0f;
		rightAudio.volume = 0f;

		Story.entity.RestartEnd();

		explosion.Play();

		this.enabled = false;
	}
	
	void DoAudio() {
		float leftTarget;
		float rightTarget;

		if (engineOn[0]) leftTarget = 1;
		else leftTarget = 0.2f;

		if (engineOn[1]) rightTarget = 1;
		else rightTarget = 0.2f;

		leftAudioVolume = Mathf.SmoothDamp (leftAudioVolume, leftTarget, ref leftAudioVel, 1f);
		rightAudioVolume = Mathf.SmoothDamp (rightAudioVolume, rightTarget, ref rightAudioVel, 1f);

		leftAudio.volume = leftAudioVolume;
		rightAudio.volume = rightAudioVolume;

		leftAudio.pitch = leftAudioVolume + 0.5f;
		rightAudio.pitch = rightAudioVolume + 0.5f;
	}

	void StartEngine (int i) {
		engineOn[i] = true;

		particles[i].enableEmission = true;
	}

	void StopEngine (int i) {
		engineOn[i] = false;

		particles[i].enableEmission = false;
		particles[i].Play();
	}

	void Touchdown() {
		Story.entity.StartSequenceByEventName("Touchdown");
		fluidticles.enableEmission = false;

		touched = true;
	}

	void End() {
		Story.entity.Finished();

		for (int i = 0; i < 2; i++) StopEngine(i);

		ended = true;
		this.enabled = false;
	}

	float ForwardSpeed = 0;
	float verticalSpeed = 0;

	void CalculateForwardSpeed() {
		Vector3 tLocalVel = transform.InverseTransformDirection(rb.velocity);
		ForwardSpeed = Mathf.Max(0, tLocalVel.z);

		verticalSpeed = rb.velocity.y;
	}

	void SimpleGravity() {
		rb.AddForce(-Physics.gravity * gravityForceMult.Evaluate(ForwardSpeed));
	 }
}
