/*
 * Keeps a table of keyboard shortcuts and runs each one's action on the frame its key goes down.
 * The instance is created on demand when the property is first read, and Start then registers F1
 * to print every shortcut with its help text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Handles displaying helpful info when keyboard shortcuts are pressed
// Useful for debugging and testing
public class ShortcutHelper : MonoBehaviour {

    private static ShortcutHelper _instance;
    public static ShortcutHelper instance
    {
        get
        {
            // Creating the component here runs AddComponent, which assigns _instance before Start
            // reads it.
            if (_instance == null)
            {
                GameObject gameObject = new GameObject("ShortcutHelper");
                _instance = gameObject.AddComponent<ShortcutHelper>();
            }
            return _instance;
        }
    }

    private class Shortcut
    {
        public System.Action action;
        public string help;
        public Shortcut(System.Action action, string help)
        {
            this.action = action;
            this.help = help;
        }
    }

    private Dictionary<KeyCode, Shortcut> storedShortcuts = new Dictionary<KeyCode, Shortcut>();
    private KeyCode key;
    private Action action;

    // Called when the scene is loaded.
    private void Start()
    {
        _instance.registerShortcut(KeyCode.F1, printHelp, "Prints this help");
    }

    internal void registerShortcut(KeyCode shortcut, Action action, string help)
    {
        // The indexer replaces any earlier shortcut bound to the same key.
        storedShortcuts[shortcut] = new Shortcut(action, help);
    }

    private void Update()
    {
        // Iterating over a copy lets an action register shortcuts without breaking the enumeration
        // of the dictionary.
        foreach (var item in new List<KeyValuePair<KeyCode, Shortcut>>(storedShortcuts))
        {
            if (Input.GetKeyDown(item.Key))
            {
                item.Value.action();
            }
        }
    }

    private void printHelp()
    {
        string message = String.Empty;
        foreach (var item in storedShortcuts)
        {
            // The key name is left-aligned in a 25-character column, so F1 is followed by 23
            // spaces, a tab and its help text.
            message += (string.Format("\n    {0, -25}\t{1}", item.Key.ToString(), item.Value.help));
        }
        print("Keyboard shortcuts:" + message);

    }
}
