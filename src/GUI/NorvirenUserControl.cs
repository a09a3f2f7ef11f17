using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MitaRex.GUI
{
    /// <summary>
    /// MitaRex UserControl, base WinForms UserControl of the library.
    /// </summary>
    public class NorvirenUserControl : UserControl
    {
        private IContainer components = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public NorvirenUserControl()
        {
            // Creates the component container and font scaling before any derived constructor body
            // runs.
            InitializeComponent();
        }

        /// <summary>
        /// EventHandler of event, is invoked by AfterConstruction.
        /// </summary>
        public event EventHandler AfterConstructionEvent;

        /// <summary>
        /// Nothing in this class calls this; the event fires only when a subclass invokes it.
        /// Overrides must call base or subscribers are skipped.
        /// </summary>
        protected virtual void AfterConstruction()
        {
            AfterConstructionEvent?.Invoke(this, new EventArgs());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // Runs on both dispose paths so the base control still releases its own resources.
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
