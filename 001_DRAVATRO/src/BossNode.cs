using UnityEngine;
using System.Collections;

public class BossNode : MonoBehaviour {

	/// <summary>
	/// Reference to the scenedependant image component
	/// </summary>
	[HideInInspector]
	public UnityEngine.UI.Image	m_NodeImage;

	/// <summary>
	/// Reference to the scenedependant text component, for DEBUG
	/// </summary>
	[HideInInspector]
	public UnityEngine.UI.Text	m_NodeText;

	/// <summary>
	/// Reference to the coroutine responsible of beating
	/// </summary>
	Coroutine m_NodeFeedback;

	# region MonoBehaviour

	/// <summary>
	/// Awakes the node.
	/// </summary>
	private void Awake()
	{
		// Get image component
		m_NodeImage = GetComponent<UnityEngine.UI.Image>();
		
		// For bebugging purpose, we display the index as a text
		m_NodeText = GetComponentInChildren<UnityEngine.UI.Text>();
		
		m_NodeText.gameObject.SetActive(false);
	}

	# endregion


	/// <summary>
	/// Starts the node feedback.
	/// </summary>
	/// <param name="i_Interval">I interval.</param>
	public void StartNodeFeedback( float i_Interval )
	{
		// Only one beat coroutine runs at a time; calling again while beating is ignored, so a new
		// interval applies only after StopNodeFeedback.
		if( m_NodeFeedback == null )
		{
			m_NodeFeedback = StartCoroutine( NodeFeedback( i_Interval ) );	
		}
	}

	/// <summary>
	/// Stops the node feedback.
	/// </summary>
	public void StopNodeFeedback()
	{
		if( m_NodeFeedback != null )
		{
			// Stopping puts back the idle blue color so the node never stays green after a beat is
			// cut short.
			if( gameObject != null )
			{
				m_NodeImage.color = Color.blue;
			}

			StopCoroutine( m_NodeFeedback );
			m_NodeFeedback = null;
		}
	}

	/// <summary>
	/// Nodes the feedback.
	/// </summary>
	/// <returns>The feedback.</returns>
	/// <param name="i_Interval">I interval.</param>
	public IEnumerator NodeFeedback( float i_Interval )
	{
		// One WaitForSeconds is reused for every wait; a full green then blue cycle takes twice
		// i_Interval, e.g. 0.5 gives one beat per second.
		WaitForSeconds wfs = new WaitForSeconds( i_Interval );

		while( gameObject!= null )
		{
			yield return wfs;
			
			if( gameObject != null ) { m_NodeImage.color = Color.green; }
			
			yield return wfs;

			if( gameObject != null ) { m_NodeImage.color = Color.blue; }
		}

		yield return null;
	}
}
