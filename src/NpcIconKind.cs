/// <summary>
/// NPC icon kinds, from hidden through interact and exclamation to task-state icons.
/// </summary>
public enum NpcIconKind
{
    Hidden,
    Interact,
    Exclamation,
    Incomplete,
    CanComplete
}
