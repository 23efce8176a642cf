/*
 * Gives UI selection focus to this object's Toggle once, when it starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetToggle : MonoBehaviour {
	
	void Start () {
		GetComponent<Toggle>().Select();
	}
}
