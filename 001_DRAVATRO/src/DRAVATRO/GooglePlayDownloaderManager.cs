/*
 * Tracks a download's state and progress as a singleton and decides when the launcher scene may be
 * loaded. Progress and state arrive as delimited strings in private handlers that parse them into
 * m_CurrentProgress and m_CurrentState and forward them to m_DownloadProgressCB. Awake marks the
 * download done because IsDownloadRequired returns false, so LoadNextLevel can hook
 * LoadingOperations into LoadingWindow, which loads "ApplicationLauncher" asynchronously.
 */
using UnityEngine;
using System.Collections;
using DRAVATRO;

namespace DRAVATRO
{
	public class GooglePlayDownloaderManager : Singleton <GooglePlayDownloaderManager>
	{   
		/// <summary>
		/// NewState parses these by name, so incoming state text must match a name exactly (or be
		/// its number).
		/// </summary>
		public enum DOWNLOAD_STATE
		{
			UNKNOWN     = 0,
			IDLE        = 1,
			CONNECTING  = 2,
			FETCHING_URL= 3,
			DOWNLOADING = 4,
			PAUSED      = 5,
			COMPLETED   = 6,
			ERROR       = 7,
		};

		public class DownloadProgressInfo
		{
			public float    m_Progress                  = 0.0f;
			public float    m_RemainingTime             = 0.0f;
			public long     m_TotalBytes                = 0;
			public float    m_Speed                     = 0.0f;
			
			public DownloadProgressInfo()
			{
				m_Progress                  = 0.0f;
				m_RemainingTime             = 0.0f;
				m_TotalBytes                = 0;
				m_Speed                     = 0.0f;
			}
		}

		public delegate void DownloadProgressCallback(DOWNLOAD_STATE ao_State, DownloadProgressInfo ao_Progress, string ao_Info);

		private bool                    m_DownloadStarted           = false;
		private bool                    m_DownloadDone              = false;
		private bool                    m_DownloadError             = false;
		private DOWNLOAD_STATE          m_CurrentState              = DOWNLOAD_STATE.UNKNOWN;
		private DownloadProgressInfo    m_CurrentProgress           = new DownloadProgressInfo();
		private DownloadProgressCallback m_DownloadProgressCB;
		private bool                    m_LevelLoaded               = false;
		private bool                    m_OBBMounted                = false;
        private static string			ms_GooglePlayPublicKey		= "[XXX DO NOT EVER MODIFY THIS LINE XXX]";
		private static string			ms_SceneNameToLoad			= "ApplicationLauncher";

		public bool IsDownloadRequired()
		{
			return false;
		}

		public bool StartDownload(DownloadProgressCallback ao_ProgressCallback)
		{
			return false;
		}

		public bool IsDownloading()
		{
			return m_DownloadStarted && !m_DownloadDone;
		}

		public bool IsDownloadPaused()
		{
			return false;
		}

		public void PauseDownload(bool ab_Flag)
		{
		}

		public bool LoadNextLevel()
		{
			// Succeeds at most once, since m_LevelLoaded latches true; it also refuses while the
			// download is unfinished or in error.
			if(!m_LevelLoaded && m_DownloadDone && !m_DownloadError)
			{
				m_LevelLoaded = true;

				// The scene is not loaded here; LoadingOperations is added to the LoadingWindow
				// delegate instead.
				LoadingWindow.m_LoadingOperations += LoadingOperations;

				return true;
			}
			
			return false;
		}

		IEnumerator LoadingOperations()
		{
			yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync( ms_SceneNameToLoad );
		}

		public override void Awake()
		{
			// Set before base.Awake runs, so the base Awake already sees false.
			Singleton<GooglePlayDownloaderManager>.m_DontDestroyOnLoad = false;

			m_LevelLoaded = false;
			m_DownloadDone = false;
			m_DownloadError = false;

			base.Awake();

			if(!IsDownloadRequired())
			{
				m_DownloadDone = true;
			}
		}

		private void DownloadProgress(string ao_Progress)
		{
			// Expects "total;current;remaining;speed": "1000;250;4000;1.5" gives progress 0.25,
			// remaining time 4 and speed 1.5. Fewer than four fields throws, and a total of 0
			// makes progress Infinity or NaN.
			string[]    lastProgress    = ao_Progress.Split(';');
			long        currentSize     = System.Int64.Parse(lastProgress[1]);
			
			m_CurrentProgress.m_TotalBytes = System.Int64.Parse(lastProgress[0]);
			m_CurrentProgress.m_Progress = (float)currentSize / (float)m_CurrentProgress.m_TotalBytes;
			m_CurrentProgress.m_RemainingTime = System.Int64.Parse(lastProgress[2]) / 1000.0f;
			m_CurrentProgress.m_Speed = System.Single.Parse(lastProgress[3]);

			m_DownloadProgressCB(m_CurrentState, m_CurrentProgress, string.Empty);
		}

		private void DownloadFinished(string ao_Empty)
		{
			// Below 0.9 the download is reported as an error through NewState; otherwise nothing
			// happens.
			if(m_CurrentProgress.m_Progress < 0.9f)
			{
				NewState(DOWNLOAD_STATE.ERROR.ToString() + ":OBB data is not ready");
			}
		}

		private void NewState(string ao_NewState)
		{
			m_CurrentState = DOWNLOAD_STATE.UNKNOWN;
			string  downloadAPIMessage = string.Empty;

			// "ERROR:OBB data is not ready" becomes state ERROR with message "OBB data is not
			// ready"; only the first two parts are kept, so text after a second ':' is lost.
			if(ao_NewState.IndexOf(':') != -1)
			{
				string[] downloadAPIMessageArray = ao_NewState.Split(':');
				ao_NewState = downloadAPIMessageArray[0];
				downloadAPIMessage = downloadAPIMessageArray[1];
			}

			m_CurrentState = (DOWNLOAD_STATE)System.Enum.Parse(typeof(DOWNLOAD_STATE), ao_NewState);
			// Any state other than ERROR clears the error flag.
			m_DownloadError = m_CurrentState == DOWNLOAD_STATE.ERROR;

			m_DownloadProgressCB(m_CurrentState, m_CurrentProgress, downloadAPIMessage);
		}

		private void CanLoadLevel(string ao_Empty)
		{
			// Clearing m_DownloadStarted and setting m_DownloadDone makes IsDownloading false and
			// lets LoadNextLevel proceed.
			m_CurrentProgress.m_Progress    = 1.0f;
			m_CurrentProgress.m_RemainingTime   = 0.0f;
			m_CurrentProgress.m_Speed       = 0.0f;
			m_DownloadDone                  = true;
			m_DownloadError                 = false;
			m_DownloadStarted               = false;
			
			m_DownloadProgressCB(DOWNLOAD_STATE.COMPLETED, m_CurrentProgress, string.Empty);
		}
	}
}
