/*
 * Builds a level as a chain of pooled tiles joined link to link, kept in m_LevelTiles from oldest
 * to newest. UpdateTiles appends tiles ahead of the camera and drops old ones behind. Each
 * appended tile comes from the regular playlist in order, then from the pre-boss lists up to the
 * target difficulty, then is the boss tile, which ends generation. Each is framed by in and out
 * transition tiles for its play mode. Turns that tiles add are kept as pending rotations that
 * orient each new tile until OnRotateWorld drops them, and Start must load the playlist before any
 * level is built.
 */
using System.Collections.Generic;
using DRAVATRO;
using GarleRex;
using UnityEngine;

public class LevelGenerator : Singleton<LevelGenerator> {

	private const string LEVEL_TILE_NAME = "Tile";
	private const string DECOR_TILE_NAME = "DecorTile";
	private const string FREEFALL_DECOR_TILE_NAME = "FreefallDecorTile";
	/// <summary>
	/// Tiles are appended while the last tile's far link is within 300 units of the camera, and
	/// head tiles go once their far link is more than 200 units from the world origin.
	/// </summary>
	private const float ADD_TILE_RANGE = 300f;
	private const float REMOVE_TILE_RANGE = 200f;

	private Camera m_Camera;
	private Transform m_LevelTilesContainer;
	private readonly List<LevelTile> m_LevelTiles = new List<LevelTile>();
	private List<Character> m_Characters = new List<Character>();
	/// <summary>
	/// Sum of the Euler angles of every turn added since Reset, copied into each new tile's
	/// WorldRotation before that tile's own turn is added.
	/// </summary>
	private Vector3 m_WorldRotation;
	/// <summary>
	/// Pending turns in the order they were added; their product orients each tile attached
	/// forward, and OnRotateWorld drops the oldest.
	/// </summary>
	private readonly List<Quaternion> m_NextTileRotations = new List<Quaternion>();
	private LevelPlayList m_LevelPlayList;
	/// <summary>
	/// Remembers, per playlist index, the variation picked last time; Reset leaves it, so the next
	/// level can avoid repeating that variation.
	/// </summary>
	private ResourcesAsset[] m_UsedTiles;

	private readonly List<ResourcesAsset> m_CachedTileList = new List<ResourcesAsset>();
	private readonly List<LevelPlayList.Wrapper> m_CachedWrapperList = new List<LevelPlayList.Wrapper>();
	private static readonly Vector3 DemoWebswingPositionOffset = new Vector3 {z = -20f};
	private static readonly Vector3 DemoFreeFallPositionOffset = new Vector3 {y = -1f};
	private int m_LevelTileIndex;
	/// <summary>
	/// -1 excludes no demo wrapper on the first pick.
	/// </summary>
	private int m_LastDemoIndex = -1;
	private int m_TargetDifficulty;
	private int m_CurrentDifficulty;
	/// <summary>
	/// Once set, AddTiles appends nothing more until Reset.
	/// </summary>
	private bool m_BossTileSpawned;

	public int TargetDifficulty {
		
		get {
			
			return m_TargetDifficulty;
		}
	}

	private void Start() {
		
		m_LevelPlayList = Resources.Load<LevelPlayList>( "LevelDesign/LevelPlayList" );
		m_UsedTiles = new ResourcesAsset[m_LevelPlayList.m_SinglePlayerTilePlayList.Count];
	}

