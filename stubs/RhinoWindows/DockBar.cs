// Stand-in of RhinoWindows (Rhino 7 for Windows) for MitaRex: Rhino can't run here. A dock bar is
// a real WinForms window holding its content control; DockBar.Show(id, ...) shows it and raises
// Shown, whatever its second argument; the user closing the window hides it (it is not disposed)
// and raises Hidden. Bodies are written here from MitaRex's callers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Rhino.PlugIns;

namespace RhinoWindows.Controls
{
    /// <summary>
    /// Where a dock bar docks.
    /// </summary>
    public enum DockBarDockLocation
    {
        Right = 2
    }

    /// <summary>
    /// Where a dock bar may dock.
    /// </summary>
    public enum DockBarDockStyle
    {
        Any = 0
    }

    /// <summary>
    /// Options of a new dock bar.
    /// </summary>
    public class DockBarCreateOptions
    {
        /// <summary>Where the bar docks.</summary>
        public DockBarDockLocation DockLocation { get; set; }
        /// <summary>True to show the bar when created.</summary>
        public bool Visible { get; set; }
        /// <summary>Where the bar may dock.</summary>
        public DockBarDockStyle DockStyle { get; set; }
        /// <summary>Where the floating bar is.</summary>
        public Point FloatPoint { get; set; }
    }

    /// <summary>
    /// A dock bar: here a window holding the content control.
    /// </summary>
    public class DockBar
    {
        private static readonly Dictionary<Guid, DockBar> Bars = new Dictionary<Guid, DockBar>();
        private Control content;
        private Form window;

        /// <summary>Creates a dock bar of a plug-in.</summary>
        public DockBar(PlugIn plugIn, Guid id, string name)
        {
            BarId = id;
            Name = name;
        }

        /// <summary>Id of the bar.</summary>
        public Guid BarId { get; }
        /// <summary>Name of the bar.</summary>
        public string Name { get; }

        /// <summary>Occurs when the bar is shown.</summary>
        public event EventHandler Shown;
        /// <summary>Occurs when the bar is hidden.</summary>
        public event EventHandler Hidden;

        /// <summary>Sets the control the bar holds.</summary>
        protected void SetContentControl(Control control)
        {
            content = control;
        }

        /// <summary>Creates the bar's window; closing it hides it.</summary>
        public bool Create(DockBarCreateOptions options)
        {
            window = new Form { Text = Name, StartPosition = FormStartPosition.Manual, Location = options.FloatPoint, ClientSize = new Size(460, 500) };
            if (content != null)
            {
                content.Dock = DockStyle.Fill;
                window.Controls.Add(content);
            }
            window.FormClosing += Window_FormClosing;
            Bars[BarId] = this;
            if (options.Visible)
            {
                Show(BarId, true);
            }
            return true;
        }

        /// <summary>Shows a bar, whatever the second argument; false when there is no such bar.</summary>
        public static bool Show(Guid barId, bool option)
        {
            if (!Bars.TryGetValue(barId, out DockBar bar))
            {
                return false;
            }
            bar.window.Show();
            Application.DoEvents();
            bar.Shown?.Invoke(bar, EventArgs.Empty);
            return true;
        }

        // The user closing the window hides the bar, as in Rhino; the window is kept for the next Show.
        private void Window_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                window.Hide();
                Hidden?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
