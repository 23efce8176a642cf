/*
 * Collects session scores and jackpot flags in two parallel lists. AddScore keeps them the same
 * length, and NewScores empties both.
 */
using UnityEngine;
using DRAVATRO;
using System.Collections.Generic;

public class MetricDataManager : Singleton<MetricDataManager>
{
    private List<int> m_Scores = new List<int>();
    private List<bool> m_Jackpots = new List<bool>();

    public MetricDataManager()
    {

    }

    public void NewScores()
    {
        m_Scores.Clear();
        m_Jackpots.Clear();

    }

    public void AddScore(int i_Score, bool i_Jackpot)
    {
        m_Scores.Add(i_Score);
        m_Jackpots.Add(i_Jackpot);
    }

    public void AddSessionMetrics()
    {
    }
}
