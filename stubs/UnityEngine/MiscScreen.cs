// Stand-in for UnityEngine.Screen and UnityEngine.Resolution (Unity engine, display).
// There is no window: the "screen" is a size that starts at 1920x1080 windowed-fullscreen and that
// SetResolution changes at once. Its resolution list holds only the current size. No DPI, no
// orientation, no safe area.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        private static int s_Width = 1920;
        private static int s_Height = 1080;

        public static int width => s_Width;
        public static int height => s_Height;

        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        /// <summary>The display's modes: only the current size here.</summary>
        public static Resolution[] resolutions => new[] { new Resolution { width = s_Width, height = s_Height } };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            s_Width = width;
            s_Height = height;
            fullScreenMode = fullscreenMode;
        }
    }
}