	/// <summary>
	/// Expects an empty tile list, as Reset leaves it. The first tile is placed at the container's
	/// origin, lanes and obstacles are set up from it, and the level is then filled ahead, through
	/// UpdateTiles here or through ConfigureDemoLevel for a demo.
	/// </summary>
	public void CreateStartingLevel( List<Character> i_Characters, Camera i_Camera, Transform i_TileContainer, bool i_Demo ) {

		m_Characters = i_Characters;
		m_Camera     = i_Camera;
		CreateHierarchy( i_TileContainer );

		LevelTile newLevelTile = i_Demo ? GetDemoLevelTile() : GetNextLevelTile();
		newLevelTile.transform.parent = m_LevelTilesContainer;
		// A pooled tile keeps the pose it had in the previous level: the first one starts at the origin.
		newLevelTile.transform.Reset();
		m_LevelTiles.Add( newLevelTile );
		// Lanes come from index 0, which is the tile just added only because the list was empty.
		m_Characters.ForEach( SetCharacterStartingLane );
		
		newLevelTile.Environments.ForEach( ( environment, tile ) => { environment.RequestLoadVisual( tile ); }, newLevelTile );
		newLevelTile.Obstacles.ForEach( o => o.RequestLoadVisual() );
		
		AddObstacles( newLevelTile );
		Singleton<CameraController>.Instance.RegisterCameraCues( newLevelTile.CameraCues );

		if( i_Demo ) {
			
			ConfigureDemoLevel( newLevelTile );

			if( newLevelTile.m_PlayMode == LevelManager.ePlayMode.FREEFALL ) {

				Singleton<CameraController>.Instance.PlayCamFX( LevelManager.ePlayMode.FREEFALL, true );
			
				for( int i = 0; i < m_Characters.Count; i++ ) {

					m_Characters[i].OpenWings();

					m_Characters[i].ToggleProjector( true );
				}
			} else if( newLevelTile.m_PlayMode == LevelManager.ePlayMode.WEBSWING ) {

				Singleton<CameraController>.Instance.PlayCamFX( LevelManager.ePlayMode.WEBSWING, true );
			}
		} else {

			UpdateTiles();
		}
	}

	/// <summary>
	/// Moves the demo tile so its entry link sits at the origin, then shifts it by the mode's
	/// offset before any transition is attached, so those transitions follow the shifted pose.
	/// </summary>
	private void ConfigureDemoLevel( LevelTile i_StartingLevelTile ) {
			
		// recalibrate level's position at 0,0,0 and apply offset depending on the mode
		i_StartingLevelTile.transform.position -= i_StartingLevelTile.m_PreviousTileLink.transform.position;
		
		if( i_StartingLevelTile.m_PlayMode == LevelManager.ePlayMode.WEBSWING ) {

			Singleton<FogManager>.Instance.SetWebswingFog();
		} else {
				
			Singleton<FogManager>.Instance.SetGameplayFog();
		}
			
		switch( i_StartingLevelTile.m_PlayMode ) {
				
			case LevelManager.ePlayMode.WEBSWING: {
					
				i_StartingLevelTile.transform.position += DemoWebswingPositionOffset;
				break;
			}
				
			case LevelManager.ePlayMode.FREEFALL: {
					
				i_StartingLevelTile.transform.position += DemoFreeFallPositionOffset;
				break;
			}
		}
			
		// hack to adjust the next level
		AddOutTransitionTile( i_StartingLevelTile.m_PlayMode );

		if( i_StartingLevelTile.m_PlayMode == LevelManager.ePlayMode.FREEFALL ) {
				
			// Backward tiles go in front of the head; with index 2 or more the list ends as
			// webswing out, the playlist tile two entries back, freefall in, the demo tile,
			// freefall out.
			AddInTransitionTile( i_StartingLevelTile.m_PlayMode, true );

			if( m_LevelTileIndex >= 2 ) {
				
				// this is a bit of a hack for the freefall demo. the idea here is to trick the level generator and remove the last level and
				// its transition tiles and replace them with a dynamically generated Webswing intro.
				AddTransitionTile( TilePlayList[m_LevelTileIndex - 2].Random(), true );
				AddOutTransitionTile( LevelManager.ePlayMode.WEBSWING, true );
			}

			// bit of a hack to apply an offset on character's position at the end of the level, that way they appear to fall at the end of the intro tile.
			UpdateManager.Instance.RegisterListener( OnUpdateDemoFreeFall );
		}

		UpdateTiles();
		LevelManager.Instance.CurrentTile = i_StartingLevelTile;
	}

	/// <summary>
	/// Unregisters itself first, so it runs on one update only after ConfigureDemoLevel registers
	/// it.
	/// </summary>
	private void OnUpdateDemoFreeFall() {
		
		UpdateManager.Instance.UnregisterListener( OnUpdateDemoFreeFall );
		GameplayManager.Instance.m_CharacterContainer.transform.position += LevelManager.Instance.CharactersOffsetInFreefall;

		m_Characters.ForEach( character => {

			character.m_Animator.SetTrigger( "Freefall" );
		} );
	}

