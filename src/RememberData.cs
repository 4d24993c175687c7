/// <summary>
/// Pairs a remembered entry's id with its quality type, with no behavior of its own.
/// </summary>
public class RememberData
{
    public int rememberId;
    public QualityType qualityType;
}
