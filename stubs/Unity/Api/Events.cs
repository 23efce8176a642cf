// Stand-in for UnityEngine.Events.UnityEvent: the calls wired in the data (an object and a method name), run by Invoke.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [System.Serializable]
    public partial class UnityEvent
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        /// <summary>Each wired method is sent to its object, as SendMessage sends it.</summary>
        public void Invoke()
        {
            foreach (PersistentCall l_Call in m_PersistentCalls)
            {
                if (l_Call.m_Target != null)
                {
                    l_Call.m_Target.SendMessage(l_Call.m_MethodName);
                }
            }
        }
    }

    [System.Serializable]
    public partial class PersistentCall
    {
        public GameObject m_Target;
        public string m_MethodName;
    }
}
