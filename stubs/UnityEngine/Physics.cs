// Stand-in for the Unity engine (not Unity): a plain physics step over the ground plane y = 0, box colliders and wheels,
// and plain holders for sound, particles, lights, curves and UI.
namespace UnityEngine {
	public enum ForceMode { Force, Acceleration }

	public enum RigidbodyConstraints { None }

	public static class Physics {
		public static Vector3 gravity = new Vector3(0, -9.81f);
	}

	public class Collision {
		public Vector3 impulse;
	}

	public class Rigidbody : Component {
		public Vector3 velocity, angularVelocity, centerOfMass;
		public float mass = 1, drag, angularDrag = 0.05f;
		public bool isKinematic;
		public RigidbodyConstraints constraints;
		Vector3 acceleration, turn;
		bool grounded;

		public void AddForce (Vector3 force, ForceMode mode = ForceMode.Force) {
			AddForceAtPosition(force, transform.TransformPoint(centerOfMass), mode);
		}

		public void AddForceAtPosition (Vector3 force, Vector3 position, ForceMode mode) {
			Vector3 a = mode == ForceMode.Force ? force / mass : force;
			acceleration += a;
			turn += Vector3.Cross(position - transform.TransformPoint(centerOfMass), a);
		}

		internal void Step () {
			float dt = Time.fixedDeltaTime;
			velocity = (velocity + (Physics.gravity + acceleration) * dt) * Mathf.Clamp(1 - drag * dt, 0, 1);
			angularVelocity = (angularVelocity + turn * dt) * Mathf.Clamp(1 - angularDrag * dt, 0, 1);
			acceleration = turn = Vector3.zero;
			transform.position += velocity * dt;
			float w = angularVelocity.magnitude;
			if (w > 0) transform.rotation = Quaternion.Axis(w * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;

			bool wasGrounded = grounded;
			grounded = transform.position.y <= 0;
			if (!grounded) return;
			Collision c = new Collision { impulse = new Vector3(0, -velocity.y * mass) };
			transform.position = new Vector3(transform.position.x, 0, transform.position.z);
			velocity.y = 0;
			// The plane y = 0 is the only thing hit, and the Collision carries just an upward
			// impulse; Unity's Collision also names the collider and the contact points.
			if (!wasGrounded) foreach (Component b in gameObject.components) if (b is MonoBehaviour) Engine.Call(b as MonoBehaviour, "OnCollisionEnter", c);
		}
	}

	// an axis-aligned box centred on its transform
	public class Collider : Component {
		public Vector3 size = new Vector3(1, 1, 1);
	}

	public struct WheelHit {
		public Vector3 point;
		public Collider collider;
	}

	public class WheelCollider : Component {
		public float radius = 0.5f, wheelDampingRate;

		public bool GetGroundHit (out WheelHit hit) {
			Vector3 p = transform.position;
			hit = new WheelHit { point = new Vector3(p.x, 0, p.z) };
			if (!gameObject.activeInHierarchy || p.y - radius > 0) return false;
			foreach (Collider c in Object.FindObjectsOfType<Collider>()) {
				Vector3 d = c.transform.position - p;
				if (Mathf.Abs(d.x) > c.size.x / 2 || Mathf.Abs(d.z) > c.size.z / 2) continue;
				hit.collider = c;
				return true;
			}
			return false;
		}
	}

	public static class AudioListener {
		public static float volume;
	}

	public class AudioSource : Behaviour {
		public float volume = 1, pitch = 1;
		public bool isPlaying;

		public void Play () { isPlaying = true; }
	}

	public class ParticleSystem : Component {
		public bool enableEmission, isPlaying;
		public float emissionRate;
		public int emitted;

		public void Emit (int count) { emitted += count; }
		public void Play () { isPlaying = true; }
	}

	public class Light : Behaviour {
		public float intensity = 1;
	}

	public struct Keyframe {
		public float time, value;

		public Keyframe (float time, float value) { this.time = time; this.value = value; }
	}

	// linear between its keys, flat beyond them
	public class AnimationCurve {
		public Keyframe[] keys;

		public AnimationCurve (params Keyframe[] keys) { this.keys = keys; }

		public float Evaluate (float time) {
			for (int i = 1; i < keys.Length; i++) {
				// Unity blends between keys along their tangents rather than in straight lines.
				if (time < keys[i].time) return Mathf.Lerp(keys[i - 1].value, keys[i].value, (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
			}
			return keys[keys.Length - 1].value;
		}
	}
}

namespace UnityEngine.UI {
	public class Text : Behaviour {
		public string text;
	}

	public class Image : Behaviour {
		public float alpha = 1;

		/// <summary>
		/// Sets the alpha at once and ignores the duration, where Unity fades over it.
		/// </summary>
		public void CrossFadeAlpha (float alpha, float duration, bool ignoreTimeScale) { this.alpha = alpha; }
	}
}
