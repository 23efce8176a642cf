/*
 * Switches a level-select entry among four looks: current, locked, unlocked and disabled. Each
 * setter writes every element, so the last call alone decides the look. Current and unlocked are
 * clickable and show the level number, but only unlocked shows the stars. Locked shows the lock
 * icon and is not clickable. Disabled also hides the background.
 */
using UnityEngine;
using DRAVATRO_Localization;
using UnityEngine.UI;
using TMPro;

public class LevelPanel : MonoBehaviour
{
    public Button m_Button;
    public Image m_BG;
    public TMP_Text m_Level;
    public Image[] m_Stars;
    public Image m_LockIco;

    public void SetCurrentLevel()
    {
        m_BG.enabled = true;
        m_Button.interactable = true;
        m_Level.enabled = true;

        foreach (Image star in m_Stars)
        {
            star.enabled = false;
        }

        m_LockIco.enabled = false;
    }

    public void SetLockLevel()
    {
        m_BG.enabled = true;
        m_Button.interactable = false;
        m_Level.enabled = false;

        foreach (Image star in m_Stars)
        {
            star.enabled = false;
        }

        m_LockIco.enabled = true;
    }
    public void SetUnlockedLevel()
    {
        m_BG.enabled = true;
        m_Button.interactable = true;
        m_Level.enabled = true;

        foreach (Image star in m_Stars)
        {
            star.enabled = true;
        }

        m_LockIco.enabled = false;
    }
    public void SetDisabledLevel()
    {
        m_BG.enabled = false;
        m_Button.interactable = false;
        m_Level.enabled = false;

        foreach (Image star in m_Stars)
        {
            star.enabled = false;
        }

        m_LockIco.enabled = false;
    }
}
