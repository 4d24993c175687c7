// Stand-in for the Fungus dialogue/flowchart plugin (Fungus namespace): Flowchart, SayDialog,
// Localization and DialogInput.
// What it does: a Flowchart keeps its string variables (SetStringVariable);
// ExecuteBlock runs nothing, because no authored blocks exist here, and logs one line saying so;
// SayDialog.GetSayDialog returns the active say dialog (found in the scene or made on a new GameObject);
// Localization keeps the active language code.
// What it does not do: no blocks, commands, writers, portraits, menus, localisation tables or
// dialogue input handling; SayDialog.Stop has no writer to stop.
using System.Collections.Generic;
using UnityEngine;

namespace Fungus
{
    /// <summary>A flowchart with no authored blocks: variables only.</summary>
    public class Flowchart : MonoBehaviour
    {
        private readonly Dictionary<string, string> m_StringVariables = new Dictionary<string, string>();

        /// <summary>
        /// Would start the named block. There are no authored blocks here, so nothing runs; the call is
        /// logged and false is returned.
        /// </summary>
        public bool ExecuteBlock(string blockName)
        {
            Debug.Log("Fungus Flowchart '" + name + "': no authored block '" + blockName + "' exists here; nothing was executed.");
            return false;
        }

        /// <summary>Stores a string variable.</summary>
        public void SetStringVariable(string key, string value)
        {
            m_StringVariables[key] = value;
        }
    }

    /// <summary>The dialog that shows character lines.</summary>
    public class SayDialog : MonoBehaviour
    {
        private static SayDialog s_ActiveSayDialog;

        /// <summary>
        /// The active say dialog: the one already in use, else one in the scene, else a new one on a new
        /// GameObject named "SayDialog".
        /// </summary>
        public static SayDialog GetSayDialog()
        {
            if (s_ActiveSayDialog == null)
            {
                SayDialog found = Object.FindObjectOfType<SayDialog>();
                if (found == null)
                {
                    GameObject go = new GameObject("SayDialog");
                    found = go.AddComponent<SayDialog>();
                }
                s_ActiveSayDialog = found;
            }
            return s_ActiveSayDialog;
        }

        /// <summary>Stops writing the current line; no line is ever being written here.</summary>
        public void Stop()
        {
        }
    }

    /// <summary>Keeps the active language of the dialogue text.</summary>
    public class Localization : MonoBehaviour
    {
        [SerializeField]
        private string activeLanguage = "";

        /// <summary>The language code set last ("" until one is set).</summary>
        public string ActiveLanguage => activeLanguage;

        /// <summary>
        /// Sets the active language code. There is no localisation table, so no scene text changes.
        /// </summary>
        public void SetActiveLanguage(string languageName, bool forceUpdateSceneText = false)
        {
            activeLanguage = languageName;
        }
    }

    /// <summary>Dialogue input component (enabled/disabled by scripts; it reads no input here).</summary>
    public class DialogInput : MonoBehaviour
    {
    }
}
