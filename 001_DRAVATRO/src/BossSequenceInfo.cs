/*
 * Describes one boss sequence as a list of steps, each with a step type, the players involved and
 * a difficulty range.
 */
using System.Collections.Generic;


[System.Serializable]
public class BossSequenceInfo
{
	public enum BossSteps
	{
		Rumble,
		QTE
	}

	[System.Serializable]
	public class SequenceInfo
	{
		public BossSteps m_Step;
		public bool m_Player1;
		public bool m_Player2;
		public bool m_NewDifficulty;
		public float m_MaxDifficultyValue = 0.2f;
		public float m_MinDifficultyValue = 0.2f;
	}

	public List<SequenceInfo> m_SequenceInfos = new List<SequenceInfo>();

	public BossSequenceInfo()
	{
		// The field initializer runs before this body, so the list is never null here and it
		// starts with one default entry.
		if( m_SequenceInfos == null )
		{
			 m_SequenceInfos= new List<SequenceInfo>(1);
		}
		else
		{
			m_SequenceInfos.Add( new SequenceInfo() );
		}
	}
}
