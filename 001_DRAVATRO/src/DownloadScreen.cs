/*
 * Chooses at start between a download prompt and the loading screen, depending on whether
 * GooglePlayDownloaderManager reports that a download is required. When no download is needed, it
 * goes straight to LoadNextLevel. Otherwise, while no download is running, a new touch starts one
 * and passes DownloadProgress as the callback. That callback shows percent, remaining seconds and
 * state on each report. On COMPLETED it shows the loading screen and loads the next level.
 */
using UnityEngine;
using UnityEngine.UI;

public class DownloadScreen : MonoBehaviour
{

	public GameObject m_LoadingScreen;
	public GameObject m_DownloadScreen;
	public Image m_DownloadSlider;
	public Text m_DownloadLabel;
	public Text m_DownloadStatusLabel;
	
	void Start ()
	{
		if(DRAVATRO.GooglePlayDownloaderManager.Instance.IsDownloadRequired())
		{
			if (m_LoadingScreen != null)
			{
				m_LoadingScreen.SetActive(false);
			}
			
			if (m_DownloadScreen != null)
			{
				m_DownloadScreen.SetActive(true);
			}

			m_DownloadSlider.fillAmount = 0.0f;
			m_DownloadLabel.text = string.Empty;
			m_DownloadStatusLabel.text = "Touch screen to download...";
		}
		else
		{
			if (m_LoadingScreen != null)
			{
				m_LoadingScreen.SetActive(true);
			}
			
			if (m_DownloadScreen != null)
			{
				m_DownloadScreen.SetActive(false);
			}
			
			DRAVATRO.GooglePlayDownloaderManager.Instance.LoadNextLevel();
		}
	}

    void Update ()
	{
		// A touch starts a download only while none is in progress, so touches during a download
		// are ignored.
		if(!DRAVATRO.GooglePlayDownloaderManager.Instance.IsDownloading())
		{
			if(Input.touchCount > 0)
			{
				if(Input.GetTouch(0).phase == TouchPhase.Began)
				{
					DRAVATRO.GooglePlayDownloaderManager.Instance.StartDownload(new DRAVATRO.GooglePlayDownloaderManager.DownloadProgressCallback(DownloadProgress));
				}
			}
		}
	}
	
	void DownloadProgress(DRAVATRO.GooglePlayDownloaderManager.DOWNLOAD_STATE ao_State, DRAVATRO.GooglePlayDownloaderManager.DownloadProgressInfo ao_Progress, string ao_Info)
	{
		if(ao_State == DRAVATRO.GooglePlayDownloaderManager.DOWNLOAD_STATE.COMPLETED)
		{
			if (m_LoadingScreen != null)
			{
				m_LoadingScreen.SetActive(true);
			}
			
			DRAVATRO.GooglePlayDownloaderManager.Instance.LoadNextLevel();
		}
		else
		{
			// Progress is a 0–1 fraction shown as a percentage, e.g. m_Progress 0.4567 with 12.3 s
			// left reads "45.67% (12.30 s)".
			m_DownloadLabel.text = (ao_Progress.m_Progress * 100.0f).ToString("0.00") + "% (" + ao_Progress.m_RemainingTime.ToString("0.00") + " s)";
			m_DownloadSlider.fillAmount = ao_Progress.m_Progress;
			m_DownloadStatusLabel.text = ao_State.ToString();

			// Only the error and paused states append the extra info text after the state name,
			// and only when that text is non-empty.
			if(ao_State == DRAVATRO.GooglePlayDownloaderManager.DOWNLOAD_STATE.ERROR || ao_State == DRAVATRO.GooglePlayDownloaderManager.DOWNLOAD_STATE.PAUSED)
			{
				if(!string.IsNullOrEmpty(ao_Info))
				{
					m_DownloadStatusLabel.text += ": "+ao_Info;
				}
			}
		}
	}
}
