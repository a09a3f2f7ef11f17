/*
 * Base classes that tie commands to one required Rhino major version and to a dockable panel. Each
 * command runs through RunCommand and then launchCommand, which returns Cancel on a version
 * mismatch and otherwise calls the subclass's Command. Docker variants show the plug-in's dock bar
 * before running. They reach the panel's control through the owning plug-in, which builds the bar
 * when it loads.
 */
using Rhino.Commands;
using RhinoWindows.Controls;
using MitaRex.GUI;
using System;

namespace MitaRex
{
    public abstract class NorvirenCommand : Command
    {
        /// <summary>
        /// The major version this command accepts. It is compared for equality with
        /// RhinoApp.ExeVersion, so any other version, older or newer, is refused.
        /// </summary>
        protected abstract int ValidForRhinoVersion();
        protected abstract string GetEnglishName();
        protected abstract Rhino.Commands.Result Command(Rhino.RhinoDoc context);

        protected NorvirenCommand()
        {
            // Instance is static and shared by every command class, so it refers to the most
            // recently constructed command.
            Instance = this;
        }

        public static NorvirenCommand Instance { get; private set; }

        public override string EnglishName
        {
            get
            {
                return GetEnglishName();
            }
        }

        /// <summary>
        /// The run mode is ignored, and every mode goes through launchCommand.
        /// </summary>
        protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            return launchCommand(doc);
        }

        protected bool CheckRhinoVersion()
        {
            // On a mismatch the user sees both the running and the required version before the
            // command stops.
            if (Rhino.RhinoApp.ExeVersion != ValidForRhinoVersion())
            {
                System.Windows.Forms.MessageBox.Show("This is Rhino version " + Rhino.RhinoApp.ExeVersion + ". " +
                    "Warning. This version is ONLY for Rhino " + ValidForRhinoVersion()+
                    ". Contact www.Norviren.example for upgrade.");
                return false;
            }
            return true;
        }

        protected virtual Result launchCommand(Rhino.RhinoDoc context)
        {
            if (false == CheckRhinoVersion())
            {
                return Result.Cancel;
            }
            return Command(context);
        }
    }

    public abstract class NorvirenDockerCommand<T> : NorvirenCommand where T : NorvirenUserControl
    {
        /// <summary>
        /// Returns null when the command's plug-in is not a NorvirenDockerPlugIn&lt;T&gt; with the
        /// same T, or when its dock bar has not been created yet.
        /// </summary>
        protected T CurrentForm
        {
            get
            {
                var plugIn = PlugIn as NorvirenDockerPlugIn<T>;

                if (plugIn == null)
                    return default;

                var dockBarInstance = plugIn.CurrentBarInstance;

                if (dockBarInstance == null)
                    return default;

                return dockBarInstance.CurrentPluingView;
            }
        }

        /// <summary>
        /// Repeats the version check instead of calling the base, so the dock bar can be shown
        /// between the check and Command.
        /// </summary>
        protected override Result launchCommand(Rhino.RhinoDoc context)
        {
            if (false == CheckRhinoVersion())
            {
                return Result.Cancel;
            }
            // The plug-in's bar is looked up by BarId and shown before Command runs.
            DockBar.Show((PlugIn as INorvirenDockerPlugIn).BarId, false);

            return Command(context);
        }
    }


    public abstract class NorvirenDockerPlugIn<T> : NorvirenPlugIn, INorvirenDockerPlugIn where T:NorvirenUserControl
    {
        /// <summary>
        /// Fixed id of this plug-in's dock bar. Docker commands use the same id to show it.
        /// </summary>
        public abstract Guid BarId { get; }

        protected T CurrentForm
        {
            get
            {
                var dockBarInstance = CurrentBarInstance;

                if (dockBarInstance == null)
                    return default;

                return dockBarInstance.CurrentPluingView;
            }
        }

        /// <summary>
        /// Null until OnLoad has created the bar.
        /// </summary>
        public NorvirenWinFormsDockBar<T> CurrentBarInstance { get; private set; }

        /// <summary>
        /// Creates the bar hidden, docked right by default and floating at (100, 100) when
        /// undocked. The Shown and Hidden handlers are attached before Create.
        /// </summary>
        private void CreateMyDockBar()
        {
            DockBarCreateOptions options = new DockBarCreateOptions
            {
                DockLocation = DockBarDockLocation.Right,
                Visible = false,
                DockStyle = DockBarDockStyle.Any,
                FloatPoint = new System.Drawing.Point(100, 100)
            };

            // Instance here is the static NorvirenPlugIn.Instance, which refers to the last
            // plug-in constructed.
            CurrentBarInstance = new NorvirenWinFormsDockBar<T>(Instance, BarId);
            CurrentBarInstance.Shown += CurrentBarInstance_Shown;
            CurrentBarInstance.Hidden += CurrentBarInstance_Hidden;

            CurrentBarInstance.Create(options);
        }

        private void CurrentBarInstance_Hidden(object sender, EventArgs e)
        {
            OnFormHide(CurrentForm);
        }

        /// <summary>
        /// Occurs when <see cref="CurrentBarInstance"/> is hidden.
        /// </summary>
        /// <param name="form"> See <see cref="CurrentForm"/> for more detail. </param>
        protected virtual void OnFormHide(T form)
        { }

        /// <summary>
        /// Occurs when <see cref="CurrentBarInstance"/> is shown.
        /// </summary>
        /// <param name="form"> See <see cref="CurrentForm"/> for more detail. </param>
        protected virtual void OnFormShown(T form)
        { }

        private void CurrentBarInstance_Shown(object sender, EventArgs e)
        {
            OnFormShown(CurrentForm);
        }

        /// <summary>
        /// The bar is created before the base OnLoad prints the version. An exception stops loading
        /// and shows the plug-in name with the error message in a dialog.
        /// </summary>
        protected override Rhino.PlugIns.LoadReturnCode OnLoad(ref string errorMessage)
        {
            try
            {
                CreateMyDockBar();
            }
            catch (Exception ex)
            {
                errorMessage = Name + ": " + ex.Message;
                return Rhino.PlugIns.LoadReturnCode.ErrorShowDialog;
            }
            return base.OnLoad(ref errorMessage);
        }
    }
}
