/// <summary>
/// Ids of the metrics sent to the operator server (MetricManager.AddMetric). No script names one
/// yet. The names are saved as strings (the "sent ever" list), so never rename them.
/// </summary>
public enum ValnorexMetricIDs
{
    NONE = 0,
}
