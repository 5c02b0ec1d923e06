/*
 * Moves this rig on each physics step. It goes either to a fixed offset from the target, captured
 * at Start, or onto the target plus a smoothed lead along the target's Rigidbody velocity. Flight
 * retargets it through the static entity at touchdown.
 */
using UnityEngine;

public class Follow : MonoBehaviour {

	public static Follow entity;

	public bool useRelation;
	public Transform target;

	public bool useRigidbody;
	public float advanceVeloMult = 1;
	public float maxAdvance = 50;
	public float smoothTime = 0.1f;
	public bool smooth;

	private bool runInFixedUpdate = true;

	private Vector3 relation;

	private Rigidbody rb;

	private Vector3 refVelo;
	private Vector3 velo;

	public static bool isThirdPerson;

	public Transform rotator;

	// Use this for initialization
	void Start () {
		entity = this;

		if (useRelation)
			relation = target.position - transform.position;
	}

	/// <summary>
	/// rb changes only when useRigidbody is set and the new target has a Rigidbody; otherwise the
	/// previous one is kept.
	/// </summary>
	public void SetTarget(Transform t) {
		target = t;

		if (useRigidbody) {
			if (target.GetComponent<Rigidbody>()) rb = target.GetComponent<Rigidbody>();
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (!runInFixedUpdate) DoFollow();
	}

	void FixedUpdate () {
		if (runInFixedUpdate) DoFollow();
	}

	void DoFollow () {
		if (useRelation)
			transform.position = target.position - relation;
		else {
			Vector3 velo = Vector3.zero;

			if (rb) {
				velo = rb.velocity * advanceVeloMult;
				// With advanceVeloMult at 1, a velocity of 80 is capped to a 50-unit lead.
				velo = Vector3.ClampMagnitude(velo, maxAdvance);
			}

			this.velo = Vector3.SmoothDamp(this.velo, velo, ref refVelo, 1);

			transform.position = target.position + this.velo;

			// Third-person mode drops the lead and eases rotator toward the target's rotation.
			if (isThirdPerson) {
				rotator.rotation = Quaternion.Slerp(rotator.rotation, target.rotation, 1 * Time.fixedDeltaTime);
				transform.position = target.position;
			}


		}
	}
}
