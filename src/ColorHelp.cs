/*
 * Parses HTML color text, adding a leading # if absent; unparsable text gives white, and an empty
 * string throws.
 */
using UnityEngine;

public class ColorHelp
{
    public static Color HexToColor(string hex)
    {
        if (hex[0] != '#')
        {
            hex = "#" + hex; 
        }
        if (ColorUtility.TryParseHtmlString(hex, out var color))
        {
            return color;
        }
        else
        {
            return Color.white;
        }
    }
    public ColorHelp() { }
}
