/*
 * Builds an environment's visuals from pooled assets, deferred through the callback queue. A fixed
 * type loads one asset. Dynamic types tile the collider's length with randomly chosen 10/20/40
 * pieces. Each loaded visual gets lightmap orientation and queues loads for its nested
 * environments. Clearing walks the nested environments first, then returns this object's visuals
 * to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using GarleRex;
using DRAVATRO;

public class Environment : MonoBehaviour, ICameraCollidable
{
	/// <summary>
	/// Lengths available to dynamic tiling; repeated values appear more than once in the list that
	/// picks are drawn from.
	/// </summary>
	private static readonly float[] DynamicSizes = { 10f, 20f, 20f, 40f, 40f, 40f };
	/// <summary>
	/// SkylineDynamic lays two skyline rows at x = -40 and x = +40.
	/// </summary>
	private static readonly Vector3 SkylineOffset = new Vector3 { x = 40f };

	public enum eType
	{
		FloorDynamic,
		FreeFallWall,
		SlopeRamp,
		WebswingSkylineStart10,
		WebswingSkylineStart20,
		WebswingSkylineStart40,
		WebswingSkylineEnd10,
		WebswingSkylineEnd20,
		WebswingSkylineEnd40,
		LaserPod,
		FloorEnding,
		SkylineEnding,
		SlopeTopShort,
		SlopeTopLong,
		Building,
		SkylineStart,
		PreBossFloor10,
		PreBossFloor20,
		Floor10,
		Floor20,
		Floor40,
		FloorCorner,
		FloorGap,
		Skyline10,
		Skyline20,
		Skyline40,
		SkylineCorner,
		SkylineDynamic,
		SkylineGap,
		WebswingSkylineDynamic,
		WebswingSkyline10,
		WebswingSkyline20,
		WebswingSkyline40,
		WebswingSkylineCorner,
		PreBossFloor40,
		PreBossFloorDynamic,
		WebswingSkylineBackdrop
	}

	public eType m_Type;
	[Tooltip("Will override m_Type as the name of the asset to load.")]
	public string m_VisualName;

	private List<GameObject> m_VisualList = new List<GameObject>();

	private LevelTile m_LevelTile;
	
	/// <summary>
	/// Shared by every GetSizeList call, so each call resets the list the previous caller holds.
	/// </summary>
	private readonly List<float> m_SizeListCache = new List<float>();

	public readonly List<EnvironmentVisual> m_EnvironmentVisualList = new List<EnvironmentVisual>();

	#region Load Visual

	/// <summary>
	/// The tile is kept for GetLightmapAngle and handed on to nested environments.
	/// </summary>
	public void RequestLoadVisual(LevelTile i_LevelTile)
    {
        m_LevelTile = i_LevelTile;
        CallbackQueueManager.Instance.RegisterCallback(LoadVisual);
    }

	public void LoadVisual()
	{
		// Don't load visual if it's already loaded
		if (m_VisualList.Count > 0)
		{
			return;
		}

		if (!string.IsNullOrEmpty(m_VisualName)) // If we manually define an asset name
		{
			LoadVisual(m_VisualName);
		}
		else
		{
			switch (m_Type)
			{
				case eType.FloorDynamic:
					LoadDynamicVisual("Floor");
					break;
				case eType.PreBossFloorDynamic:
					LoadDynamicVisual("PreBossFloor");
					break;
				case eType.SkylineDynamic:
					LoadDynamicVisual("Skyline", -SkylineOffset);
					LoadDynamicVisual("Skyline", SkylineOffset);
					break;
				case eType.WebswingSkylineDynamic:
					LoadWebswingDynamicVisual();
					LoadVisual("CarsAnim");
					break;
				default:
					LoadVisual(m_Type);
					break;
			}
		}
	}

	private void LoadWebswingDynamicVisual()
	{
		List<float> sizeList = GetSizeList();
		// Example: collider length 100 puts the base at z = -50, and the buffered total is 110.
		float endOfLandingDist = GetComponentInChildren<BoxCollider>().size.z;
        Vector3 webswingEnvBasePos = new Vector3 { z = -endOfLandingDist / 2 };
        endOfLandingDist += 10f; // Add the visual buffer for all non-faux skyline to start at.
		// Remove any sizes that are larger than the whole environment size - 10, as it would be too big to fit the last section when we end.
		sizeList.RemoveAll((size, total) => size > total - 10f, endOfLandingDist); 
        // With start 40: the piece centres at -30, the cursor reaches -10, and 70 remains.
        float startSize = sizeList.Random();
        eType startType = ("WebswingSkylineStart" + startSize).ParseToEnum<eType>();
        var go = LoadVisual(startType);
        webswingEnvBasePos.z += startSize / 2;
        // A piece missing from the theme (null) leaves its slot empty.
        if (go != null)
        {
            go.transform.localPosition = webswingEnvBasePos;
        }
        webswingEnvBasePos.z += startSize / 2;
        endOfLandingDist -= startSize;
		sizeList.RemoveAll((size, total) => size > total, endOfLandingDist);
		// With end 20, 50 remains for the middle fill.
		float endSize = sizeList.Random();
		endOfLandingDist -= endSize;
		sizeList.RemoveAll((size, total) => size > total, endOfLandingDist);
		webswingEnvBasePos.z += endOfLandingDist / 2;
		// The middle fill receives the already filtered shared list and centre 15, so it starts at
		// -10 and covers up to 40.
		LoadDynamicVisual("WebswingSkyline", webswingEnvBasePos, endOfLandingDist);
		webswingEnvBasePos.z += endOfLandingDist / 2;
		eType endType = ("WebswingSkylineEnd" + endSize).ParseToEnum<eType>();
		go = LoadVisual(endType);
		// The end piece centres at 50, spanning 40 to 60, which is 10 past the collider end.
		webswingEnvBasePos.z += endSize / 2;
		if (go != null)
		{
			go.transform.localPosition = webswingEnvBasePos;
		}
        LoadVisual(eType.WebswingSkylineBackdrop);
    }

	private void LoadDynamicVisual(string i_Type, Vector3 i_Offset = default(Vector3), List<float> i_SizeList = null)
	{
		// The total length defaults to the child collider's z size.
		LoadDynamicVisual(i_Type, i_Offset, GetComponentInChildren<BoxCollider>().size.z, i_SizeList);
	}

	/// <summary>
	/// Fills i_TotalSize with pieces centred end to end. For 50 it may pick 40 and then 10. For 15
	/// it picks 10, and the remaining 5 is left empty because every size is then filtered out.
	/// </summary>
	private void LoadDynamicVisual(string i_Type, Vector3 i_Offset, float i_TotalSize, List<float> i_SizeList = null)
	{
		List<float> sizeList = i_SizeList ?? GetSizeList();

		// Start offset at the base of the Environment
		i_Offset.z -= i_TotalSize / 2f;

		while (i_TotalSize > 0)
		{
            // Remove any sizes that are larger than the whole environment size; as it would be too big to fit.
            sizeList.RemoveAll((size, total) => size > total, i_TotalSize);

			// No more sizes to fill the gap.
			if (sizeList.Count <= 0)
			{
				break;
			}

			float randomSize = sizeList.Random();
			string type = i_Type + randomSize;
			var visual = LoadVisual(type.ParseToEnum<eType>());

			i_Offset.z += randomSize / 2;
			// A piece missing from the theme (null) leaves its slot empty.
			if (visual != null)
			{
				visual.transform.localPosition = i_Offset;
			}
			i_Offset.z += randomSize / 2;
			i_TotalSize -= randomSize;
		}
	}

    private GameObject LoadVisual(eType i_Type)
	{
		string assetName = i_Type.ToString();

		// A random asset from the level manager's list for the type is used; otherwise the enum
		// name is the asset name.
		var assetList = LevelManager.Instance.GetEnvironmentAssetList(i_Type);

		if (assetList != null && assetList.Count > 0)
		{
            ResourcesAsset asset = assetList.Random();
            assetName = asset.GetName();
        }

		return LoadVisual(assetName);
	}

	private GameObject LoadVisual(string i_VisualName)
	{
		GameObject visual = PoolManager.Instance.GetObjectForType(i_VisualName, false);

		// If visual doesn't exist in this theme
		if (visual == null)
		{
			return null;
		}

		// Parented without keeping world position, so callers set a local position.
		visual.transform.SetParent(transform, false);
		m_VisualList.Add(visual);

		EnvironmentVisual environmentVisual = visual.GetComponent<EnvironmentVisual>();
		if (environmentVisual != null)
		{
			// All mesh filters of a visual receive the same angle.
			environmentVisual.m_MeshFilters.ForEach(SetMeshFilterLightmapOrienter, GetLightmapAngle());
			// Nested environments load with the same tile, each queued separately.
			environmentVisual.m_ChildEnvironments.ForEach(environment => environment.RequestLoadVisual(m_LevelTile));

			m_EnvironmentVisualList.Add(environmentVisual);
		}

		return visual;
	}

	private float GetLightmapAngle()
	{
		if (m_LevelTile == null)
		{
			return 0;
		}

		// Sum of the tile's world yaw, this local yaw and every ancestor Environment's local yaw;
		// tile 90 with a parent at 180 gives 270. The sum is not wrapped to 360.
		float angle = m_LevelTile.WorldRotation.y + transform.localEulerAngles.y;

		// Accumulate parent rotations
		foreach (Environment env in GetComponentsInParent<Environment>())
		{
			// GetComponentsInParent includes this component, which is already counted.
			if (env != this)
			{
				angle += env.transform.localEulerAngles.y;
			}
		}

		return angle;
	}

	private void SetMeshFilterLightmapOrienter(MeshFilter i_Filter, float i_Angle)
	{
		i_Filter.gameObject.GetComponent<LightmapOrienter>().SetOrientation(i_Angle);
	}

	#endregion

	#region Clear Visual

	/// <summary>
	/// Nested environments are queued for clearing before this one. The tile reference is dropped
	/// at once, although ClearVisual runs later.
	/// </summary>
	public void RequestClearVisual()
	{
		// Recursively clear child environments, before clearing parent's visuals
		m_EnvironmentVisualList.ForEach(RequestClearVisual);
		m_EnvironmentVisualList.Clear();

		CallbackQueueManager.Instance.RegisterCallback(ClearVisual);
		m_LevelTile = null;
	}

	private void RequestClearVisual(EnvironmentVisual i_Visual)
	{
		i_Visual.m_ChildEnvironments.ForEach(environment => environment.RequestClearVisual());
	}

	public void ClearVisual()
	{
		if (m_Type == eType.Building)
		{
			// TEMP BUILDINGS FIX
			gameObject.SetActive(true);
		}
		// Each visual has its transform reset before it returns to the pool; the list is then
		// emptied so LoadVisual can run again.
		m_VisualList.ForEach(ClearVisual);
		m_VisualList.Clear();
	}

	private void ClearVisual(GameObject i_Visual)
	{
		i_Visual.transform.Reset();
		PoolManager.Instance.PoolObject(i_Visual);
	}

	#endregion

	/// <summary>
	/// Returns the shared cache refilled with every dynamic size.
	/// </summary>
	private List<float> GetSizeList()
	{
		m_SizeListCache.Clear();
		m_SizeListCache.AddRange(DynamicSizes);

		return m_SizeListCache;
	}
}
