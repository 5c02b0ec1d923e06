/*
 * Keeps a single instance alive across scene loads and destroys later copies. Its coroutine waits,
 * then starts the first story sequence on a first run or the "WiggleJIC" event otherwise.
 */
using UnityEngine;
using System.Collections;

public class Persistor : MonoBehaviour {
	static Persistor _instance = null;

	static bool hasRepeated = false;

	// Use this for initialization
	void Awake () {

		if (!_instance)
			_instance = this;
		
		else Destroy (gameObject);

		DontDestroyOnLoad(gameObject);
		Debug.Log("DoStart");
	}
	
	void OnLevelWasLoaded (int level) {
		Debug.Log("OnLevelWasLoaded for: " + level);
	}

	IEnumerator DoStart () {
		Debug.Log("DoStart enter");
		yield return null;

		if (!hasRepeated) {
			yield return new WaitForSeconds(2f);
			
			Story.entity.StartSequence(0);
		}
		else {
			Story.entity.StartSequenceByEventName("WiggleJIC");
		}

		yield return null;
	}
}