	private void SetCharacterStartingLane( Character i_Character ) {

		int pathId = (int)i_Character.m_PathId;
		// The character's path id indexes the start lanes, so every path id needs an entry there.
		i_Character.SetLane( m_LevelTiles[0].m_StartLanes[pathId] );
	}

	public void UpdateTiles() {

		AddTiles();
		RemoveTiles();
	}

	/// <summary>
	/// Drops the oldest pending turn, so tiles attached later no longer include it; m_WorldRotation
	/// keeps its angles, and an empty list throws.
	/// </summary>
	public void OnRotateWorld() {
		
		m_NextTileRotations.RemoveAt( 0 );
	}

	public void Reset() {

		m_LevelTiles.ForEach( tile => tile.Reset() );
		m_LevelTiles.Clear();
		m_NextTileRotations.Clear();
		m_WorldRotation = Vector3.zero;

		m_LevelTileIndex = 0;
		m_CurrentDifficulty = 0;
		// With a CurrentDifficulty of 0.5 and four pre-boss lists this gives 2, so lists 0 to 2
		// spawn before the boss; 1.0 gives 4, clamped to 3.
		m_TargetDifficulty = (int)(Singleton<DifficultyManager>.Instance.CurrentDifficulty * MaxPreBossTileCount);
		m_TargetDifficulty = Mathf.Clamp( m_TargetDifficulty, 0, MaxPreBossTileCount - 1 );
		m_BossTileSpawned = false;
	}

	/// <summary>
	/// Returns the live list, so changes by callers affect generation.
	/// </summary>
	public List<LevelTile> RetreiveLevelTiles() {

		return m_LevelTiles;
	}

	public List<Character> RetreiveCharacterData() {

		return m_Characters;
	}

	/// <summary>
	/// Loads each tile asset to read its Distance, using variation 0 of each wrapper whatever
	/// variation is actually played.
	/// </summary>
	public float GetTotalDistance() {

		float distance = 0;
		List<LevelPlayList.Wrapper> tilePlaylist = TilePlayList;
		
		// add distance for all tiles
		for( int i = 0, n = tilePlaylist.Count; i < n; i++ ) {

			distance += GetTileDistance( tilePlaylist[i][0] );
		}

		List<LevelPlayList.Wrapper> preBossList = PreBossList;
		// Counts the TargetDifficulty + 1 pre-boss tiles that generation spawns, as its check is
		// inclusive.
		for( int i = 0, n = Mathf.Min( preBossList.Count, TargetDifficulty + 1 ); i < n; i++ ) {
			
			distance += GetTileDistance( preBossList[i][0] );
		}
		
		// add distance for transition tiles
		distance += GetTileDistance( m_LevelPlayList.m_WebswingInTile );
		distance += GetTileDistance( m_LevelPlayList.m_WebswingOutTile );
		distance += GetTileDistance( m_LevelPlayList.m_FreefallInTile );
		distance += GetTileDistance( m_LevelPlayList.m_FreefallOutTile );
		distance += GetTileDistance( m_LevelPlayList.m_BossTile );
		
		return distance;
	}

	private float GetTileDistance( ResourcesAsset i_TileAsset ) {

		return i_TileAsset.Load<GameObject>().GetComponent<LevelTile>().Distance;
	}

	private void AddTiles() {

		if( m_LevelTiles.Count > 0 ) {

			// Needs at least one tile, which CreateStartingLevel supplies.
			Vector3 t = m_LevelTiles[m_LevelTiles.Count - 1].m_NextTileLink.position;

			while( !m_BossTileSpawned && Vector3.Distance( t, m_Camera.transform.position ) < ADD_TILE_RANGE ) {

				LevelTile newLevelTile = GenerateLevelTile();
				// Re-read because GenerateLevelTile appends an out transition after the level
				// tile, and the loop measures from that one.
				t = m_LevelTiles[m_LevelTiles.Count - 1].m_NextTileLink.position;
				Quaternion newNextTileRotation = newLevelTile.GetNextTileRotation();

				// Only the level tile's own turn is recorded here; transitions record theirs in
				// AddTransitionTile.
				if( newNextTileRotation != Quaternion.identity ) {

					m_NextTileRotations.Add( newNextTileRotation );
					m_WorldRotation += newNextTileRotation.eulerAngles;
				}
			}
		}
	}

