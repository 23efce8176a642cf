/// <summary>
/// One state of the game flow, a plain object driven by GameplayManager: OnEnter when it becomes
/// the current state, OnExecute once per frame while current, OnExit when replaced.
/// </summary>
public abstract class GameState
{
    public abstract void OnEnter();

    public abstract void OnExecute();

    public abstract void OnExit();
}
