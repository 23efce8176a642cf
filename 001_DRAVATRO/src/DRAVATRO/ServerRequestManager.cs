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
    /// thread (from Update), with SUCCESS and the decoded JSON answer, or ERROR. An empty
    /// ServerAddress (the default) turns the server off.
    /// </summary>
    public class ServerRequestManager : Singleton<ServerRequestManager>
    {
        public const int SUCCESS = 0;
        public const int ERROR = 1;

        /// <summary>
        /// Result code, decoded answer (an empty dictionary when there is none), and the user data
        /// given to SendRequest, unchanged.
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
        /// Posts i_Payload as JSON to i_Address/i_Action. The three flags are kept for the call
        /// shape: what they asked of the original request queue is not known from the callers.
        /// </summary>
        public void SendRequest(string i_Action, object i_Payload, string i_Address, RequestCallback i_Callback, object i_UserData, bool i_Flag1, bool i_Flag2, bool i_Flag3)
        {
            if (string.IsNullOrEmpty(i_Address))
            {
                Deliver(i_Callback, ERROR, null, i_UserData);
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
                Deliver(i_Callback, ERROR, null, i_UserData);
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
                Dictionary<string, object> l_Data = null;
                string l_Warning = null;
                try
                {
                    using (StringContent l_Content = new StringContent(l_Json, Encoding.UTF8, "application/json"))
                    using (HttpResponseMessage l_Response = await l_Client.PostAsync(l_Url, l_Content))
                    {
                        string l_Body = await l_Response.Content.ReadAsStringAsync();
                        l_Data = Decode(l_Body);
                        if (l_Response.IsSuccessStatusCode && l_Data != null)
                        {
                            l_Result = SUCCESS;
                        }
                    }
                }
                catch (Exception l_Exception)
                {
                    l_Warning = "ServerRequestManager: " + l_Url + " failed: " + l_Exception.Message;
                }

                Deliver(i_Callback, l_Result, l_Data, i_UserData, l_Warning);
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
        private void Deliver(RequestCallback i_Callback, int i_Result, Dictionary<string, object> i_Data, object i_UserData, string i_Warning = null)
        {
            Dictionary<string, object> l_Data = i_Data ?? new Dictionary<string, object>();
            m_Results.Enqueue(() =>
            {
                if (i_Warning != null)
                {
                    Debug.LogWarning(i_Warning);
                }

                if (i_Callback != null)
                {
                    i_Callback(i_Result, l_Data, i_UserData);
                }
            });
        }

        /// <summary>
        /// The answer as a dictionary (objects as Dictionary&lt;string, object&gt;, arrays as
        /// List&lt;object&gt;, whole numbers as long, others as double); an empty answer gives an
        /// empty dictionary, anything that is not a JSON object gives null.
        /// </summary>
        private static Dictionary<string, object> Decode(string i_Body)
        {
            if (string.IsNullOrWhiteSpace(i_Body))
            {
                return new Dictionary<string, object>();
            }

            try
            {
                using (JsonDocument l_Document = JsonDocument.Parse(i_Body))
                {
                    return ToObject(l_Document.RootElement) as Dictionary<string, object>;
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object ToObject(JsonElement i_Element)
        {
            switch (i_Element.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> l_Object = new Dictionary<string, object>();
                    foreach (JsonProperty l_Property in i_Element.EnumerateObject())
                    {
                        l_Object[l_Property.Name] = ToObject(l_Property.Value);
                    }
                    return l_Object;
                case JsonValueKind.Array:
                    List<object> l_Array = new List<object>();
                    foreach (JsonElement l_Item in i_Element.EnumerateArray())
                    {
                        l_Array.Add(ToObject(l_Item));
                    }
                    return l_Array;
                case JsonValueKind.String:
                    return i_Element.GetString();
                case JsonValueKind.Number:
                    long l_Long;
                    if (i_Element.TryGetInt64(out l_Long))
                    {
                        return l_Long;
                    }
                    return i_Element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
