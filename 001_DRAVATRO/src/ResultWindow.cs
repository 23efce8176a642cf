/*
 * Runs the end-of-game result window. On Awake, unless gameplay is in its preload state, it finds
 * which players were active and whether each won the jackpot, plays the matching LED and audio
 * event, and shows only the chosen one of six result displays. It then takes coins, pays
 * redemption tickets and saves. The container is pushed 5000 units right and a coroutine brings it
 * back to the origin one frame later. A small state machine is stepped every Update, and after the
 * fade-in a timer lets the window exit to attract mode on a left or right key after 2 seconds, or
 * on its own after 10, but only while the feeder reports no errors.
 */
using DRAVATRO;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ResultWindow : BaseWindow
{
	/// <summary>
	/// Animation steps; each value is used as the state machine's integer state id.
	/// </summary>
	public enum AnimState
	{
		IncrementingScore,
		WaitingForJackpot,
		DisplayingJackpot,
		IncrementingJackpot,
		Over
	}

	[Header( "All Results" )]
	public GameObject		m_Container			= null;
	public OnePlayerResultDisplay m_1P_Lose		= null;
	public OnePlayerResultDisplay m_1P_Win		= null;
	public ResultDisplay	m_2P_Lose			= null;
	public ResultDisplay	m_2P_Win			= null;
	public ResultDisplay	m_2P_P1Win			= null;
	public ResultDisplay	m_2P_P2Win			= null;

	[Header("Result Window")]
	public List<GameObject>	m_TicketReference 	= new List<GameObject>();

	private float	m_ResultTime				= 0.0f;
	private float	m_MinResultTime				= 0.0f;
	private float	m_MaxResultTime				= 0.0f;
	/// <summary>
	/// Set in OnFadeInComplete; until then Update neither advances the timer nor exits.
	/// </summary>
	private bool	m_StartResultTimer			= false;
	
	private StateMachine m_StateMachine			= null;
	/// <summary>
	/// The display picked by GetResultDisplay; Exit calls its ProcessScore.
	/// </summary>
	private ResultDisplay m_CurrentResultDisplay = null;

	protected override void Awake()
	{
		base.Awake();
	
		// The state machine must exist before the first Update, which steps it every frame.
		InitSM();
		SetTicketReference();

		m_ResultTime 		= 0.0f;
		m_MinResultTime 	= 2.0f;
		m_MaxResultTime 	= 10.0f;
		
		m_StartResultTimer 	= false;

		//END GAME!
		if( Singleton<GameplayManager>.Instance.CurrentState is PreLoadState == false )
			ProcessEndGame();
	}

	/// <summary>
	/// A player counts as active when GameplayManager returns a player object for that id; only
	/// active players are checked for a jackpot and a difficulty change.
	/// </summary>
	private void ProcessEndGame()
	{
		bool firstPlayerActif    = false;
		bool secondPlayerActif   = false;
		bool firstPlayerHasWon   = false;
		bool secondPlayerHasWon  = false;

		Player playerObject = Singleton<GameplayManager>.Instance.GetSpecificPlayer(PlayerID.One);
		if ( playerObject != null )
		{
			ScoreManager.ScoreInfos infos = Singleton<ScoreManager>.Instance.GetPlayerScoreInfos( PlayerID.One );
			firstPlayerHasWon = infos.HasWonJackpot;

            Singleton<ArcadeManager>.Instance.CheckForDifficultyChange(PlayerID.One);
            firstPlayerActif = true;
		}

		playerObject = Singleton<GameplayManager>.Instance.GetSpecificPlayer(PlayerID.Two);
		if ( playerObject != null )
		{
			ScoreManager.ScoreInfos infos = Singleton<ScoreManager>.Instance.GetPlayerScoreInfos( PlayerID.Two );
			secondPlayerHasWon = infos.HasWonJackpot;

			Singleton<ArcadeManager>.Instance.CheckForDifficultyChange(PlayerID.Two);
			secondPlayerActif = true;
		}
        
		// One jackpot winner is enough for the victory LED event and the bonus ticket sound.
		if( firstPlayerHasWon || secondPlayerHasWon )
		{
			//Jackpot Win 
            Singleton<LEDManager>.Instance.PlayEvent( Singleton<LEDManager>.Instance.m_VictoryEvent );

            Singleton<DRAVATRO_Audio.AudioManager>.Instance.Play( DRAVATRO_Audio.AudioID_Global.ui_tickets_won_bonus);
		}
		else
		{
			//Jackpot Lost 
			Singleton<LEDManager>.Instance.PlayEvent( Singleton<LEDManager>.Instance.m_DefeatEvent );

			Singleton<DRAVATRO_Audio.AudioManager>.Instance.Play( DRAVATRO_Audio.AudioID_Global.ui_tickets_won);
		}
		
		// For example, two active players where only player two won gives m_2P_P2Win.
		m_CurrentResultDisplay = GetResultDisplay( firstPlayerActif, secondPlayerActif, firstPlayerHasWon, secondPlayerHasWon );

		// Each display is compared with the chosen one, so the other five are hidden.
		m_1P_Lose.gameObject.SetActive( m_CurrentResultDisplay == m_1P_Lose );
		m_1P_Win.gameObject.SetActive( m_CurrentResultDisplay == m_1P_Win );

		m_2P_Lose.gameObject.SetActive( m_CurrentResultDisplay == m_2P_Lose );
		m_2P_Win.gameObject.SetActive( m_CurrentResultDisplay == m_2P_Win );
		m_2P_P1Win.gameObject.SetActive( m_CurrentResultDisplay == m_2P_P1Win );
		m_2P_P2Win.gameObject.SetActive( m_CurrentResultDisplay == m_2P_P2Win );

		//Move out of view
		m_Container.transform.localPosition = Vector3.right * 5000.0f;
		//Bring the window in
		StartCoroutine( WindowIntro() );

		m_CurrentResultDisplay.SetupDisplay();

		// Coins are taken before tickets are paid and before the save below runs.
		DecrementNeededCoins();

		//Give tickets to players
		if ( Singleton<OperatorMenu>.Instance.IsInRedemptionMode && !Singleton<OperatorMenu>.Instance.IsFreeGameMode && !AttractModeWindow.IsVisible  )
		{
			// Tickets are paid only in redemption mode, outside free game mode and while the
			// attract window is not visible.
			Singleton<ArcadeManager>.Instance.GiveTickets( (ushort)Singleton<ScoreManager>.Instance.GetPlayerScoreInfos( PlayerID.One ).m_EndGameTickets, 
				(ushort)Singleton<ScoreManager>.Instance.GetPlayerScoreInfos( PlayerID.Two ).m_EndGameTickets, true );
		}

		Singleton<SaveGameManager>.Instance.SaveAllData();
	}

	/// <summary>
	/// Waiting for the end of the frame lets that frame render with the container off to the right
	/// before it snaps back.
	/// </summary>
	private IEnumerator WindowIntro()
	{
		//Move back after one frame
		yield return new WaitForEndOfFrame();

		m_Container.transform.localPosition = Vector3.zero;
	}

	//Get which result to display
	private ResultDisplay GetResultDisplay( bool i_P1Actif, bool i_P2Actif, bool i_P1Bonus, bool i_P2Bonus )
	{
		// With both players active, the pair of jackpot flags picks one of four two-player
		// displays.
		if( i_P1Actif && i_P2Actif )
		{
			if( i_P1Bonus && i_P2Bonus )
				return m_2P_Win;

			if( i_P1Bonus && !i_P2Bonus )
				return m_2P_P1Win;

			if( !i_P1Bonus && i_P2Bonus )
				return m_2P_P2Win;

			if( !i_P1Bonus && !i_P2Bonus )
				return m_2P_Lose;
		}
		else //Only one player was playing.
		{
			// An inactive player's flag is never set, so either flag means the lone player won;
			// with no active player both are false and m_1P_Lose is returned.
			if( i_P1Bonus || i_P2Bonus )
				return m_1P_Win;

			return m_1P_Lose;
		}

		//Just to make sure.
		return m_1P_Lose;
	}

	//Decrement the amount of coin needed to play
	private void DecrementNeededCoins()
	{
		ushort player1Value		= 0;
		ushort player2Value		= 0;

		// Each playing player is charged at most CreditsPerGame and a non-playing player nothing;
		// e.g. 5 coins with 2 credits per game charges 2, and 1 coin charges 1.
		Singleton<KaboomManager>.Instance.GetCoinCount( ref player1Value, ref player2Value );

		if( Singleton<ArcadeManager>.Instance.IsPlayerPlaying( PlayerID.One ) )
		{
			player1Value = (ushort)Mathf.Min( player1Value, Singleton<OperatorMenu>.Instance.CreditsPerGame );
		}
		else
		{
			player1Value = 0;
		}

		if( Singleton<ArcadeManager>.Instance.IsPlayerPlaying( PlayerID.Two ) )
		{
			player2Value = (ushort)Mathf.Min( player2Value, Singleton<OperatorMenu>.Instance.CreditsPerGame );
		}
		else
		{
			player2Value = 0;
		}

		Singleton<KaboomManager>.Instance.DecrementCoinCount( player1Value, player2Value );
	}

	protected override void Update()
	{
		base.Update();

		m_StateMachine.OnUpdate();

		if( m_StartResultTimer == true )
		{
			m_ResultTime += Time.deltaTime;

			// The timer keeps counting while the feeder reports errors, so if they clear after 10
			// seconds the window exits at once.
			if( Singleton<ArcadeManager>.Instance.CheckFeederForErrors() == false )
			{
				// A key exits only after m_MinResultTime (2 s); reaching m_MaxResultTime (10 s)
				// exits without input.
				if( ( m_ResultTime >= m_MinResultTime && 
					( Singleton<DRAVATROInputManager>.Instance.GetLeftKeyDown() ||
					Singleton<DRAVATROInputManager>.Instance.GetRightKeyDown() ) ) ||
					m_ResultTime >= m_MaxResultTime )
				{
					Exit();
				}
			}
		}
	}

	private void InitSM()
	{
		m_StateMachine = new StateMachine();

		m_StateMachine.AddState( (int)AnimState.IncrementingScore );
		m_StateMachine.AddCallback( (int)AnimState.IncrementingScore, StateMachine.CallbackType.LOAD, OnIncrementingScoreEnter );

		m_StateMachine.AddState( (int)AnimState.WaitingForJackpot );
		m_StateMachine.AddCallback( (int)AnimState.WaitingForJackpot, StateMachine.CallbackType.LOAD, OnWaitingForJackpotEnter );
		m_StateMachine.AddCallback( (int)AnimState.WaitingForJackpot, StateMachine.CallbackType.UPDATE, OnWaitingForJackpotUpdate );

		m_StateMachine.AddState( (int)AnimState.DisplayingJackpot );
		m_StateMachine.AddCallback( (int)AnimState.DisplayingJackpot, StateMachine.CallbackType.LOAD, OnDisplayingJackpotEnter );
		m_StateMachine.AddCallback( (int)AnimState.DisplayingJackpot, StateMachine.CallbackType.UPDATE, OnDisplayingJackpotUpdate );

		m_StateMachine.AddState( (int)AnimState.IncrementingJackpot );
		m_StateMachine.AddCallback( (int)AnimState.IncrementingJackpot, StateMachine.CallbackType.LOAD, OnIncrementingJackpotEnter );

		// Over has no callbacks, so the chain stops there.
		m_StateMachine.AddState( (int)AnimState.Over );

		// IncrementingScore is the start state and its LOAD callback sets Over; nothing in this
		// class sets WaitingForJackpot, so the jackpot states are not reached.
		m_StateMachine.SetState( (int)AnimState.IncrementingScore );
	}

	private void InitMVP()
	{
	}

	private void SetTicketReference()
	{
		for( int i = 0; i < m_TicketReference.Count; i++ )
		{
			// Ticket graphics are shown only in redemption mode.
			m_TicketReference[ i ].SetActive( Singleton<OperatorMenu>.Instance.IsInRedemptionMode );
		}
	}

	private void OnIncrementingScoreEnter()
	{
		OnIncrementingScoreDone();
	}

	private void OnIncrementingScoreDone()
	{
		m_StateMachine.SetState( (int)AnimState.Over );
	}

	private void OnWaitingForJackpotEnter()
	{
	}

	/// <summary>
	/// Each jackpot update callback moves one state further per update, ending at Over.
	/// </summary>
	private void OnWaitingForJackpotUpdate()
	{
		m_StateMachine.SetState( (int)AnimState.DisplayingJackpot );
	}

	private void OnDisplayingJackpotEnter()
	{
	}

	private void OnDisplayingJackpotUpdate()
	{
		m_StateMachine.SetState( (int)AnimState.IncrementingJackpot );
	}

	private void OnIncrementingJackpotEnter()
	{
		m_StateMachine.SetState( (int)AnimState.Over );
	}

	/// <summary>
	/// Scores are processed before the window is removed, then the attract window and attract state
	/// replace it.
	/// </summary>
	private void Exit()
	{
		//Process score before get out
		m_CurrentResultDisplay.ProcessScore();

		m_ResultTime	   = 0.0f;

		Singleton<WindowManager>.Instance.RemoveWindow( this );
		Singleton<WindowManager>.Instance.AddWindow( WindowID.ID.AttractModeWindow );
		Singleton<GameplayManager>.Instance.ChangeState( new AttractMenuState() );
	}

    public override void OnFadeInComplete()
    {
		base.OnFadeInComplete();

		// Feeder events and the exit timer start only after the fade-in has finished.
		Singleton<KaboomManager>.Instance.SetFeederEvents(true);
		m_StartResultTimer = true;

		Singleton<LevelGenerator>.Instance.Reset();
    }

	public override void OnFadeOutComplete()
	{
        base.OnFadeOutComplete();
    }
}
