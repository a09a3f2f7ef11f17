/*
 * Drives plug-in hosting, the Rhino version check, the licence gate, the sieve command loop and
 * the sieve context menu through a running Rhino host. LoadTestPlugIn loads TestPlugIn, its panel
 * and the three commands from this assembly once per process, and they report back through static
 * fields that each test resets before it acts. Input is queued with TestHost.Type, whose returned
 * StringWriter collects what the host prints. One test starts a second process of the same host
 * executable to load the example plug-in there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MitaRex.GUI;
using MitaRex.StoneSetting.Sieve;
using MitaRexExample;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using S3D_Sieve;
using Xunit;

namespace MitaRex.Tests
{
    /// <summary>
    /// The panel of the test plug-in.
    /// </summary>
    public class TestPanel : NorvirenUserControl
    {
    }

    /// <summary>
    /// The test plug-in: it records when its bar is shown or hidden.
    /// </summary>
    public class TestPlugIn : NorvirenDockerPlugIn<TestPanel>
    {
        /// <summary>
        /// Static, so entries persist across tests; a test clears it before checking the order of
        /// shows and hides.
        /// </summary>
        public static readonly List<string> Events = new List<string>();

        public override Guid BarId => new Guid("3c1f7e22-95a4-4d0b-b8f6-2e7a1c9d5f13");

        protected override void OnFormShown(TestPanel form)
        {
            // Records whether a form was passed, so "shown True" means the panel instance arrived.
            Events.Add("shown " + (form != null));
        }

        protected override void OnFormHide(TestPanel form)
        {
            Events.Add("hidden " + (form != null));
        }
    }

    /// <summary>
    /// A docker command of the test plug-in: it records the panel it reaches.
    /// </summary>
    public class TestPanelCommand : NorvirenDockerCommand<TestPanel>
    {
        /// <summary>
        /// Set by each run; a test compares it across runs to see whether the panel is reused.
        /// </summary>
        public static TestPanel Reached;

        /// <summary>
        /// Valid for 7, and it runs in this host; OldRhinoCommand below gives 6 and is cancelled.
        /// </summary>
        protected override int ValidForRhinoVersion() => 7;
        protected override string GetEnglishName() => "TestPanelCommand";

        protected override Result Command(RhinoDoc context)
        {
            // CurrentForm is the docked panel at the time the command runs.
            Reached = CurrentForm;
            return Result.Success;
        }
    }

    /// <summary>
    /// A command made for another Rhino version.
    /// </summary>
    public class OldRhinoCommand : NorvirenCommand
    {
        public static bool Ran;

        protected override int ValidForRhinoVersion() => 6;
        protected override string GetEnglishName() => "OldRhinoCommand";

        protected override Result Command(RhinoDoc context)
        {
            // Set only if the command body runs; the tests expect it to stay false.
            Ran = true;
            return Result.Success;
        }
    }

    /// <summary>
    /// A command that stops the running sieve loop.
    /// </summary>
    public class StopSieveCommand : NorvirenCommand
    {
        /// <summary>
        /// Assigned by the test before the loop starts, and stopped from inside the loop when
        /// "StopSieve" is typed.
        /// </summary>
        public static SieveFunctions Loop;

        protected override int ValidForRhinoVersion() => 7;
        protected override string GetEnglishName() => "StopSieve";

        protected override Result Command(RhinoDoc context)
        {
            Loop.Stop();
            return Result.Success;
        }
    }

    public class HostTests
    {
        public HostTests()
        {
            NorvirenBase.Init52();
        }

        /// <summary>
        /// Null until the first load; after that every test reuses the printed text without loading
        /// again.
        /// </summary>
        private static string loadOutput;

        // Loads the test plug-in once, as the host does; returns what the load printed.
        private static string LoadTestPlugIn()
        {
            if (loadOutput == null)
            {
                // Called with no lines, so only the printed output is captured, for the load
                // below.
                StringWriter output = TestHost.Type();
                PlugIn.LoadPlugIn(typeof(TestPlugIn).Assembly.Location, out Guid _);
                loadOutput = output.ToString();
            }
            return loadOutput;
        }

        [Fact]
        public void DockerPlugInLoadsShowsItsBarAndItsCommandReachesThePanel()
        {
            string loaded = LoadTestPlugIn();
            // Earlier tests may already have shown the bar, so old events are dropped first.
            TestPlugIn.Events.Clear();

            Assert.True(RhinoApp.RunScript("TestPanelCommand", false));

            TestPanel panel = TestPanelCommand.Reached;
            Assert.NotNull(panel);
            Assert.True(panel.Visible);
            Assert.Equal(new[] { "shown True" }, TestPlugIn.Events);
            // Closing the form that hosts the panel hides it and fires OnFormHide with the panel.
            panel.FindForm().Close();
            Assert.Equal(new[] { "shown True", "hidden True" }, TestPlugIn.Events);
            Assert.False(panel.Visible);
            Assert.True(RhinoApp.RunScript("TestPanelCommand", false));
            // A second run shows the same panel instance again rather than building a new one.
            Assert.Same(panel, TestPanelCommand.Reached);
            Assert.True(panel.Visible);
            Assert.Equal(new[] { "shown True", "hidden True", "shown True" }, TestPlugIn.Events);
            // The load printout names the assembly and its version after "Rev. ".
            Assert.Contains("MitaRex.Tests Rev. " + typeof(TestPlugIn).Assembly.GetName().Version, loaded);
        }

        [Fact]
        public void CommandForAnotherRhinoVersionIsCancelledWithTheMessage()
        {
            LoadTestPlugIn();
            OldRhinoCommand.Ran = false;

            // Modal returns the texts of the message boxes shown while the script runs.
            List<string> messages = TestHost.Modal(() => RhinoApp.RunScript("OldRhinoCommand", false));

            Assert.False(OldRhinoCommand.Ran);
            Assert.Contains(messages, m => m.Contains("This version is ONLY for Rhino 6"));
        }

        [Fact]
        public void LicensedExampleFillsItsPanelWithTheDefaultSieveAndRunsTheLoop()
        {
            // The empty line is the Enter that ends the sieve loop the command starts.
            StringWriter output = TestHost.Type(string.Empty);
            PlugIn.LoadPlugIn(typeof(ExamplePlugIn).Assembly.Location, out Guid id);

            Assert.True(RhinoApp.RunScript("ExampleSieve", false));

            ctrSieveBase panel = ((ExamplePlugIn)PlugIn.Find(id)).CurrentBarInstance.CurrentPluingView;
            Assert.True(panel.Visible);
            // The default sieve has a key of 3.0 as a decimal.
            Assert.Contains(3.0m, panel.Sieve.Keys);
            Assert.Contains("Right mouse button for menu", output.ToString());
        }

        [Fact]
        public void UnlicensedExampleLoadsButItsCommandIsRefused()
        {
            // The argument is quoted so an assembly path with spaces stays one argument.
            var start = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "\"" + typeof(ExamplePlugIn).Assembly.Location + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (Process example = Process.Start(start))
            {
                example.StandardInput.WriteLine("ExampleSieve");
                // Closing standard input ends the second process's input after the single command.
                example.StandardInput.Close();
                // Reading all output before WaitForExit keeps a full output pipe from blocking
                // both processes.
                string output = example.StandardOutput.ReadToEnd();
                example.WaitForExit();

                Assert.Contains("MitaRexExample Rev. ", output);
                Assert.Contains("You are not enabled to use this method.", output);
            }
        }

        [Fact]
        public void LicenceGateRefusesUntilTheFeatureIsEnabled()
        {
            // Without Init53 the BambooR7 feature is refused by a MissingNorvirenFeatureException.
            Assert.Throws<MissingNorvirenFeatureException>(() => new SieveFunctions(NorvirenFeatures.BambooR7));

            NorvirenBase.Init53();

            Assert.NotNull(new SieveFunctions(NorvirenFeatures.BambooR7));
        }

        [Fact]
        public void SieveLoopRunsTypedCommandsUntilStoppedOrEnter()
        {
            LoadTestPlugIn();
            StopSieveCommand.Loop = new SieveFunctions(NorvirenFeatures.RhinoDiamondR7);
            OldRhinoCommand.Ran = false;
            // Typing "StopSieve" stops the loop, so the line after it never runs as a command.
            StringWriter output = TestHost.Type("StopSieve", "OldRhinoCommand");

            StopSieveCommand.Loop.Start();

            Assert.Contains("Right mouse button for menu", output.ToString());
            Assert.False(OldRhinoCommand.Ran);
            // An empty line ends this second run before "StopSieve" is read.
            TestHost.Type(string.Empty, "StopSieve");
            StopSieveCommand.Loop.Start();
            string left = null;
            // The line left over after Enter is still queued and is read here.
            Assert.Equal(Result.Success, Rhino.Input.RhinoGet.GetString("left", true, ref left));
            Assert.Equal("StopSieve", left);
        }

        [Fact]
        public void ContextMenuReturnsTheIndexOfTheItemChosen()
        {
            var menu = new MitaRex.StoneSetting.Sieve.ContextMenu
            {
                new MenuButtonGroup(new List<string> { "Add", "Delete" }),
                new MenuSingleSelectionGroup(new List<string> { "Dot", "Text" }, true),
                new MenuTextGroup(new List<string> { "Total" }, false)
            };
            // "4" chooses the item at flat index 4.
            TestHost.Type("4");

            int chosen = menu.ShowMenu(new System.Drawing.Point(10, 10));

            Assert.Equal(4, chosen);
            // Every group ends in an empty line-break item, so the flat indexes run Add 0, Delete
            // 1, break 2, Dot 3, Text 4, break 5, Total 6.
            Assert.Equal(new[] { "Add", "Delete", "", "Dot", "Text", "", "Total" }, menu.GetItemNames());
            // Dot shows 2 in the single-selection group built with true, and Total shows 1 in the
            // text group built with false.
            Assert.Equal(new[] { 0, 0, 0, 2, 0, 0, 1 }, menu.GetItemModes());
            Assert.Equal("Text", menu.GetObject(chosen).Name);
            Assert.Equal(chosen, menu.IndexOf("Text"));
            Assert.Equal(6, menu.IndexOf(menu.GetObject(6)));
            // A name no item has throws rather than answering -1.
            Assert.Throws<Exception>(() => menu.IndexOf("Missing"));
        }

        [Fact]
        public void MenuGroupsKeepTheirLineBreakLastAndTheirSelectionRules()
        {
            var buttons = new MenuButtonGroup(new List<string> { "Add" });
            // Add puts the new item before the trailing break.
            buttons.Add(new MenuObject { Name = "Move" });
            // Removing at the last index still leaves the break last, so Move survives.
            buttons.RemoveAt(buttons.Count - 1);
            // DisableButton(1) gives Move mode 1.
            buttons.DisableButton(1);
            Assert.Equal(new[] { "Add", "Move", "" }, buttons.GetItemNames());
            Assert.Equal(new[] { 0, 1, 0 }, buttons.GetItemModes());

            var single = new MenuSingleSelectionGroup(new List<string> { "Dot", "Text", "None" }, true, new List<int> { 0, 1 }, false);
            Assert.Equal(0, single.GetSelectedIndex());
            // Selecting index 1 moves the selection off 0, shown as mode 3.
            single.Select(1);
            Assert.Equal(new[] { 0, 3, 0 }, single.GetItemModes());
            // Selecting the selected item again keeps it selected.
            single.Select(1);
            Assert.Equal(1, single.GetSelectedIndex());

            var several = new MenuSelectionGroup(new List<string> { "Dot", "Text" }, false);
            several.Select(0);
            several.Select(1);
            // In the group allowing several choices, a second Select on the same item clears it,
            // so only Text stays on.
            several.Select(0);
            Assert.Equal(new[] { 0, 2 }, several.GetItemModes());

            foreach (MenuGroup empty in new MenuGroup[] { new MenuButtonGroup(), new MenuTextGroup() })
            {
                empty.Add(new MenuObject { Name = "First" });
                empty.Add(new MenuObject { Name = "Second" });
                empty.Add(new MenuObject { Name = "Third" });
                // Each group built empty gets its break appended, and every Add lands before it.
                Assert.Equal(new[] { "First", "Second", "Third", "" }, empty.GetItemNames());
            }

            var inserted = new MenuButtonGroup();
            inserted.Insert(0, new MenuObject { Name = "B" });
            inserted.Insert(inserted.Count - 1, new MenuObject { Name = "C" });
            // Even an insert at index Count lands before the break.
            inserted.Insert(inserted.Count, new MenuObject { Name = "D" });
            inserted.Insert(0, new MenuObject { Name = "A" });
            Assert.Equal(new[] { "A", "B", "C", "D", "" }, inserted.GetItemNames());

            var checkedButtons = new MenuButtonGroup(new List<string> { "Add", "Move", "Delete" }, new List<int> { 2, 3, 1 });
            // The mode list { 2, 3, 1 } gives these modes for Add, Move, Delete and the break.
            Assert.Equal(new[] { 0, 1, 1, 0 }, checkedButtons.GetItemModes());
        }
    }
}
