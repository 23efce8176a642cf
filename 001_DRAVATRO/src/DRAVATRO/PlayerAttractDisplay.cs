using UnityEngine;
using UnityEngine.UI;

namespace DRAVATRO
{
    /// <summary>
    /// One player's panel on the attract screen: the credits held against the game price, the
    /// insert-coin call to action, and the ready mark once the player has a game. It follows the
    /// attract window's hooks.
    /// </summary>
    public class PlayerAttractDisplay : MonoBehaviour
    {
        /// <summary>
        /// Credits held and the price, e.g. "2/4"; empty in free play.
        /// </summary>
        public Text m_CreditsLabel;
        /// <summary>
        /// Shown until the player is ready.
        /// </summary>
        public GameObject m_CallToAction;
        /// <summary>
        /// Shown once the player is ready.
        /// </summary>
        public GameObject m_Ready;

        private PlayerID m_ID;
        private AttractModeWindow m_Window;
        private bool m_IsReady;

        public void Setup(PlayerID i_ID, AttractModeWindow i_Window)
        {
            Unsubscribe();

            m_ID = i_ID;
            m_Window = i_Window;

            if (m_Window != null)
            {
                m_Window.m_OnPlayerReady += OnPlayerReady;
                m_Window.m_OnAllPlayerReady += OnAllPlayerReady;
                m_Window.m_OnPlayerReset += OnPlayerReset;
                m_Window.m_OnUpdateCreditDisplay += OnUpdateCreditDisplay;
            }

            SetReady(false);
            OnUpdateCreditDisplay();
        }

        private void OnDestroy()
        {
            Unsubscribe();
        }

        private void Unsubscribe()
        {
            if (m_Window == null)
            {
                return;
            }

            m_Window.m_OnPlayerReady -= OnPlayerReady;
            m_Window.m_OnAllPlayerReady -= OnAllPlayerReady;
            m_Window.m_OnPlayerReset -= OnPlayerReset;
            m_Window.m_OnUpdateCreditDisplay -= OnUpdateCreditDisplay;
            m_Window = null;
        }

        private void OnPlayerReady(PlayerID i_ID)
        {
            if (i_ID == m_ID)
            {
                SetReady(true);
            }
        }

        /// <summary>
        /// The game starts: the call to action goes away for everyone.
        /// </summary>
        private void OnAllPlayerReady()
        {
            if (m_CallToAction != null)
            {
                m_CallToAction.SetActive(false);
            }
        }

        private void OnPlayerReset()
        {
            SetReady(false);
            OnUpdateCreditDisplay();
        }

        private void OnUpdateCreditDisplay()
        {
            if (m_CreditsLabel == null)
            {
                return;
            }

            int l_Price = Singleton<OperatorMenu>.Instance.CreditsPerGame;
            if (l_Price <= 0)
            {
                m_CreditsLabel.text = string.Empty;
            }
            else
            {
                m_CreditsLabel.text = Singleton<ArcadeManager>.Instance.GetPlayerCoinAmount(m_ID).ToString() + "/" + l_Price.ToString();
            }
        }

        private void SetReady(bool i_IsReady)
        {
            m_IsReady = i_IsReady;

            if (m_Ready != null)
            {
                m_Ready.SetActive(m_IsReady);
            }

            if (m_CallToAction != null)
            {
                m_CallToAction.SetActive(!m_IsReady);
            }
        }
    }
}
