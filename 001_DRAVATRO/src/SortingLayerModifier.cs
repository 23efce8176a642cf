/*
 * When enabled, applies the chosen sorting layer and order in layer to this object's Renderer.
 */
using UnityEngine;
using DRAVATRO.Attribute;

public class SortingLayerModifier : MonoBehaviour
{

	[SortingLayer]
	public string m_SortingLayer;

	public int m_OrderInLayer;

    void OnEnable()
    {
        GetComponent<Renderer>().sortingLayerName = m_SortingLayer;
        GetComponent<Renderer>().sortingOrder = m_OrderInLayer;
    }

}
