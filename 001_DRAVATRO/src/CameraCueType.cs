/// <summary>
/// Camera cue kinds a tile may spawn. A tile holds the name as a string and loads
/// Resources/Autoscroller/CameraCue/CameraCue{name}; None (or an empty name) loads nothing. Other
/// members are added here with the names of the CameraCue prefabs.
/// </summary>
public enum CameraCueType
{
    None,
    CornerRT,
    CornerLT,
    Leap,
    Land,
    PreBoss,
    Boss,
}
