using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

namespace DRAVATRO
{
    /// <summary>
    /// Sends requests to the operator server: the payload is posted as JSON to
    /// "&lt;address&gt;/&lt;action&gt;" over HTTP, and the callback is called once, on the main
    /// thread (from Update), with SUCCESS or ERROR; the answer's body is not read. An empty
    /// ServerAddress (the default) turns the server off.
    /// </summary>
    public class ServerRequestManager : Singleton<ServerRequestManager>
    {
        public const int SUCCESS = 0;
        public const int ERROR = 1;

        /// <summary>
        /// Result code, data (an empty dictionary: the answer is not read), and the user data given
        /// to SendRequest, unchanged.
        /// </summary>
        public delegate void RequestCallback(int i_ResultCode, Dictionary<string, object> i_Data, object i_UserData);

        [SerializeField]
        private string m_ServerAddress = string.Empty;
        [SerializeField]
        private float m_TimeoutSeconds = 10f;

        private HttpClient m_Client;
        /// <summary>
        /// Results finished on worker threads, waiting to be delivered on the main thread.
        /// </summary>
        private readonly ConcurrentQueue<Action> m_Results = new ConcurrentQueue<Action>();

        /// <summary>
        /// The setting, else the environment variable DRAVATRO_SERVER_ADDRESS; empty turns the
        /// server off.
        /// </summary>
        public string ServerAddress
        {
            get { return string.IsNullOrEmpty(m_ServerAddress) ? System.Environment.GetEnvironmentVariable("DRAVATRO_SERVER_ADDRESS") ?? string.Empty : m_ServerAddress; }
        }

        /// <summary>
        /// Posts i_Payload as JSON to i_Address/i_Action. The three flags are not read.
        /// </summary>
        public void SendRequest(string i_Action, object i_Payload, string i_Address, RequestCallback i_Callback, object i_UserData, bool i_Flag1, bool i_Flag2, bool i_Flag3)
        {
            if (string.IsNullOrEmpty(i_Address))
            {
                Deliver(i_Callback, ERROR, i_UserData);
                return;
            }

            string l_Url = i_Address.TrimEnd('/') + "/" + i_Action;
            string l_Json;
            try
            {
                l_Json = JsonSerializer.Serialize(i_Payload);
            }
            catch (Exception l_Exception)
            {
                Debug.LogWarning("ServerRequestManager: cannot encode the " + i_Action + " request: " + l_Exception.Message);
                Deliver(i_Callback, ERROR, i_UserData);
                return;
            }

            if (m_Client == null)
            {
                m_Client = new HttpClient();
                m_Client.Timeout = TimeSpan.FromSeconds(m_TimeoutSeconds);
            }

            HttpClient l_Client = m_Client;
            Task.Run(async () =>
            {
                int l_Result = ERROR;
                string l_Warning = null;
                try
                {
                    using (StringContent l_Content = new StringContent(l_Json, Encoding.UTF8, "application/json"))
                    using (HttpResponseMessage l_Response = await l_Client.PostAsync(l_Url, l_Content))
                    {
                        if (l_Response.IsSuccessStatusCode)
                        {
                            l_Result = SUCCESS;
                        }
                    }
                }
                catch (Exception l_Exception)
                {
                    l_Warning = "ServerRequestManager: " + l_Url + " failed: " + l_Exception.Message;
                }

                Deliver(i_Callback, l_Result, i_UserData, l_Warning);
            });
        }

        private void Update()
        {
            Action l_Result;
            while (m_Results.TryDequeue(out l_Result))
            {
                l_Result();
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            if (m_Client != null)
            {
                m_Client.Dispose();
                m_Client = null;
            }
        }

        /// <summary>
        /// Queues the callback (and the warning, if any) for the main thread.
        /// </summary>
        private void Deliver(RequestCallback i_Callback, int i_Result, object i_UserData, string i_Warning = null)
        {
            m_Results.Enqueue(() =>
            {
                if (i_Warning != null)
                {
                    Debug.LogWarning(i_Warning);
                }

                if (i_Callback != null)
                {
                    i_Callback(i_Result, new Dictionary<string, object>(), i_UserData);
                }
            });
        }
    }
}
