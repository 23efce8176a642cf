// Stand-in for UnityEngine.Animator, AnimatorStateInfo, AnimatorControllerParameterType and RuntimeAnimatorController (a controller is a RuntimeAnimatorController asset: m_DefaultState, m_Layers, m_States; file format in Engine/Resources.cs).
#pragma warning disable CS0649 // serialized fields are set by the Resources loader
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9,
    }

    public partial struct AnimatorStateInfo
    {
        internal int m_FullPathHash;
        internal int m_ShortNameHash;
        internal float m_NormalizedTime;
        internal float m_Length;
        internal bool m_Loop;

        /// <summary>Hash of "Layer.State"; 0 when there is no state.</summary>
        public int fullPathHash => m_FullPathHash;
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public bool loop => m_Loop;

        public bool IsName(string name)
        {
            int l_Hash = Animator.StringToHash(name);
            return m_FullPathHash != 0 && (l_Hash == m_FullPathHash || l_Hash == m_ShortNameHash);
        }
    }

    /// <summary>
    /// Controller asset: states entered by trigger or by name, each with a length, a next state ("" = stays and loops)
    /// and animation events.
    /// </summary>
    public partial class RuntimeAnimatorController : Object
    {
        [Serializable]
        internal partial class AnimEventData
        {
            public float m_Time;
            public string m_Function = "";
            public string m_Argument = "";
        }

        [Serializable]
        internal partial class StateData
        {
            public string m_Name = "";
            public int m_Layer;
            public string m_Trigger = "";
            public float m_Length;
            public string m_Next = "";
            public List<AnimEventData> m_Events = new List<AnimEventData>();
        }

        [SerializeField] internal string m_DefaultState = "";
        [SerializeField] internal List<string> m_Layers = new List<string>();
        [SerializeField] internal List<StateData> m_States = new List<StateData>();
    }

    public partial class Animator : Behaviour
    {
        private sealed class LayerPlay
        {
            public RuntimeAnimatorController.StateData m_State;
            public float m_Time;
            public bool m_Fresh;
        }

        [SerializeField] private RuntimeAnimatorController m_Controller;
        [NonSerialized] private RuntimeAnimatorController m_BuiltFor;
        [NonSerialized] private bool m_Built;
        [NonSerialized] private LayerPlay[] m_Play = new LayerPlay[0];
        [NonSerialized] private Dictionary<int, float> m_Weights = new Dictionary<int, float>();
        [NonSerialized] private Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        [NonSerialized] private Dictionary<string, int> m_Ints = new Dictionary<string, int>();
        [NonSerialized] private Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        [NonSerialized] private List<string> m_Triggers = new List<string>();
        private float m_Speed = 1f;

        public float speed
        {
            get { return m_Speed; }
            set { m_Speed = value; }
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                Build();
            }
        }

        public static int StringToHash(string name)
        {
            uint l_Crc = 0xFFFFFFFFu;
            foreach (byte l_Byte in Encoding.UTF8.GetBytes(name ?? ""))
            {
                l_Crc ^= l_Byte;
                for (int i = 0; i < 8; i++)
                {
                    l_Crc = (l_Crc & 1u) != 0 ? (l_Crc >> 1) ^ 0xEDB88320u : l_Crc >> 1;
                }
            }
            return unchecked((int)~l_Crc);
        }

        public void SetTrigger(string name)
        {
            if (!m_Triggers.Contains(name))
            {
                m_Triggers.Add(name);
            }
        }

        public void ResetTrigger(string name) => m_Triggers.Remove(name);
        /// <summary>
        /// Parameter values are only stored here and nothing reads them, whereas in Unity they
        /// drive transition conditions and an unknown parameter name logs a warning.
        /// </summary>
        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public void SetInteger(string name, int value) => m_Ints[name] = value;
        public void SetBool(string name, bool value) => m_Bools[name] = value;

        public int GetLayerIndex(string layerName)
        {
            return m_Controller != null && m_Controller.m_Layers != null ? m_Controller.m_Layers.IndexOf(layerName) : -1;
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            if (layerIndex >= 0)
            {
                // The weight is only stored here and does not blend anything, unlike Unity, where
                // layer weight scales how much the layer's motion counts.
                m_Weights[layerIndex] = weight;
            }
        }

        /// <summary>Enters the state at once; the name is "State" or "Layer.State"; layer -1 = any layer.</summary>
        public void Play(string stateName, int layer = -1)
        {
            EnsureBuilt();
            // A name that matches no state leaves every layer as it was, without any message,
            // whereas Unity logs a warning that the state could not be found.
            foreach (RuntimeAnimatorController.StateData l_State in States())
            {
                if ((layer < 0 || l_State.m_Layer == layer)
                    && (l_State.m_Name == stateName || LayerName(l_State.m_Layer) + "." + l_State.m_Name == stateName))
                {
                    Enter(l_State);
                    return;
                }
            }
        }

        /// <summary>True when the layer has a state whose full-path hash ("Layer.State") or name hash is stateID.</summary>
        public bool HasState(int layerIndex, int stateID)
        {
            foreach (RuntimeAnimatorController.StateData l_State in States())
            {
                if (l_State.m_Layer == layerIndex && (StringToHash(LayerName(layerIndex) + "." + l_State.m_Name) == stateID
                                                     || StringToHash(l_State.m_Name) == stateID))
                {
                    return true;
                }
            }
            return false;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            EnsureBuilt();
            AnimatorStateInfo l_Info = new AnimatorStateInfo();
            if (layerIndex >= 0 && layerIndex < m_Play.Length && m_Play[layerIndex].m_State != null)
            {
                LayerPlay l_Play = m_Play[layerIndex];
                float l_Length = l_Play.m_State.m_Length;
                l_Info.m_FullPathHash = StringToHash(LayerName(layerIndex) + "." + l_Play.m_State.m_Name);
                l_Info.m_ShortNameHash = StringToHash(l_Play.m_State.m_Name);
                l_Info.m_Length = l_Length;
                l_Info.m_NormalizedTime = l_Length > 0f ? l_Play.m_Time / l_Length : (l_Play.m_Time > 0f ? 1f : 0f);
                l_Info.m_Loop = string.IsNullOrEmpty(l_Play.m_State.m_Next);
            }
            return l_Info;
        }

        /// <summary>State changes are instant, so there is never a next state (hash 0).</summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo();

        private void OnEnable()
        {
            Build();
        }

        private void Update()
        {
            EnsureBuilt();
            for (int i = 0; i < m_Triggers.Count; i++)
            {
                bool l_Used = false;
                foreach (RuntimeAnimatorController.StateData l_State in States())
                {
                    if (!string.IsNullOrEmpty(l_State.m_Trigger) && l_State.m_Trigger == m_Triggers[i])
                    {
                        Enter(l_State);
                        l_Used = true;
                    }
                }
                if (l_Used)
                {
                    m_Triggers.RemoveAt(i--);
                }
            }
            // The Animator here has no update mode setting, so time always advances by
            // Time.deltaTime times speed in Update, unlike Unity, which can also run on unscaled
            // time or the physics step.
            float l_Delta = Time.deltaTime * m_Speed;
            for (int i = 0; i < m_Play.Length; i++)
            {
                Advance(m_Play[i], l_Delta);
            }
        }

        private IEnumerable<RuntimeAnimatorController.StateData> States()
        {
            if (m_Controller != null && m_Controller.m_States != null)
            {
                foreach (RuntimeAnimatorController.StateData l_State in m_Controller.m_States)
                {
                    if (l_State != null)
                    {
                        yield return l_State;
                    }
                }
            }
        }

        private string LayerName(int layer)
        {
            if (m_Controller != null && m_Controller.m_Layers != null && layer < m_Controller.m_Layers.Count)
            {
                return m_Controller.m_Layers[layer];
            }
            return layer == 0 ? "Base Layer" : "Layer " + layer;
        }

        private void EnsureBuilt()
        {
            if (!m_Built || !ReferenceEquals(m_BuiltFor, m_Controller))
            {
                Build();
            }
        }

        /// <summary>Sets every layer back to no state, then enters the default state.</summary>
        private void Build()
        {
            m_Built = true;
            m_BuiltFor = m_Controller;
            int l_Count = m_Controller != null && m_Controller.m_Layers != null ? m_Controller.m_Layers.Count : 0;
            foreach (RuntimeAnimatorController.StateData l_State in States())
            {
                l_Count = Math.Max(l_Count, l_State.m_Layer + 1);
            }
            m_Play = new LayerPlay[l_Count];
            for (int i = 0; i < l_Count; i++)
            {
                m_Play[i] = new LayerPlay();
            }
            if (m_Controller != null && !string.IsNullOrEmpty(m_Controller.m_DefaultState))
            {
                Play(m_Controller.m_DefaultState);
            }
        }

        private void Enter(RuntimeAnimatorController.StateData i_State)
        {
            if (i_State.m_Layer >= 0 && i_State.m_Layer < m_Play.Length)
            {
                LayerPlay l_Play = m_Play[i_State.m_Layer];
                l_Play.m_State = i_State;
                l_Play.m_Time = 0f;
                l_Play.m_Fresh = true;
            }
        }

        private void Advance(LayerPlay i_Play, float i_Delta)
        {
            for (int l_Guard = 0; i_Play.m_State != null && l_Guard < 32; l_Guard++)
            {
                RuntimeAnimatorController.StateData l_State = i_Play.m_State;
                float l_From = i_Play.m_Time;
                float l_To = l_From + i_Delta;
                bool l_Fresh = i_Play.m_Fresh;
                i_Play.m_Fresh = false;
                if (string.IsNullOrEmpty(l_State.m_Next) || l_To < l_State.m_Length)
                {
                    i_Play.m_Time = l_To;
                    FireEvents(l_State, l_From, l_To, l_Fresh, string.IsNullOrEmpty(l_State.m_Next));
                    return;
                }
                // When the state's time runs out, the layer jumps straight to m_Next with no
                // blending, unlike Unity, whose transitions have durations and conditions.
                i_Play.m_Time = l_State.m_Length;
                FireEvents(l_State, l_From, l_State.m_Length, l_Fresh, false);
                if (i_Play.m_State != l_State)
                {
                    return;
                }
                i_Delta = l_To - l_State.m_Length;
                RuntimeAnimatorController.StateData l_Next = null;
                foreach (RuntimeAnimatorController.StateData l_Candidate in States())
                {
                    if (l_Candidate.m_Layer == l_State.m_Layer && l_Candidate.m_Name == l_State.m_Next)
                    {
                        l_Next = l_Candidate;
                        break;
                    }
                }
                if (l_Next == null)
                {
                    return;
                }
                Enter(l_Next);
            }
        }

        /// <summary>Fires each event whose time lies in (from, to] ([from, to] on entering), once per pass when looping.</summary>
        private void FireEvents(RuntimeAnimatorController.StateData i_State, float i_From, float i_To, bool i_Fresh, bool i_Loop)
        {
            if (i_State.m_Events == null)
            {
                return;
            }
            float l_Length = i_State.m_Length;
            foreach (RuntimeAnimatorController.AnimEventData l_Event in i_State.m_Events.ToArray())
            {
                int l_First = i_Loop && l_Length > 0f ? (int)Math.Floor(i_From / l_Length) : 0;
                int l_Last = i_Loop && l_Length > 0f ? (int)Math.Floor(i_To / l_Length) : 0;
                for (int n = l_First; n <= l_Last; n++)
                {
                    float l_Time = n * l_Length + l_Event.m_Time;
                    if ((l_Time > i_From || (i_Fresh && l_Time >= i_From)) && l_Time <= i_To)
                    {
                        SendEvent(l_Event.m_Function, l_Event.m_Argument);
                    }
                }
            }
        }

        /// <summary>Like SendMessage: every script on this GameObject with the method gets it, the argument converted to its parameter type.</summary>
        private void SendEvent(string i_Function, string i_Argument)
        {
            if (string.IsNullOrEmpty(i_Function) || this == null)
            {
                return;
            }
            foreach (MonoBehaviour l_Script in gameObject.GetComponents<MonoBehaviour>())
            {
                MethodInfo l_Method = FindMethod(l_Script.GetType(), i_Function);
                // A script that lacks the method is skipped without any message, whereas Unity
                // logs an error when an animation event has no receiver.
                if (l_Method == null)
                {
                    continue;
                }
                ParameterInfo[] l_Params = l_Method.GetParameters();
                // Only the first parameter is filled, converted from the single string argument,
                // whereas Unity's AnimationEvent carries separate float, int, string and object
                // parameters and can also pass the event itself.
                object[] l_Args = l_Params.Length == 0 ? null : new[] { ConvertArgument(i_Argument, l_Params[0].ParameterType) };
                l_Method.Invoke(l_Script, l_Args);
            }
        }

        private static MethodInfo FindMethod(Type i_Type, string i_Name)
        {
            for (Type l_Type = i_Type; l_Type != null && l_Type != typeof(MonoBehaviour); l_Type = l_Type.BaseType)
            {
                foreach (MethodInfo l_Method in l_Type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (l_Method.Name == i_Name && l_Method.GetParameters().Length <= 1)
                    {
                        return l_Method;
                    }
                }
            }
            return null;
        }

        private static object ConvertArgument(string i_Argument, Type i_Type)
        {
            if (i_Type == typeof(string))
            {
                return i_Argument ?? "";
            }
            if (string.IsNullOrEmpty(i_Argument))
            {
                return i_Type.IsValueType ? Activator.CreateInstance(i_Type) : null;
            }
            if (i_Type.IsEnum)
            {
                return Enum.Parse(i_Type, i_Argument, true);
            }
            return Convert.ChangeType(i_Argument, i_Type, CultureInfo.InvariantCulture);
        }
    }
}
