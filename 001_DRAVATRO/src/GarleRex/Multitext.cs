/*
 * Sends one string to every serialized Unity Text field and keeps it for the getter. When the
 * component wakes, it scales each field to zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GarleRex
{
    public class Multitext : MonoBehaviour
    {
        [SerializeField]
        private Text[] m_Fields;

        private string m_Text;

        // =======================================================================
        public string Text
        {
            // The assignment stores the value in m_Text while the arguments are built, before
            // ForEach runs.
            set { m_Fields.ForEach(SetFieldText, m_Text = value); }

            get { return m_Text; }
        }

        // =======================================================================
        private void Awake()
        {
            for (int i = 0; i < m_Fields.Length; ++i)
            {
                m_Fields[i].transform.localScale = Vector3.zero;
            }
        }

        // =======================================================================
        private void SetFieldText(Text i_Field, string i_Text)
        {
            i_Field.text = i_Text;
        }
    }
}
