// Stand-in for UnityEngine.Cursor (Unity engine, input/display).
// There is no OS pointer here: the cursor keeps whether it is visible and the texture and hot spot
// last set, and shows nothing.
namespace UnityEngine
{
    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        internal static Texture2D texture { get; private set; }

        internal static Vector2 hotspot { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Cursor.texture = texture;
            Cursor.hotspot = hotspot;
        }
    }
}
