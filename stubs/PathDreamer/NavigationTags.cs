// Stand-in for PathDreamer.Navigation (a map/navigation plugin): only the NavigationTags enum that the
// scripts name when asking a map for its tagged tile points.
// What it does not do: no navigation, path finding or tile tagging; the tag is a plain enum value.
namespace PathDreamer.Navigation
{
    /// <summary>Tags a map's tag tilemap can carry.</summary>
    public enum NavigationTags
    {
        /// <summary>A spawn (birth) position.</summary>
        BirthPos = 0,
    }
}
