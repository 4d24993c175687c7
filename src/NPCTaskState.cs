/// <summary>
/// NPC task progress: none, can accept, incomplete, or ready to complete.
/// </summary>
public enum NPCTaskState
{
    None,
    CanAccept,
    Incomplete,
    CanComplete
}
