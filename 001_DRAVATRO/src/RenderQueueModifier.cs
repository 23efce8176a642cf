/*
 * When enabled, sets the render queue of every listed renderer's material to the value of its
 * list.
 */
using UnityEngine;

public class RenderQueueModifier : MonoBehaviour
{

	[System.Serializable]
	public class RenderersList
	{

		public int m_Value;

		public Renderer[] m_Renderers;

	};

	public RenderersList[] m_RenderersLists;

	void OnEnable()
	{
		foreach(RenderQueueModifier.RenderersList list in m_RenderersLists)
		{
			foreach(Renderer renderer in list.m_Renderers)
			{
				// Reading material gives each renderer its own instance, so the shared material is
				// left unchanged.
				renderer.material.renderQueue = list.m_Value;
			}
		}
	}

}
