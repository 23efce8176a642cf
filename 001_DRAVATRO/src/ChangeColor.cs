/*
 * Sets or reads one color on this object's renderer material, picking the main color, "_RimColor"
 * or "_SpecColor" by the Col value.
 */
using UnityEngine;

public class ChangeColor : MonoBehaviour {
	
	private Renderer r;

	void Awake(){
		r = GetComponent<Renderer>();
	}

	public void SetColorMain( Color col, Col c ){
		if( c == Col.Main )
			r.material.color = col;

		if( c == Col.Rim )
			r.material.SetColor( "_RimColor", col );

		if( c == Col.Spec )
			r.material.SetColor( "_SpecColor", col );
	}

	public Color GetColorMain( Col c ){

		if( c == Col.Rim )
			return r.material.GetColor( "_RimColor" );

		if( c == Col.Spec )
			return r.material.GetColor( "_SpecColor" );

		// Main, and any Col other than Rim or Spec, reads the main color.
		return r.material.color;
	}
}