	private void RemoveTiles() {

		// Distance is measured from the world origin, not the camera.
		while( m_LevelTiles.Count > 0 && m_LevelTiles[0].m_NextTileLink.position.magnitude > REMOVE_TILE_RANGE ) {
			
			// Special tiles are destroyed, and the others are reset instead.
			if( m_LevelTiles[0].m_IsSpecialTile ) {
				
				Destroy( m_LevelTiles[0].gameObject );
				m_LevelTiles.RemoveAt( 0 );
			} else {

				m_LevelTiles[0].Reset();
				m_LevelTiles.RemoveAt( 0 );
			}
		}
	}

	private LevelTile GenerateLevelTile() {

		LevelTile newLevelTile = GetNextLevelTile();

		// The in transition is added first, so the level tile takes m_WorldRotation and the
		// pending turns that include the transition's turn.
		AddInTransitionTile( newLevelTile.m_PlayMode );

		newLevelTile.WorldRotation = m_WorldRotation;
		AttachTile( m_LevelTiles[m_LevelTiles.Count - 1], newLevelTile );
		m_LevelTiles.Add( newLevelTile );
		
		newLevelTile.Environments.ForEach( ( environment, tile ) => { environment.RequestLoadVisual( tile ); }, newLevelTile );
		newLevelTile.Obstacles.ForEach( o => o.RequestLoadVisual() );
		
		AddObstacles( newLevelTile );
		Singleton<CameraController>.Instance.RegisterCameraCues( newLevelTile.CameraCues );
		
		AddOutTransitionTile( newLevelTile.m_PlayMode );

		return newLevelTile;
	}

	private LevelTile AddInTransitionTile( LevelManager.ePlayMode i_PlayMode, bool i_Backward = false ) {
		
		switch( i_PlayMode ) {

			case LevelManager.ePlayMode.FREEFALL: {
				
				return AddTransitionTile( m_LevelPlayList.m_FreefallInTile, i_Backward );
			}

			case LevelManager.ePlayMode.WEBSWING: {
				
				return AddTransitionTile( m_LevelPlayList.m_WebswingInTile, i_Backward );
			}
		}

		return null;
	}

	private LevelTile AddOutTransitionTile( LevelManager.ePlayMode i_PlayMode, bool i_Backward = false ) {
		
		switch( i_PlayMode ) {

			case LevelManager.ePlayMode.FREEFALL: {
				
				return AddTransitionTile( m_LevelPlayList.m_FreefallOutTile, i_Backward );
			}

			case LevelManager.ePlayMode.WEBSWING: {
				
				return AddTransitionTile( m_LevelPlayList.m_WebswingOutTile, i_Backward );
			}
		}

		return null;
	}
	
	/// <summary>
	/// Forward tiles get obstacles, camera cues and their turn recorded. Backward ones are only
	/// placed in front of the head, so they change neither rotation state.
	/// </summary>
	private LevelTile AddTransitionTile( ResourcesAsset i_TileAsset, bool i_Backward = false ) {

		LevelTile newTransitionTile = Singleton<PoolManager>.Instance.GetObjectForType( i_TileAsset.GetName(), false, false ).GetComponent<LevelTile>();

		newTransitionTile.Environments.ForEach( ( environment, tile ) => { environment.RequestLoadVisual( tile ); }, newTransitionTile );
		newTransitionTile.Obstacles.ForEach( o => o.RequestLoadVisual() );
		
		if( i_Backward ) {

			AttachTile( m_LevelTiles[0], newTransitionTile, true );
			m_LevelTiles.Insert( 0, newTransitionTile );

			return newTransitionTile;
		}

		// Read before attaching, but recorded after, so the tile itself is attached without its
		// own turn.
		Quaternion newNextTileRotation = newTransitionTile.GetNextTileRotation();

		newTransitionTile.WorldRotation = m_WorldRotation;
		AttachTile( m_LevelTiles[m_LevelTiles.Count - 1], newTransitionTile );
		m_LevelTiles.Add( newTransitionTile );
		AddObstacles( newTransitionTile );
		Singleton<CameraController>.Instance.RegisterCameraCues( newTransitionTile.CameraCues );

		if( newNextTileRotation != Quaternion.identity ) {

			m_NextTileRotations.Add( newNextTileRotation );
			m_WorldRotation += newNextTileRotation.eulerAngles;
		}

		return newTransitionTile;
	}
	
