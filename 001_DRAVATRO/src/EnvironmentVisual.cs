/*
 * Lists a visual's meshes and nested environments for Environment to orient and load.
 */
using UnityEngine;

public class EnvironmentVisual : MonoBehaviour
{
	public MeshFilter[] m_MeshFilters;
	public MeshRenderer[] m_MeshRenderers;
	public Environment[] m_ChildEnvironments;
}
