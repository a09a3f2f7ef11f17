using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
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
            // Drains the keys a previous run left queued: with input emptied, the reads go on
            // until the host answers Cancel, so old keys are not read as these lines.
            while (RhinoGet.GetString(string.Empty, true, ref left) != Result.Cancel)
            {
            }
            // The closing newline ends the last line too.
            Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
            var output = new StringWriter();
            Console.SetOut(output);
            return output;
        }

        /// <summary>Runs a call; a timer on this thread gives each modal window to answer (default: close); returns their messages.</summary>
        public static List<string> Modal(Action call, Action<Form> answer = null)
        {
            var seen = new List<string>();
            var done = new HashSet<Form>();
            Exception error = null;
            // This timer ticks on the message loop a modal window runs, so it can reach windows
            // while call is blocked.
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // done.Add is false for a window already answered; ToList snapshots OpenForms,
                    // which closing changes.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && done.Add(f)).ToList())
                    {
                        // Mono's message box keeps its message in this field.
                        seen.Add(form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) as string ?? form.Text);
                        try
                        {
                            (answer ?? (f => f.Close()))(form);
                        }
                        catch (Exception ex)
                        {
                            // Only the last failure is kept, and rethrown once call returns.
                            error = ex;
                            form.Close();
                        }
                    }
                };
                timer.Start();
                call();
            }
            return error == null ? seen : throw error;
        }
    }
}
