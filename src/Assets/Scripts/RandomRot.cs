using UnityEngine;

public class RandomRot : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Random yaw in degrees; pitch and roll stay zero.
		transform.eulerAngles = new Vector3(0, Random.value * 360);
	}
}
