/// <summary>
/// Marks the level objects the camera can run into (obstacles, environments). No members.
/// </summary>
public interface ICameraCollidable
{
}
