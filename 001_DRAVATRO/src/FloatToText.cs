/*
 * Shows a float in this object's UI Text with two decimals, e.g. 3.14159 as 3.14.
 */
using UnityEngine;
using UnityEngine.UI;

public class FloatToText : MonoBehaviour {
	private Text t;

	void Awake(){
		t = GetComponent<Text>();
	}

	public void FloatToTextDo( float value ){
		t.text = value.ToString( "0.00" );
	}
}
