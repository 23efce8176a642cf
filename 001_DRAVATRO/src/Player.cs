/*
 * Pairs a character with an input delegate. Init must run first, because it sets the id, delegate
 * and character that every other method uses, and it passes the id on to the character.
 */
using UnityEngine;
using GarleRex;
using DRAVATRO;

public class Player : ScriptableObject
{
    public enum ePathId
    {
        PATH_ONE = 0,
        PATH_TWO = 1
    }

    private Character                           m_Character;
    private GameplayManager.PlayerInputKey      m_InputKey;

	private PlayerID                            m_Id;

    public Character                            Character { get { return m_Character; } }

    public void Init(int i_PlayerIndex, GameplayManager.PlayerInputKey i_InputKey, Character i_Character)
    {
        m_Id                = (PlayerID)i_PlayerIndex;
        m_InputKey          = i_InputKey;
        m_Character         = i_Character;

        m_Character.Init(m_Id);
    }

    public void GetInput()
    {
        if (m_InputKey())
        {
            m_Character.ButtonTap();
        }
    }

    public void GetTutorialInput()
    {
        // In god mode the tutorial button is pressed on every call, whether or not there is input.
        if (m_InputKey() || DRAVATRO.Singleton<GameplayManager>.Instance.m_GodMode)
        {
            m_Character.PressTutorialButton();
        }
    }

    public void GetDemoInput()
    {
        // Demo play taps with a 0.1% chance per call, so roughly one tap per thousand calls.
        if (UnityEngine.Random.value < 0.001f)
        {
            m_Character.ButtonTap();
        }
    }

    public bool IsInputPressed()
    {
        return m_InputKey();
    }
}
