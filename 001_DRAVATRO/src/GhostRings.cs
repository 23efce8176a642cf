/*
 * Drives a ring's animator through four one-shot stages as its z falls: IDLEOUT, IN at half that
 * distance, IN_100pct past the ghost's near edge, then OUT at z -10. Setup must run first, as it
 * registers OnUpdate, and Reset, also run from OnDestroy, removes it. IN and IN_100pct play a
 * sound only in play or demo state, and OUT only there on webswing tiles.
 */
using DRAVATRO;
using DRAVATRO_Audio;
using GarleRex;
using UnityEngine;

public class GhostRings : MonoBehaviour {

	public Animator m_Animator;
	
	private float m_IdleDistance = 50f;
	private float m_InDistance = 50f;
	private Ghost m_Ghost;
	private bool m_IDLE;
	private bool m_IN;
	private bool m_IN_100pct;
	private bool m_OUT;
	private bool m_AutomaticTrigger;

	/// <summary>
	/// Clears the stage flags so a reused ring replays its sequence; an obstacle distance of 50
	/// puts IDLEOUT at z 50 and IN at z 25.
	/// </summary>
	public void Setup( bool i_Automatic, Ghost i_Ghost ) {

		m_Ghost = i_Ghost;
		m_AutomaticTrigger = i_Automatic;
		m_IN = false;
		m_IN_100pct = false;
		m_OUT = false;
		m_IDLE = false;
		m_IdleDistance = Singleton<DifficultyManager>.Instance.GetCurrentDifficultySetting().m_GlobalTweaks.m_WebswingObstacleDistance;
		m_InDistance = m_IdleDistance * 0.5f;

		Singleton<UpdateManager>.Instance.RegisterListener( OnUpdate );
	}

	private void OnUpdate() {

		if( m_AutomaticTrigger ) return;

		// Each stage returns after firing, so at most one trigger goes out per call, in stage
		// order even when several thresholds are crossed at once.
		if( !m_IDLE ) {

			if( transform.position.z <= m_IdleDistance ) {

				m_IDLE = true;
				m_Animator.SetTrigger( "IDLEOUT" );
				return;
			}
		}
		
		if( !m_IN ) {

			if( transform.position.z <= m_InDistance ) {

				m_IN = true;
				m_Animator.SetTrigger( "IN" );
				if ( Singleton<GameplayManager>.Instance.CurrentState is PlayState || Singleton<GameplayManager>.Instance.CurrentState is DemoState ) {
					Singleton<AudioManager>.Instance.Play( AudioID_Global.obj_ring_appear );
				}
				return;
			}
		}

		if( !m_IN_100pct ) {

			if( transform.position.z <= m_Ghost.transform.position.z - m_Ghost.m_Collider.radius ) {

				m_IN_100pct = true;
				m_Animator.SetTrigger( "IN_100pct" );
				if ( Singleton<GameplayManager>.Instance.CurrentState is PlayState || Singleton<GameplayManager>.Instance.CurrentState is DemoState ) {
					Singleton<AudioManager>.Instance.Play( AudioID_Global.obj_ring_pass );
				}
				return;
			}
		}

		if( !m_OUT ) {

			if( transform.position.z <= -10f ) {

				m_OUT = true;
				m_Animator.SetTrigger( "OUT" );
				if ( Singleton<GameplayManager>.Instance.CurrentState is PlayState || Singleton<GameplayManager>.Instance.CurrentState is DemoState ) {
					if( Singleton<LevelManager>.Instance.CurrentTile.m_PlayMode == LevelManager.ePlayMode.WEBSWING ) {
						Singleton<AudioManager>.Instance.Play( AudioID_Global.vo_sm_jump );
					}
				}
				return;
			}
		}
	}

	public void Reset() {

		if( Singleton<UpdateManager>.Exists() ) {
			
			Singleton<UpdateManager>.Instance.UnregisterListener( OnUpdate );
		}
	}

	private void OnDestroy() {

		Reset();
	}
}
