/*
 * Spins this object about its local up axis at 16 degrees per second.
 */
using UnityEngine;

public class RotateTransform : MonoBehaviour {
	
	private Transform t;

	void Start () {
		t = GetComponent<Transform>();
	}

	void Update () {
		t.Rotate( Vector3.up * Time.deltaTime * 16 );
	}
}
