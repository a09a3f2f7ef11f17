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
            while (RhinoGet.GetString(string.Empty, true, ref left) != Result.Cancel)
            {
            }
            Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
            var output = new StringWriter();
            Console.SetOut(output);
            return output;
        }

        /// <summary>
        /// Runs an action that opens modal message boxes; closes each one and returns their texts.
        /// </summary>
        public static List<string> ClosingMessageBoxes(Action action)
        {
            var texts = new List<string>();
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        texts.Add(field?.GetValue(form) as string ?? form.Text);
                        form.Close();
                    }
                };
                timer.Start();
                action();
            }
            return texts;
        }
    }
}
