// Stand-in for small engine enums of UnityEngine: KeyCode, SystemLanguage, TextAnchor, CursorMode,
// FullScreenMode, RenderMode, AnimatorUpdateMode. Values only (the KeyCode numbers are Unity's);
// only the entries the game's scripts name (and the Alpha keys reached by KeyCode.Alpha1 + i;
// SystemLanguage.English for Application.systemLanguage on this machine).
namespace UnityEngine
{
    public enum KeyCode
    {
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        A = 97,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        Q = 113,
        R = 114,
        S = 115,
        W = 119,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Menu = 319,
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Portuguese = 28,
        Russian = 30,
        Spanish = 34,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        MiddleLeft = 3,
    }

    public enum CursorMode
    {
        Auto = 0,
    }

    public enum FullScreenMode
    {
        FullScreenWindow = 1,
        Windowed = 3,
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
    }

    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2,
    }
}