	/// <summary>
	/// Regular playlist entries come first, one per call; then pre-boss tiles while the current
	/// difficulty is at most the target; after that the boss tile is picked and further generation
	/// stops.
	/// </summary>
	private LevelTile GetNextLevelTile() {

		ResourcesAsset tile;
		
		if( m_LevelTileIndex < RegularTileCount ) {

			tile = GetNextRegularTileAsset();
		} else if( m_CurrentDifficulty <= m_TargetDifficulty ) {

			tile = GetNextPreBossTileAsset();
		} else {

			tile = m_LevelPlayList.m_BossTile;
			m_BossTileSpawned = true;
		}

		return GetLevelTileFromResourcesAsset( tile );
	}

	private LevelTile GetDemoLevelTile() {
		
		List<LevelPlayList.Wrapper> list = m_Characters.Count == 1 ? m_LevelPlayList.m_SinglePlayerDemoList : m_LevelPlayList.m_MultiPlayerDemoList;
		
		// remove last demo index to avoid repetition.
		m_CachedWrapperList.Clear();
		m_CachedWrapperList.Capacity = list.Count - 1;

		// build a copy of the list but don't add last selected wrapper
		for( int i = 0, n = list.Count; i < n; i++ ) {

			// Leaves out the wrapper used by the previous demo, so two demos in a row start from
			// different wrappers.
			if( i != m_LastDemoIndex ) {

				m_CachedWrapperList.Add( list[i] );
			}
		}

		// pick a level to start on
		LevelPlayList.Wrapper pickedWrapper = m_CachedWrapperList.Random();

		// set the new last demo index
		m_LastDemoIndex = list.IndexOf( pickedWrapper );

		// retrieve and return the level asset.
		ResourcesAsset asset = pickedWrapper.Random();
		// Sets the index one past the playlist entry holding the picked asset, so regular
		// generation resumes with the entry after the demo's tile.
		m_LevelTileIndex = TilePlayList.FindIndex(
			// check if the wrapper contains the given asset, what variation is random.
			( wrapper, tileAsset ) => PlayListWrapperContainsResourcesAsset( wrapper, tileAsset ), asset ) + 1;

		return GetLevelTileFromResourcesAsset( asset );
	}

	private bool PlayListWrapperContainsResourcesAsset( LevelPlayList.Wrapper i_Wrapper, ResourcesAsset i_Asset ) {

		return i_Wrapper.m_VariationList.Find( ( left, right ) => left.IsCopyOf( right ), i_Asset ) != null;
	}

	private LevelTile GetLevelTileFromResourcesAsset( ResourcesAsset i_Asset ) {
		
		return GetLevelTileFromName( i_Asset.GetName() );
	}

	private LevelTile GetLevelTileFromName( string i_Name ) {
		
		return Singleton<PoolManager>.Instance.GetObjectForType( i_Name, false, false ).GetComponent<LevelTile>();
	}

	/// <summary>
	/// Forward, the new tile turns by the product of pending turns and is moved so its entry link
	/// lands on i_Tile's far link. Backward, its far link lands on i_Tile's entry link. The parent
	/// is copied from i_Tile.
	/// </summary>
	private void AttachTile( LevelTile i_Tile, LevelTile i_NewTile, bool i_Backward = false ) {
		
		if( i_Backward ) {

			i_NewTile.transform.rotation = GetPreviousTileRotation( i_NewTile );
			Vector3 offset = i_NewTile.m_NextTileLink.position - i_NewTile.transform.position;
			i_NewTile.transform.position = i_Tile.m_PreviousTileLink.position - offset;
		} else {

			i_NewTile.transform.rotation = GetNextTileRotation();
			Vector3 offset = i_NewTile.transform.position - i_NewTile.m_PreviousTileLink.position;
			i_NewTile.transform.position = i_Tile.m_NextTileLink.position + offset;
		}

		i_NewTile.transform.parent = i_Tile.transform.parent;
	}

	private void AddObstacles( LevelTile i_NewTile ) {

		for( int i = 0; i < m_Characters.Count; i++ ) {

			m_Characters[i].AddObstacles( i_NewTile );
		}
	}

