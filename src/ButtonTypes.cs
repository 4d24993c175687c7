/// <summary>
/// Button roles: undefined, previous or next, with NotDefined as the default value.
/// </summary>
public enum ButtonTypes
{
    NotDefined,
    Previous,
    Next
}
