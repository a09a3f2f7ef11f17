using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.PlugIns;
using MitaRex;
using MitaRex.StoneSetting.Sieve;
using S3D_Sieve;

[assembly: Guid("0f5c2e1a-7b3d-4c69-8e2f-1a9d4b6c3e70")]

namespace MitaRexExample
{
    /// <summary>
    /// A plug-in built on MitaRex: a dock bar holding the sieve panel.
    /// </summary>
    public class ExamplePlugIn : NorvirenDockerPlugIn<ctrSieveBase>
    {
        /// <summary>
        /// Id of the plug-in's dock bar.
        /// </summary>
        public override Guid BarId => new Guid("5b0c3a57-2d8e-4f11-9a6e-7c1d2f3e4a5b");
    }

    /// <summary>
    /// Shows the sieve panel with the default sieve and runs the sieve command loop.
    /// </summary>
    public class ExampleSieveCommand : NorvirenDockerCommand<ctrSieveBase>
    {
        protected override int ValidForRhinoVersion()
        {
            return 7;
        }

        protected override string GetEnglishName()
        {
            return "ExampleSieve";
        }

        protected override Result Command(RhinoDoc context)
        {
            var functions = new SieveFunctions(NorvirenFeatures.RhinoDiamondR7) { CurrLayerName = "001 Ring" };
            CurrentForm.Sieve = functions.LoadSieveFile();
            CurrentForm.Table = new SieveTable(functions);
            functions.Start();
            return Result.Success;
        }
    }

    /// <summary>
    /// The host's part: loads the plug-in, then runs each line typed as a command.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            PlugIn.LoadPlugIn(Assembly.GetExecutingAssembly().Location, out Guid _);
            string line = string.Empty;
            while (RhinoGet.GetString("Command", true, ref line) != Result.Cancel)
            {
                RhinoApp.RunScript(line, true);
                line = string.Empty;
            }
        }
    }
}
