/*
 * Drives a ground vehicle toward the player's airplane on the XZ plane and stops it near the
 * plane, while pulsing its siren light. Random factors for each instance keep several tenders from
 * moving and flashing in step.
 */
using UnityEngine;

public class CrashTender : MonoBehaviour {

	public float maxSpeed = 10f;
	public float accelerationMult = 2f;
	public float stoppingDistance = 20f;

	private float targetSpeed;
	private float speed;

	public Light sirenLight;
	public Transform target;
	
	private float timeFudge;
	private float rangeFudge;

	// Use this for initialization
	void Start () {
		target = Story.entity.flight.airplane;
		if (target) {
			targetSpeed = 10f;
		}

		maxSpeed = maxSpeed * Random.Range(0.8f, 1.2f);
		rangeFudge = Random.Range(0.8f, 1.2f);
		timeFudge = Random.value;

	}
	
	// Update is called once per frame
	void Update () {
		if (target) {
			SteerTowardsAirplane();

			// Squared distances are compared, so rangeFudge scales the squared radius: with 20 and
			// 0.8 the tender stops within about 17.9 units.
			if (Vector3.SqrMagnitude(target.position - transform.position) < (stoppingDistance * stoppingDistance) * rangeFudge) {
				targetSpeed = 0;
			}
			else targetSpeed = maxSpeed;
		}

		if (sirenLight) {
			// The absolute sine gives an intensity of 0 to 4 that repeats every π/8, about 0.39 s,
			// and timeFudge offsets the phase.
			sirenLight.intensity = Mathf.Abs(Mathf.Sin((Time.time + timeFudge) * 8f)) * 4f;
		}

		UpdateSpeed();

	}

	void UpdateSpeed() {
		speed = Mathf.Lerp(speed, targetSpeed, Time.deltaTime * accelerationMult);

		transform.Translate(Vector3.forward * speed * Time.deltaTime);
	}

	void SteerTowardsAirplane () {
		Vector3 p = new Vector3(target.position.x, transform.position.y, target.position.z);

		Quaternion lookRotation = Quaternion.LookRotation(p - transform.position);

		// The turn rate scales with speed, so a stopped tender also stops turning.
		transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, speed * Time.deltaTime);
	}
}
