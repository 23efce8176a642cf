/*
 * Picks a random suit combination from the list set in the inspector, then one random suit for
 * each player from that combination, and exposes all three through properties. The properties
 * return null until SetCombination has run. Random.Range with int bounds excludes the maximum, so
 * each index stays in range, but an empty list makes the indexing throw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DRAVATRO;

public class SuitsManager : Singleton<SuitsManager>
{
    [Serializable]
    public class SuitInfo
    {
        public ResourcesAsset m_Material;
        public Mesh m_Mesh;
    }

    [Serializable]
    public class Suits
    {
        public List<SuitInfo> m_PlayerOneSuit;
        public List<SuitInfo> m_PlayerTwoSuit;
    }

    public List<Suits> m_SuitsCombination;

    private Suits m_CurrentCombination;
    public Suits CurrentCombination { get { return m_CurrentCombination; } }

    private SuitInfo m_PlayerOneAsset;
    public SuitInfo PlayerOneSuit { get { return m_PlayerOneAsset; } }

    private SuitInfo m_PlayerTwoAsset;
    public SuitInfo PlayerTwoSuit { get { return m_PlayerTwoAsset; } }
    
    public void SetCombination()
    {
        m_CurrentCombination = m_SuitsCombination[UnityEngine.Random.Range(0, m_SuitsCombination.Count)];

        m_PlayerOneAsset = m_CurrentCombination.m_PlayerOneSuit[UnityEngine.Random.Range(0, m_CurrentCombination.m_PlayerOneSuit.Count)];
        m_PlayerTwoAsset = m_CurrentCombination.m_PlayerTwoSuit[UnityEngine.Random.Range(0, m_CurrentCombination.m_PlayerTwoSuit.Count)];
    }


}
