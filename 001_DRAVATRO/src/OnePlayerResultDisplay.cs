/*
 * After the base setup, picks the background sprite, character object and screen side from whether
 * GameplayManager has a player one. If player one is absent, player two's sprite and object are
 * used on the other side. Exactly one of the two character objects stays active.
 */
using UnityEngine;

public class OnePlayerResultDisplay : ResultDisplay
{
    [Header("One Player")]
    public UnityEngine.UI.Image m_BG;
    public Sprite m_Bg_PlayerOne;
    public Sprite m_Bg_PlayerTwo;

    public GameObject m_Spiderman_PlayerOne;
    public GameObject m_Spiderman_PlayerTwo;

    /// <summary>
    /// A pivot and anchors at (0, 0.5) pin the background to the middle of the left edge, and (1,
    /// 0.5) to the right edge. Zeroing anchoredPosition afterwards sets it flush against that edge.
    /// </summary>
    private Vector2 m_PosOne = new Vector2(0, 0.5f);
    private Vector2 m_PosTwo = new Vector2(1, 0.5f);

    public override void SetupDisplay()
    {
        base.SetupDisplay();
        
        if (GameplayManager.Instance.GetSpecificPlayer(PlayerID.One) != null)
        {
            m_BG.sprite = m_Bg_PlayerOne;
            m_Spiderman_PlayerTwo.SetActive(false);
            m_Spiderman_PlayerOne.SetActive(true);

            RectTransform rect = m_BG.GetComponent<RectTransform>();
            rect.pivot = m_PosOne;
            rect.anchorMin = m_PosOne;
            rect.anchorMax = m_PosOne;
            rect.anchoredPosition = Vector2.zero;
        }
        else
        {
            m_BG.sprite = m_Bg_PlayerTwo;
            m_Spiderman_PlayerOne.SetActive(false);
            m_Spiderman_PlayerTwo.SetActive(true);

            RectTransform rect = m_BG.GetComponent<RectTransform>();
            rect.pivot = m_PosTwo;
            rect.anchorMin = m_PosTwo;
            rect.anchorMax = m_PosTwo;
            rect.anchoredPosition = Vector2.zero;
        }
    }
}
