// Stand-in of RhinoCommon (Rhino 7's API) for MitaRex: Rhino can't run here. Rhino's dialogs on
// the command line: messages are printed, the context menu lists its items and reads the chosen
// one, the save dialog reads the file name, as scripted Rhino does. Bodies are written here from
// MitaRex's callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.UI
{
    /// <summary>
    /// A name in English and in the user's language.
    /// </summary>
    public struct LocalizeStringPair
    {
        /// <summary>Creates a pair.</summary>
        public LocalizeStringPair(string english, string local)
        {
            English = english;
            Local = local;
        }

        /// <summary>The English name.</summary>
        public string English { get; }
        /// <summary>The local name.</summary>
        public string Local { get; }
    }

    /// <summary>
    /// Buttons of a message.
    /// </summary>
    public enum ShowMessageButton
    {
        OK = 0
    }

    /// <summary>
    /// Icons of a message.
    /// </summary>
    public enum ShowMessageIcon
    {
        Error = 16
    }

    /// <summary>
    /// Answers to a message.
    /// </summary>
    public enum ShowMessageResult
    {
        OK = 1
    }

    /// <summary>
    /// Rhino's dialogs.
    /// </summary>
    public static class Dialogs
    {
        /// <summary>Shows a message: printed on the command line.</summary>
        public static ShowMessageResult ShowMessage(string message, string title, ShowMessageButton buttons, ShowMessageIcon icon)
        {
            RhinoApp.WriteLine(title + ": " + message);
            return ShowMessageResult.OK;
        }

        /// <summary>Shows a context menu (empty names are separators; modes 1 and 3 are disabled) and returns the index of the item chosen, -1 when none.</summary>
        public static int ShowContextMenu(IEnumerable<string> items, System.Drawing.Point screenPoint, IEnumerable<int> modes)
        {
            List<string> names = items.ToList();
            List<int> states = (modes ?? Enumerable.Empty<int>()).ToList();
            for (int i = 0; i < names.Count; i++)
            {
                RhinoApp.WriteLine(string.IsNullOrEmpty(names[i]) ? "  ----" : string.Format("  {0}: {1}", i, names[i]));
            }
            if (!int.TryParse(RhinoApp.ReadLine("Menu item"), out int chosen))
            {
                return -1;
            }
            bool enabled = chosen >= 0 && chosen < names.Count && !string.IsNullOrEmpty(names[chosen]) && (chosen >= states.Count || (states[chosen] != 1 && states[chosen] != 3));
            return enabled ? chosen : -1;
        }
    }

    /// <summary>
    /// Rhino's save file dialog: the file name is read from the command line.
    /// </summary>
    public class SaveFileDialog
    {
        /// <summary>Title of the dialog.</summary>
        public string Title { get; set; }
        /// <summary>Default extension.</summary>
        public string DefaultExt { get; set; }
        /// <summary>Filter of the file types.</summary>
        public string Filter { get; set; }
        /// <summary>Folder shown first.</summary>
        public string InitialDirectory { get; set; }
        /// <summary>The file name chosen.</summary>
        public string FileName { get; set; }

        /// <summary>Reads the file name; false for Enter or the end of input.</summary>
        public bool ShowSaveDialog()
        {
            string line = RhinoApp.ReadLine(Title + " (file name)");
            if (string.IsNullOrWhiteSpace(line))
            {
                return false;
            }
            FileName = line.Trim();
            return true;
        }
    }
}
