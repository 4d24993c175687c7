/*
 * Switches the hardware cursor image whenever CurState is assigned, and applies the default image
 * once at Start.
 */
using UnityEngine;
public class CustomCursor : MonoBehaviour
{
    public Texture2D cursorTexture;
    public Texture2D clickTexture;
    public Texture2D forgeTexture;
    public Vector2 hotSpot = Vector2.zero;
    public CursorMode cursorMode = CursorMode.Auto;

    private CustomCursorState curState;
    public CustomCursorState CurState
    {
        get { return curState; }
        set
        {
            curState = value;
            // Default uses the texture's top-left corner as hot spot and Forge uses the configured
            // hotSpot; any other state is stored without changing the cursor.
            if (curState == CustomCursorState.Default)
            {
                Cursor.SetCursor(cursorTexture, Vector2.zero, cursorMode);
            }
            else if (curState == CustomCursorState.Forge)
            {
                Cursor.SetCursor(forgeTexture, hotSpot, cursorMode);
            }
        }
    }
    void Start()
    {
        CurState = CustomCursorState.Default;
    }
    void Update()
    {
    }
}
