// Stand-in of RhinoWindows (Rhino 7 for Windows) for MitaRex: Rhino can't run here. A dock bar is
// a real WinForms window holding its content control; DockBar.Show(id, true/false) shows or hides
// it and raises Shown or Hidden. Bodies are written here from MitaRex's callers.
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
        Left = 0,
        Top = 1,
        Right = 2,
        Bottom = 3,
        Floating = 4
    }

    /// <summary>
    /// Where a dock bar may dock.
    /// </summary>
    public enum DockBarDockStyle
    {
        Any = 0,
        Left = 1,
        Top = 2,
        Right = 3,
        Bottom = 4,
        Floating = 5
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

        /// <summary>Creates a dock bar of a plug-in.</summary>
        public DockBar(PlugIn plugIn, Guid id, string name)
        {
            PlugIn = plugIn;
            BarId = id;
            Name = name;
        }

        /// <summary>The plug-in of the bar.</summary>
        public PlugIn PlugIn { get; }
        /// <summary>Id of the bar.</summary>
        public Guid BarId { get; }
        /// <summary>Name of the bar.</summary>
        public string Name { get; }
        /// <summary>The window of the bar, once created.</summary>
        public Form Window { get; private set; }

        /// <summary>Occurs when the bar is shown.</summary>
        public event EventHandler Shown;
        /// <summary>Occurs when the bar is hidden.</summary>
        public event EventHandler Hidden;

        /// <summary>Sets the control the bar holds.</summary>
        protected void SetContentControl(Control control)
        {
            content = control;
        }

        /// <summary>Creates the bar's window.</summary>
        public bool Create(DockBarCreateOptions options)
        {
            Window = new Form { Text = Name, StartPosition = FormStartPosition.Manual, Location = options.FloatPoint, ClientSize = new Size(460, 500) };
            if (content != null)
            {
                content.Dock = DockStyle.Fill;
                Window.Controls.Add(content);
            }
            Bars[BarId] = this;
            if (options.Visible)
            {
                Show(BarId, true);
            }
            return true;
        }

        /// <summary>Shows or hides a bar; false when there is no such bar.</summary>
        public static bool Show(Guid barId, bool show)
        {
            if (!Bars.TryGetValue(barId, out DockBar bar))
            {
                return false;
            }
            if (show)
            {
                bar.Window.Show();
                Application.DoEvents();
                bar.Shown?.Invoke(bar, EventArgs.Empty);
            }
            else
            {
                bar.Window.Hide();
                bar.Hidden?.Invoke(bar, EventArgs.Empty);
            }
            return true;
        }
    }
}
