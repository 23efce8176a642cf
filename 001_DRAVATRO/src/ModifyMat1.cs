/*
 * Writes the "_EmisIn", "_MatcapIn" and "_SpecIn" float properties of this object's renderer
 * material, one setter each.
 */
using UnityEngine;

public class ModifyMat1 : MonoBehaviour {
	private Renderer rend;

	void Start () {
		rend = GetComponent<Renderer>();
	}

	public void ModifyEmisIn( float emis ){
		rend.material.SetFloat( "_EmisIn", emis );
	}

	public void ModifyMatcapIn( float matc ){
		rend.material.SetFloat( "_MatcapIn", matc );
	}

	public void ModifySpecIn( float spec){
		rend.material.SetFloat( "_SpecIn", spec );
	}
}
