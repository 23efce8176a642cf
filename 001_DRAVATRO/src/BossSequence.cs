using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Single sequence, mapped on SequenceInfo, to determine wheter steps are activate or not
/// </summary>
[System.Serializable]
public class BossSequence
{
	public List<BossSequenceInfo> m_BossSequenceInfos = new List<BossSequenceInfo>( 1 );

	public void CopyBossSequence( List<BossSequenceInfo> i_Copy )
	{
		m_BossSequenceInfos.Clear();
		// A new list is built from i_Copy, so later adds or removes on either list leave the other
		// alone; the BossSequenceInfo entries themselves are shared.
		m_BossSequenceInfos = new List<BossSequenceInfo>( i_Copy );
	}
}

/// <summary>
/// Contains informations regarding the difficulty increase
/// </summary>
[System.Serializable]
public class BossSequenceDifficulty : ScriptableObject {
	public List<BossSequence> m_BossSequenceDifficulty = new List<BossSequence>(1);
}
