/// <summary>
/// Bag grid slot states: not yet opened, open, or occupied, with UnOpen as default.
/// </summary>
public enum BagGridSlotStatus
{
    UnOpen,
    Open,
    Occupied
}
