/*
 * Builds a grid of tile prefabs centered on the origin. It first places airports in restricted
 * cells, then fills each remaining cell with a randomly chosen, randomly rotated tile. It keeps
 * the airports so callers can ask for the heading to the nearest one.
 */
using UnityEngine;
using System.Collections.Generic;

public class WorldMaker : MonoBehaviour {

	public static WorldMaker entity;

	public int x = 20;
	public int y = 20;

	public float tileSize = 300f;

	public GameObject[] prefabs;
	public GameObject[] airportPrefabs;

	public GameObject[] crashTenderPrefabs;

	Transform[,] tiles;
	List<Transform> airportsList = new List<Transform>();

	public int numOfAirports = 6;

	// Use this for initialization
	void Start () {
		entity = this;

		Generate();
	}

	void Generate () {
		tiles = new Transform[x,y];

		// Centers the grid: with x = 20 and tileSize 300, the first tile sits at -3000 and the
		// last at 2700.
		Vector3 origin = new Vector3(-(tileSize*x)/2, 0 , -(tileSize*y)/2);

		for (int i = 0; i < numOfAirports; i++) {
			int ax;
			int ay;

			// Redraws until both coordinates fall in 2..5 or 9..12 and the cell is still empty,
			// which gives 64 such cells when x and y are at least 13.
			do {
				ax = Random.Range(0, x);
				ay = Random.Range(0, y);
			} while (!((((ax > 1 && ax < 6) || (ax > 8 && ax < 13)) && ((ay > 1 && ay < 6) || (ay > 8 && ay < 13))) && tiles[ax, ay] == null));

			Vector3 pos = origin + new Vector3 (ax * tileSize, 0, ay * tileSize);

			GameObject g = Instantiate(airportPrefabs[Random.Range(0,airportPrefabs.Length)], pos, Quaternion.identity) as GameObject;
			tiles[ax, ay] = g.transform;

			airportsList.Add(g.transform);
		}

		for (int i = 0; i < x; i++) {
			for (int j = 0; j < y; j++) {
				if (tiles[i, j]) continue;
				Vector3 pos = origin + new Vector3 (i * tileSize, 0, j * tileSize);

				GameObject g = Instantiate(prefabs[Random.Range(0,prefabs.Length)], pos, Quaternion.identity) as GameObject;
				// Random.Range with ints excludes 3, giving 0, 90 or 180 degrees.
				g.transform.eulerAngles = new Vector3(0, Random.Range(0, 3)*90);

				tiles[i, j] = g.transform;
			}
		}
	}

	/// <summary>
	/// Needs at least one airport; on ties, the earlier one wins.
	/// </summary>
	public float GetClosestAirportDirection (Vector3 position) {
		float shortest = float.PositiveInfinity;
		int closest= 0;

		for (int i = 0; i < airportsList.Count; i++) {
			if (Vector3.Distance(position, airportsList[i].position) < shortest) {
				shortest = Vector3.Distance(position, airportsList[i].position);
				closest = i;
			}
		}

		Debug.Log(GetHeading(position, airportsList[closest].position));
		return GetHeading(position, airportsList[closest].position);

	}

	private float GetHeading(Vector3 from, Vector3 to) {
		// Atan2(dx, dz) measures from +z: a target along +x gives 90, and one along -x gives -90,
		// which is wrapped to 270.
		float heading = Mathf.Atan2(to.x - from.x, to.z - from.z) * Mathf.Rad2Deg; 
		if (heading < 0.0f)
			heading += 360.0f; 
		return heading;
	}

	private float GetCompassBearing(Vector3 from, Vector3 to) {
		float bearing = Mathf.Atan2(to.y - from.y, to.x - from.x) * Mathf.Rad2Deg;
		if (bearing < 0.0f)
			bearing += 360.0f; 
		return bearing;
	}
}
