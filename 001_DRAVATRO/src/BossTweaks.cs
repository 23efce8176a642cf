/*
 * Holds boss tuning values as a ScriptableObject asset: a list of BossTweaksByDifficulty entries,
 * each with separate single-player and multiplayer life, damage and confrontation duration, plus
 * shared QTE payouts, QTE duration and attack delay.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class BossTweaks : ScriptableObject
{
	[System.Serializable]
	public class BossTweaksByDifficulty
	{
		public int    m_BossLifeSingle				= 50;
		public int    m_BossLifeMulti				= 50;
		public float  m_ConfrontationDamageSingle	= 1.0f;
		public float  m_ConfrontationDurationSingle	= 5.0f;
		public float  m_QTEDamageSingle				= 1.0f;
		public float  m_ConfrontationDamageMulti	= 1.0f;
		public float  m_ConfrontationDurationMulti	= 5.0f;
		public float  m_QTEDamageMulti				= 1.0f;
		public float  m_PayoutPerPressQTE			= 1.0f;
		public float  m_PayoutPerPressBeatdown		= 1.0f;
		public float  m_QTEDuration					= .35f;
		public float  m_AttackDelay					= 0.5f;


		/// <summary>
		/// Copies all twelve fields one by one, in a different order from the declarations, so a
		/// newly added field must also be added here or copies will keep its default; a null i_Copy
		/// throws.
		/// </summary>
		public void CopyBossTweaks( BossTweaksByDifficulty i_Copy )
		{
			m_BossLifeSingle				= i_Copy.m_BossLifeSingle;
			m_BossLifeMulti					= i_Copy.m_BossLifeMulti;
			m_ConfrontationDamageSingle		= i_Copy.m_ConfrontationDamageSingle;
			m_ConfrontationDurationSingle	= i_Copy.m_ConfrontationDurationSingle;
			m_QTEDamageSingle				= i_Copy.m_QTEDamageSingle;
			m_ConfrontationDamageMulti		= i_Copy.m_ConfrontationDamageMulti;
			m_ConfrontationDurationMulti	= i_Copy.m_ConfrontationDurationMulti;
			m_QTEDamageMulti				= i_Copy.m_QTEDamageMulti;
			m_PayoutPerPressQTE				= i_Copy.m_PayoutPerPressQTE;
			m_QTEDuration					= i_Copy.m_QTEDuration;
			m_AttackDelay					= i_Copy.m_AttackDelay;
			m_PayoutPerPressBeatdown		= i_Copy.m_PayoutPerPressBeatdown;

		}
	}

	public List<BossTweaksByDifficulty> m_BossTweaks = new List<BossTweaksByDifficulty>();
}
