/*
 * Removes its own object lifeTime seconds after it starts.
 */
using UnityEngine;

public class Explosion : MonoBehaviour {

	public float lifeTime;
	float timer;

	void Start () {
		timer = Time.time + lifeTime;
	}
	

	void Update () {
		if(timer < Time.time)
			Destroy(gameObject);
	}
}
