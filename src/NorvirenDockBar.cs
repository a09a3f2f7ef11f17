/*
 * A dock bar that hosts one control of type T, created through T's parameterless constructor and
 * captioned with the plug-in's name and version.
 */
using Rhino.PlugIns;
using RhinoWindows.Controls;
using System;
using System.Windows.Forms;

namespace MitaRex
{
    public class NorvirenWinFormsDockBar<T> : DockBar where T : UserControl
    {
        public T CurrentPluingView { get; set; }

        public NorvirenWinFormsDockBar(PlugIn instance, Guid barId) :
            base(instance, barId, instance.Name + " " + instance.Version)
        {
            CurrentPluingView = Activator.CreateInstance<T>();
            SetContentControl(CurrentPluingView);
        }
    }

}
