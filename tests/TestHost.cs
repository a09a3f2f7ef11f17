using System;
using System.IO;
using Rhino.Commands;
using Rhino.Input;
using Xunit;

// The stand-in host is one process-wide state (document, command line, key hook): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MitaRex.Tests
{
    /// <summary>
    /// The command line of the stand-in host, as a test types on it.
    /// </summary>
    internal static class TestHost
    {
        /// <summary>
        /// Types lines on the command line (after the keys a previous run left queued); returns what the host prints.
        /// </summary>
        public static StringWriter Type(params string[] lines)
        {
            Console.SetIn(new StringReader(string.Empty));
            string left = null;
            while (RhinoGet.GetString(string.Empty, true, ref left) != Result.Cancel)
            {
            }
            Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
            var output = new StringWriter();
            Console.SetOut(output);
            return output;
        }
    }
}
