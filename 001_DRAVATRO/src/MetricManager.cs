/*
 * Queues gameplay metrics as small dictionaries and posts them to the server in batches through
 * ServerRequestManager. AddMetric builds an entry with time "t", metric id "mid" and argument keys
 * "a<n>", adds it to the unsent list and calls SendMetrics. SendMetrics sends a batch only when
 * forced, or when enough time has passed and enough entries are waiting. Each batch is recorded
 * under an increasing ID that travels as the request's user data. MetricRequestCallback matches
 * the response by that ID and, on success, force-sends the backlog. The one-time-ever ID list is
 * persisted through SaveGameManager's load, save and reset hooks.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using DRAVATRO;
using DRAVATRO.Serialization;


public class MetricManager: Singleton<MetricManager>
{
    public delegate void GameSessionCallback();
    public GameSessionCallback m_BackgroundCallback;
	public GameSessionCallback m_ForegroundCallback; 

    public int m_MinimumCountPerPackage = 3;
    /// <summary>
    /// This is compared after rounding the elapsed time, so with 120 an elapsed 119.6 seconds
    /// rounds to 120 and passes.
    /// </summary>
    public int m_MinimumSecondsBetweenRequest = 120; 
    
	public bool m_Verbose = true;
 
    /// <summary>
    /// Once 100 entries are waiting, AddMetric drops new ones but still returns true.
    /// </summary>
    private const int MAX_UNSENT_COUNT = 100;
    private const int UNSENT_BATCH_SEND = 50;
    
	private List<object>                m_UnsentMetricJSONDataList              = new List<object>(); 
    private List<ValnorexMetricIDs>        m_OneTimePerSessionMetricIDSentList     = new List<ValnorexMetricIDs>();
    private List<ValnorexMetricIDs>        m_OneTimeEverMetricIDSentList           = new List<ValnorexMetricIDs>();
    /// <summary>
    /// Holds batches sent and still awaiting a response, looked up by ID in MetricRequestCallback.
    /// </summary>
    private List<ProcessingMetricInfo>  m_ProcessingMetricList                  = new List<ProcessingMetricInfo>(); 
    private float                       m_LastSentTime                          = 0;
    /// <summary>
    /// Holds the next batch ID; ResetData sets it back to 0.
    /// </summary>
    private int                         m_WaitingMetricIndexCounter             = 0;

    private class ProcessingMetricInfo
    {
        public int m_ProcessingID;
        public object m_MetricJSONData;

        public ProcessingMetricInfo()
        {
            // -1 marks an ID not yet assigned.
            m_ProcessingID = -1;
            m_MetricJSONData = null;
        }
    }

	public int UnsentCount
	{
		get
		{
			return m_UnsentMetricJSONDataList.Count;
		}
	}

	public void ClearUnsentList()
	{
		m_UnsentMetricJSONDataList.Clear();
	}

    #region Loading / Saving Methods

    public override void Awake()
    {
		Singleton<MetricManager>.m_DontDestroyOnLoad = true;
		base.Awake();

	    m_LastSentTime = 0;
    }

    public void Start()
    {
        // Overwrites the 0 from Awake, so the first unforced send can come
        // m_MinimumSecondsBetweenRequest seconds after Start.
        m_LastSentTime = Time.realtimeSinceStartup;
		SaveGameManager.Instance.Register(GetType().ToString(), 
                                          new SaveGame.RegisteredGameData.Load(LoadGame), 
                                          new SaveGame.RegisteredGameData.Save(SaveGame), 
                                          new SaveGame.RegisteredGameData.Reset(ResetData));
    }

    /// <summary>
    /// Batches awaiting a response are forgotten here, so their callbacks find no entry and return.
    /// </summary>
    protected void ResetData()
    {
        m_UnsentMetricJSONDataList  = new List<object>();
        m_OneTimeEverMetricIDSentList    = new List<ValnorexMetricIDs>();
        m_OneTimePerSessionMetricIDSentList = new List<ValnorexMetricIDs>();
        m_ProcessingMetricList           = new List<ProcessingMetricInfo>();
        m_WaitingMetricIndexCounter     = 0; 
    }

    protected void SaveGame(BinaryWriter ao_OutputStream)
    {
        // Only the one-time-ever list is saved, as a count and then each ID by enum name. LoadGame
        // must read it back in that same order.
        var totalCount = m_OneTimeEverMetricIDSentList.Count;
        DravatroSerializer<int>.Write(ao_OutputStream, totalCount);
        
        for( int index = 0; index < totalCount; ++index )
        {
            DravatroSerializer<string>.Write(ao_OutputStream, m_OneTimeEverMetricIDSentList[index].ToString());
        }
    }

    protected void LoadGame(BinaryReader ao_InputStream)
    {
        int totalCount = 0;
        DravatroSerializer<int>.Read(ao_InputStream, ref totalCount);

        m_OneTimeEverMetricIDSentList = new List<ValnorexMetricIDs>();
        for( int index = 0; index < totalCount; ++index )
        {
            string inputValue = string.Empty;
            DravatroSerializer<string>.Read(ao_InputStream, ref inputValue);
            try
            {
                // Names that no longer parse to a ValnorexMetricIDs value are skipped rather than
                // failing the load.
                m_OneTimeEverMetricIDSentList.Add((ValnorexMetricIDs)System.Enum.Parse(typeof(ValnorexMetricIDs), inputValue));
            }
            catch( System.Exception )
            {
            }
            
        }
    }
    #endregion

    public bool AddMetric(ValnorexMetricIDs ao_MetricID, bool i_SinglePlayer, params object[] ao_Arguments)
    {
        // Without a server address the metric is not queued and false is returned.
        if(string.IsNullOrEmpty(ServerRequestManager.Instance.ServerAddress))
        {
            return false;
        }

    	Dictionary<string, object> metricDic = new Dictionary<string, object>();
        // "t" is the whole seconds since startup, truncated.
        int currentTimeSinceStart = (int)Time.realtimeSinceStartup;
    	metricDic.Add("t", currentTimeSinceStart);
    	metricDic.Add("mid", (int)ao_MetricID);
    	
		int argumentCount = 0;
		for(int i = 0 ; i < ao_Arguments.Length ; i++)
		{
            // In single-player mode the keys skip slots: argument indexes 0, 1, 2, 3, 4 give slots
            // 0, 1, 4, 6, 7. Key a6 is never used, so slots from 6 up move one further: the keys
            // are a0, a1, a4, a7, a8.
            if (i_SinglePlayer)
            {
                argumentCount = (i > 2 ? i + 3 : (i > 1 ? i + 2 : i));
            }
            else
            {
                // Here index equals slot, so seven arguments give a0 to a5 and then a7.
                argumentCount = i;
            }

            if (argumentCount >= 6)
            {
                argumentCount++;
            }
            metricDic.Add("a" + argumentCount.ToString(), ao_Arguments[i]);

        }

		if(m_UnsentMetricJSONDataList.Count < MAX_UNSENT_COUNT)
        {
		   m_UnsentMetricJSONDataList.Add(metricDic);
		}

        // Called on every add, but an unforced send still waits for both thresholds.
        SendMetrics();
        return true;
    }
    
    public void SendMetrics(bool ab_ForceSend = false)
    {
        if( m_UnsentMetricJSONDataList.Count <= 0 )
        {
            return;
        }
        
		float timeSinceLastSend = Time.realtimeSinceStartup - m_LastSentTime;

        // A forced send skips both thresholds. With the defaults, an unforced send needs at least
        // 3 entries waiting and about 120 seconds since the last send.
        if( ab_ForceSend || (Mathf.Round(timeSinceLastSend) >= m_MinimumSecondsBetweenRequest && m_UnsentMetricJSONDataList.Count >= m_MinimumCountPerPackage))
        {
            List<object> metricJSONList = new List<object>();

            int count = m_UnsentMetricJSONDataList.Count;
            // For example, with 73 waiting, 50 go now and 23 remain.
            int sendCount = Mathf.Clamp(count, 0, UNSENT_BATCH_SEND);
            for( int index = 0; index < sendCount; ++index )
            {
                // Null entries are left out of the batch but still removed by RemoveRange.
                if (m_UnsentMetricJSONDataList[index] != null)
                {
                    metricJSONList.Add(m_UnsentMetricJSONDataList[index]);
                }
            }
            m_UnsentMetricJSONDataList.RemoveRange(0, sendCount);
            
            if( metricJSONList.Count > 0 )
            {
                ServerRequestManager.Instance.SendRequest(  "metric", 
                                                            metricJSONList, 
                                                            ServerRequestManager.Instance.ServerAddress, 
                                                            MetricRequestCallback, 
                                                            m_WaitingMetricIndexCounter,
                                                            false,
                                                            true,
                                                            true); 

                ProcessingMetricInfo foundProcessingInfo = new ProcessingMetricInfo();
                // The ID stored here is the same counter value that SendRequest received as user
                // data, and the counter then moves on.
                foundProcessingInfo.m_ProcessingID = m_WaitingMetricIndexCounter++;
                foundProcessingInfo.m_MetricJSONData = metricJSONList;
                m_ProcessingMetricList.Add(foundProcessingInfo);
            }

            // The timer restarts even when every entry taken was null and no request went out.
            m_LastSentTime = Time.realtimeSinceStartup;
		}
    }

    public void MetricRequestCallback(int ai_RequestResultCode, Dictionary<string, object> ao_RequestData, object ao_UserData)
    {
        int processingID = (int)ao_UserData;
        ProcessingMetricInfo foundProcessingInfo = null;
        for( int index = 0; index < m_ProcessingMetricList.Count; ++index )
        {
            if( m_ProcessingMetricList[index].m_ProcessingID == processingID )
            {
                foundProcessingInfo = m_ProcessingMetricList[index]; 
                m_ProcessingMetricList.RemoveAt(index);
                break;
            }
        }

        if(foundProcessingInfo == null)
        {
            return;
        }

        // On error only DebugPrint runs, and the removed batch is not put back in the queue.
        if( ai_RequestResultCode == ServerRequestManager.ERROR )
        {
            DebugPrint(foundProcessingInfo.m_MetricJSONData, false, processingID);
        }
        else
        {
            if (m_UnsentMetricJSONDataList.Count > 0)
            {
                // Each successful response forces the next batch, so a backlog drains 50 entries
                // per response.
                SendMetrics(true);
            }
            DebugPrint(foundProcessingInfo.m_MetricJSONData, true, processingID);
        }
    }

    private void DebugPrint(object ao_Metric, bool ab_Success, int ai_ProcessID)
    {
        if (m_Verbose)
        {
            // The casts expect the list of dictionaries with "mid" that AddMetric and SendMetrics
            // build.
            List<object> list = (List<object>)ao_Metric;
            string metrics = "(";
            for (int i = 0; i < list.Count; i++)
            {
                Dictionary<string, object> dict = (Dictionary<string, object>)list[i];
                metrics += " " + (ValnorexMetricIDs)(dict["mid"].ResultToInt());
            }
            metrics += " )";
        }
    }

    void ApplicationGoingToBackground(string ao_Empty)
    {
        if(m_BackgroundCallback != null)
        {
            m_BackgroundCallback();        
        }
    }

    void ApplicationWillEnterForeground(string ao_Empty)
    {
        if(m_ForegroundCallback != null)
        {
            m_ForegroundCallback();        
        }
    }
}
