/*
 * Holds one public color for other code to read.
 */
using UnityEngine;

public class ColorPickerCol : MonoBehaviour {
	public Color col;
}
