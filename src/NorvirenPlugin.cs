/*
 * A plug-in base that stores the constructed plug-in in a static Instance and prints its name and
 * revision to the command line when it loads.
 */
using Rhino;
using Rhino.PlugIns;

namespace MitaRex
{
    public class NorvirenPlugIn : PlugIn
    {
        protected void ShowPlugInVersion()
        {
            RhinoApp.WriteLine(Instance.Name + " Rev. " + Instance.Version);
        }

        public NorvirenPlugIn() 
        {
            Instance = this;
        }

        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {
            ShowPlugInVersion();
            return base.OnLoad(ref errorMessage);
        }

        public static PlugIn Instance { get; private set; }
    }
}
