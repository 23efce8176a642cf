using System.Collections.Generic;
using DRAVATRO;
using DRAVATRO_Audio;
using GarleRex;
using UnityEngine;

public class LaserPod : MonoBehaviour {

	public float m_Distance = 20f;
	
	/// <summary>
	/// Shared by every pod so the idle loop plays once however many beams are open.
	/// </summary>
	private static int m_OpenPodCount;
	private Animator m_Animator;
	private bool m_IN;
	private bool m_OUT;

	private void Start() {

		m_Animator = GetComponent<Animator>();
	}

	private void PoolOnStart() {
		
		if( PreLoadState.IsCurrent ) {
			
			return;
		}

		m_IN = false;
		m_OUT = false;
		
		Singleton<UpdateManager>.Instance.RegisterListener( OnUpdate );
	}

	private void OnUpdate() {
		
		if ( Singleton<GameplayManager>.Instance.CurrentState is PlayState || Singleton<GameplayManager>.Instance.CurrentState is DemoState ) {
			
			if( !m_IN ) {

				// Only fires when the pod faces opposite the character, to within rounding.
				if( Vector3.Dot( -transform.forward, GetAnyCharacter().transform.forward ).ApproximateTo( -1f, 0.0001f ) ) {

					if( transform.position.z <= m_Distance ) {

						// A pod already behind the player never opens, so a late OUT cannot
						// double-decrement.
						if( transform.position.z > 0 ) {

							m_IN = true;
							m_OUT = false;
							m_Animator.SetTrigger( "IN" );
							Singleton<AudioManager>.Instance.Play( AudioID_Global.obj_beam_spawn );

							if( m_OpenPodCount <= 0 ) {
								// Stopped before the replay so the loop restarts cleanly when the
								// first pod opens.
								Singleton<AudioManager>.Instance.Stop( AudioID_Global.obj_beam_idle_loop );
								Singleton<AudioManager>.Instance.Play( AudioID_Global.obj_beam_idle_loop );
							}
							
							m_OpenPodCount++;
						}
					}
				}
			}

			// Only an open pod closes, so the count never drops for a pod that never opened.
			if( m_IN && !m_OUT ) {
				
				if( Vector3.Dot( -transform.forward, GetAnyCharacter().transform.forward ).ApproximateTo( -1f, 0.0001f ) ) {

					if( transform.position.z <= -1 ) {

						m_OUT = true;
						m_Animator.SetTrigger( "OUT" );
						m_IN = false;
						m_OpenPodCount--;

						if( m_OpenPodCount <= 0 ) {
							Singleton<AudioManager>.Instance.Stop( AudioID_Global.obj_beam_idle_loop );
						}
					}
				}
			}
		}
	}

	private Character GetAnyCharacter() {

		List<Character> characters = Singleton<LevelManager>.Instance.Characters;
		Character character = characters.Find( c => !c.IsDeadOrDying );
		// Falls back to the first character when all are dead or dying; throws on an empty list.
		return character ?? characters[0];
	}

	private void PoolOnDestroy() {
		
		if( PreLoadState.IsCurrent ) {
			
			return;
		}
		
		Reset();
	}

	private void OnDestroy() {
		
		Reset();
	}

	private void Reset() {
		
		// An open pod gives back its place in the shared count; the loop stops with the last one.
		if( m_IN ) {

			m_IN = false;
			m_OpenPodCount--;
		}
		
		if( m_OpenPodCount <= 0 && Singleton<AudioManager>.Exists() ) {
				
			Singleton<AudioManager>.Instance.Stop( AudioID_Global.obj_beam_idle_loop );
		}

		if( Singleton<UpdateManager>.Exists() ) {
				
			Singleton<UpdateManager>.Instance.UnregisterListener( OnUpdate );
		}
	}
}