	/// <summary>
	/// Undoes the new tile's own turn from the head's rotation, so that turn leads back into the
	/// head tile.
	/// </summary>
	private Quaternion GetPreviousTileRotation( LevelTile i_Tile ) {

		Quaternion previousTileRotation = m_LevelTiles[0].transform.rotation;
		previousTileRotation *= Quaternion.Inverse( i_Tile.GetNextTileRotation() );

		return previousTileRotation;
	}

	/// <summary>
	/// Identity when nothing is pending; otherwise the ordered product of every pending turn.
	/// </summary>
	private Quaternion GetNextTileRotation() {

		Quaternion nextTileRotation = Quaternion.identity;

		for( int i = 0; i < m_NextTileRotations.Count; i++ ) {

			nextTileRotation *= m_NextTileRotations[i];
		}

		return nextTileRotation;
	}
	
	/// <summary>
	/// The container is made once; later calls keep it and ignore the new parent.
	/// </summary>
	private void CreateHierarchy( Transform i_TileContainer ) {

		if( m_LevelTilesContainer == null ) {

			m_LevelTilesContainer = new GameObject().transform;
			m_LevelTilesContainer.name = "Level Tiles Container";
			m_LevelTilesContainer.parent = i_TileContainer;
		}
	}

	private int RegularTileCount {

		get {

			return TilePlayList.Count;
		}
	}
	
	private int MaxPreBossTileCount {

		get {

			return PreBossList.Count;
		}
	}
	
	/// <summary>
	/// With variations A, B and C and A used last time at this index, the pick is made from B and C
	/// only, and the choice is stored for the next visit.
	/// </summary>
	private ResourcesAsset GetNextRegularTileAsset() {
		
		// the random logic has to be scrupulous to avoid possibly choosing a tile that is currently chosen.
		// i.e. we do not want the Level-01-03 to spawn next after Level-01-03.
		int index = m_LevelTileIndex++;
		LevelPlayList.Wrapper wrapper = TilePlayList[index];
		ResourcesAsset currentAsset = m_UsedTiles[index];
		ResourcesAsset newAsset;
		
		// if this tile hasn't been chosen yet, we just randomly pick it
		if( currentAsset == null ) {

			m_UsedTiles[index] = currentAsset = wrapper.Random();
			return currentAsset;
		}

		// otherwise, build a new list with all other tile variations and pick one randomly from there
		m_CachedTileList.Clear();
			
		for( int i = 0, n = wrapper.Count; i < n; i++ ) {

			newAsset = wrapper[i];

			// avoid running into assets previously used.
			if( newAsset != currentAsset ) {
				
				m_CachedTileList.Add( newAsset );
			}
		}

		// if list contains no elements, it means all asset maps to the same prefab,
		// in that case we just grab it from the list as we need to return something.
		if( m_CachedTileList.Count <= 0 ) {

			// With a single variation the filtered list is empty, so that variation is used again.
			m_UsedTiles[index] = currentAsset = wrapper.Random();
			return currentAsset;
		}
		
		m_UsedTiles[index] = currentAsset = m_CachedTileList.Random();
		return currentAsset;
	}

	private ResourcesAsset GetNextPreBossTileAsset() {

		// Consumes one pre-boss entry per call, raising the current difficulty by one each time.
		return PreBossList[m_CurrentDifficulty++].Random();
	}

	/// <summary>
	/// Any character count other than 1 or 2 throws.
	/// </summary>
	private List<LevelPlayList.Wrapper> TilePlayList {

		get {

			switch( CharacterCount ) {

				case 1: {

					return m_LevelPlayList.m_SinglePlayerTilePlayList;
				}
				case 2: {

					return m_LevelPlayList.m_MultiPlayerTilePlayList;
				}
			}

			throw new System.ArgumentOutOfRangeException();
		}
	}
	
	private List<LevelPlayList.Wrapper> PreBossList {

		get {

			switch( CharacterCount ) {

				case 1: {

					return m_LevelPlayList.m_SinglePlayerPreBossListByDifficulty;
				}
				case 2: {

					return m_LevelPlayList.m_MultiPlayerPreBossListByDifficulty;
				}
			}

			throw new System.ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// Reads the level manager's character list, not m_Characters.
	/// </summary>
	private int CharacterCount {

		get {

			return LevelManager.Instance.Characters.Count;
		}
	}
}
