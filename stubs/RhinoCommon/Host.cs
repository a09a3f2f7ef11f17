// Stand-in of RhinoCommon (Rhino 7's API) for MitaRex: Rhino can't run here. The host's part:
// plug-ins loaded from their assembly, commands run by their English name, the command line on
// standard input (after keys queued by SendKeystrokes) and standard output, plug-in settings kept
// in memory. Bodies are written here from MitaRex's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Rhino.Commands;
using Rhino.PlugIns;

namespace Rhino
{
    /// <summary>
    /// The application: its version and its command line.
    /// </summary>
    public static class RhinoApp
    {
        private static readonly Queue<string> Keystrokes = new Queue<string>();
        private static string pending = string.Empty;

        /// <summary>Major version of Rhino.</summary>
        public static int ExeVersion => 7;

        /// <summary>Prints a line on the command line.</summary>
        public static void WriteLine(string message)
        {
            Console.WriteLine(message);
        }

        /// <summary>Types characters on the command line, then Enter when appendReturn.</summary>
        public static void SendKeystrokes(string characters, bool appendReturn)
        {
            pending += characters;
            if (appendReturn)
            {
                Keystrokes.Enqueue(pending);
                pending = string.Empty;
            }
        }

        /// <summary>Runs a command by its English name (a leading _ or - is allowed); false when there is none.</summary>
        public static bool RunScript(string script, bool echo)
        {
            string name = (script ?? string.Empty).Trim().TrimStart('_', '-', '!');
            if (name.Length == 0)
            {
                return false;
            }
            if (echo)
            {
                WriteLine("Command: " + name);
            }
            return Command.Run(name, RhinoDoc.ActiveDoc);
        }

        // Reads one line typed at a prompt: queued keystrokes first, then standard input; null at the end of input.
        // Unless the line is a click, its characters are key presses that reach the application's key hook first;
        // the characters the hook does not handle, control keys left out, are what the prompt gets. A line whose
        // characters were all keys is no answer: the next line is read.
        internal static string ReadLine(string prompt, Func<string, bool> isClick = null)
        {
            while (true)
            {
                Console.WriteLine(prompt);
                string line = Keystrokes.Count > 0 ? Keystrokes.Dequeue() : Console.In.ReadLine();
                if (line == null || line.Length == 0 || (isClick != null && isClick(line)))
                {
                    return line;
                }
                string text = new string(line.Where(c => !Gma.System.MouseKeyHook.Hook.Press(c) && !char.IsControl(c)).ToArray());
                if (text.Length > 0)
                {
                    return text;
                }
            }
        }
    }

    /// <summary>
    /// Settings of a plug-in, kept in memory.
    /// </summary>
    public class PersistentSettings
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        /// <summary>A string setting; false when there is none.</summary>
        public bool TryGetString(string key, out string value)
        {
            return values.TryGetValue(key, out value);
        }

        /// <summary>Sets a string setting.</summary>
        public void SetString(string key, string value)
        {
            values[key] = value;
        }
    }
}

namespace Rhino.Commands
{
    /// <summary>
    /// Results of commands.
    /// </summary>
    public enum Result
    {
        Success = 0,
        Cancel = 1,
        Nothing = 2,
        Failure = 3
    }

    /// <summary>
    /// How a command runs.
    /// </summary>
    public enum RunMode
    {
        Interactive = 0
    }

    /// <summary>
    /// A command of a plug-in.
    /// </summary>
    public abstract class Command
    {
        private static readonly Dictionary<string, Command> Registered = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Creates a command.</summary>
        protected Command()
        {
        }

        /// <summary>Name of the command in English.</summary>
        public abstract string EnglishName { get; }
        /// <summary>The plug-in of the command.</summary>
        public PlugIn PlugIn { get; internal set; }

        /// <summary>Runs the command.</summary>
        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        internal static void Register(Command command)
        {
            Registered[command.EnglishName] = command;
        }

        // Runs a registered command; an exception is reported as Rhino does and the host goes on.
        internal static bool Run(string name, RhinoDoc doc)
        {
            if (!Registered.TryGetValue(name, out Command command))
            {
                RhinoApp.WriteLine("Unknown command: " + name);
                return false;
            }
            try
            {
                command.RunCommand(doc, RunMode.Interactive);
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("An exception occurred in command " + name + ": " + ex.Message);
            }
            return true;
        }
    }
}

namespace Rhino.PlugIns
{
    /// <summary>
    /// What OnLoad tells the host.
    /// </summary>
    public enum LoadReturnCode
    {
        Success = 1,
        ErrorShowDialog = 0
    }

    /// <summary>
    /// Results of loading a plug-in.
    /// </summary>
    public enum LoadPlugInResult
    {
        Success = 0,
        SuccessAlreadyLoaded = 1,
        ErrorUnknown = -1
    }

    /// <summary>
    /// A plug-in: one class of its assembly derives from it.
    /// </summary>
    public abstract class PlugIn
    {
        private static readonly Dictionary<Assembly, PlugIn> Loaded = new Dictionary<Assembly, PlugIn>();

        /// <summary>Creates the plug-in.</summary>
        protected PlugIn()
        {
        }

        /// <summary>Name of the plug-in: its assembly's title, else its name.</summary>
        public string Name => GetType().Assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? GetType().Assembly.GetName().Name;
        /// <summary>Version of the plug-in's assembly.</summary>
        public string Version => GetType().Assembly.GetName().Version.ToString();
        /// <summary>Id of the plug-in: its assembly's Guid.</summary>
        public Guid Id => Guid.TryParse(GetType().Assembly.GetCustomAttribute<GuidAttribute>()?.Value, out Guid id) ? id : Guid.Empty;
        /// <summary>Settings of the plug-in.</summary>
        public PersistentSettings Settings { get; } = new PersistentSettings();

        /// <summary>The loaded plug-in with an id, or null.</summary>
        public static PlugIn Find(Guid plugInId)
        {
            return Loaded.Values.FirstOrDefault(p => p.Id == plugInId);
        }

        /// <summary>Called once when the plug-in is loaded.</summary>
        protected virtual LoadReturnCode OnLoad(ref string errorMessage)
        {
            return LoadReturnCode.Success;
        }

        /// <summary>Loads the plug-in assembly at a path: creates its plug-in, calls OnLoad, creates and registers its commands.</summary>
        public static LoadPlugInResult LoadPlugIn(string path, out Guid plugInId)
        {
            plugInId = Guid.Empty;
            Assembly assembly = Assembly.LoadFrom(path);
            if (Loaded.TryGetValue(assembly, out PlugIn loaded))
            {
                plugInId = loaded.Id;
                return LoadPlugInResult.SuccessAlreadyLoaded;
            }
            Type type = assembly.GetTypes().FirstOrDefault(t => typeof(PlugIn).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters);
            if (type == null)
            {
                return LoadPlugInResult.ErrorUnknown;
            }
            var plugIn = (PlugIn)Activator.CreateInstance(type);
            string errorMessage = null;
            if (plugIn.OnLoad(ref errorMessage) != LoadReturnCode.Success)
            {
                RhinoApp.WriteLine(errorMessage);
                return LoadPlugInResult.ErrorUnknown;
            }
            Loaded[assembly] = plugIn;
            foreach (Type commandType in assembly.GetTypes().Where(t => typeof(Command).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null))
            {
                var command = (Command)Activator.CreateInstance(commandType);
                command.PlugIn = plugIn;
                Command.Register(command);
            }
            plugInId = plugIn.Id;
            return LoadPlugInResult.Success;
        }
    }
}
