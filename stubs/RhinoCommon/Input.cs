// Stand-in of RhinoCommon (Rhino 7's API) for MitaRex: Rhino can't run here. Getters read the
// command line: object ids for GetObject; "x,y,z" for GetPoint, a click projected onto its
// constraint, with OnMouseMove then OnDynamicDraw called at that point before Get returns; an
// option's English name (then its list value) selects an option; Enter gives Nothing, the end of
// the input Cancel. Bodies are written here from MitaRex's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;

namespace Rhino.Input
{
    /// <summary>
    /// Results of getters.
    /// </summary>
    public enum GetResult
    {
        NoResult = 0,
        Cancel = 1,
        Nothing = 2,
        Option = 3,
        Point = 7,
        Object = 12
    }

    /// <summary>
    /// Easy to use getters.
    /// </summary>
    public static class RhinoGet
    {
        /// <summary>Reads a string: Success with the string, Nothing for Enter, Cancel at the end of input.</summary>
        public static Result GetString(string prompt, bool acceptNothing, ref string outputString)
        {
            string line = RhinoApp.ReadLine(prompt);
            if (line == null)
            {
                return Result.Cancel;
            }
            if (line.Length == 0 && acceptNothing)
            {
                return Result.Nothing;
            }
            outputString = line;
            return Result.Success;
        }
    }
}

namespace Rhino.Input.Custom
{
    /// <summary>
    /// A filter of GetObject.
    /// </summary>
    public delegate bool GetObjectGeometryFilter(RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex);

    /// <summary>
    /// An option of a getter.
    /// </summary>
    public class CommandLineOption
    {
        internal LocalizeStringPair Name;
        internal LocalizeStringPair[] Values;

        /// <summary>Index of the option.</summary>
        public int Index { get; internal set; }
        /// <summary>Index of the current list value.</summary>
        public int CurrentListOptionIndex { get; internal set; }
    }

    /// <summary>
    /// Base of the getters: prompt, options and result.
    /// </summary>
    public abstract class GetBaseClass : IDisposable
    {
        private readonly List<CommandLineOption> options = new List<CommandLineOption>();
        private CommandLineOption option;
        private string prompt = string.Empty;

        internal GetResult LastResult = GetResult.NoResult;

        /// <summary>Sets the prompt.</summary>
        public void SetCommandPrompt(string prompt)
        {
            this.prompt = prompt;
        }

        /// <summary>Adds a list option; returns its index.</summary>
        public int AddOptionList(LocalizeStringPair optionName, IEnumerable<LocalizeStringPair> listValues, int listCurrentIndex)
        {
            var added = new CommandLineOption { Name = optionName, Values = listValues.ToArray(), Index = options.Count + 1, CurrentListOptionIndex = listCurrentIndex };
            options.Add(added);
            return added.Index;
        }

        /// <summary>The option chosen.</summary>
        public CommandLineOption Option() => option;
        /// <summary>Index of the option chosen.</summary>
        public int OptionIndex() => option?.Index ?? -1;

        /// <summary>The result as a command result.</summary>
        public Result CommandResult()
        {
            switch (LastResult)
            {
                case GetResult.Cancel:
                case GetResult.NoResult:
                    return Commands.Result.Cancel;
                case GetResult.Nothing:
                    return Commands.Result.Nothing;
                default:
                    return Commands.Result.Success;
            }
        }

        /// <summary>The view of the get.</summary>
        public RhinoView View() => RhinoDoc.ActiveDoc.Views.ActiveView;

        // Reads one answer: null at the end of input, "" for Enter, else the text; an option is taken here.
        internal string Read(Func<string, bool> isClick = null)
        {
            string shown = options.Count == 0 ? prompt : prompt + " ( " + string.Join("  ", options.Select(o => o.Name.English + "=" + o.Values[o.CurrentListOptionIndex].English)) + " )";
            while (true)
            {
                string line = RhinoApp.ReadLine(shown, isClick);
                if (line == null || line.Length == 0)
                {
                    return line;
                }
                CommandLineOption chosen = options.FirstOrDefault(o => Same(o.Name, line));
                if (chosen == null)
                {
                    return line;
                }
                string value = RhinoApp.ReadLine(chosen.Name.English + " <" + chosen.Values[chosen.CurrentListOptionIndex].English + "> ( " + string.Join("  ", chosen.Values.Select(v => v.English)) + " )");
                int index = Array.FindIndex(chosen.Values, v => Same(v, value ?? string.Empty));
                if (index >= 0)
                {
                    chosen.CurrentListOptionIndex = index;
                    option = chosen;
                    LastResult = GetResult.Option;
                    return null;
                }
            }
        }

        private static bool Same(LocalizeStringPair pair, string text)
        {
            text = text.Trim();
            return string.Equals(pair.English, text, StringComparison.OrdinalIgnoreCase) || string.Equals(pair.Local, text, StringComparison.OrdinalIgnoreCase);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Gets objects of the document by their ids.
    /// </summary>
    public class GetObject : GetBaseClass
    {
        private readonly List<ObjRef> picked = new List<ObjRef>();
        private GetObjectGeometryFilter customFilter;

        /// <summary>Kinds of objects that can be picked.</summary>
        public ObjectType GeometryFilter { get; set; } = ObjectType.AnyObject;
        /// <summary>Number of objects picked.</summary>
        public int ObjectCount => picked.Count;

        /// <summary>Sets a filter of the objects that can be picked.</summary>
        public void SetCustomGeometryFilter(GetObjectGeometryFilter filter)
        {
            customFilter = filter;
        }

        /// <summary>Decides whether an object can be picked.</summary>
        public virtual bool CustomGeometryFilter(RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex)
        {
            return customFilter == null || customFilter(rhObject, geometry, componentIndex);
        }

        /// <summary>A picked object.</summary>
        public ObjRef Object(int index) => picked[index];

        /// <summary>Gets one object.</summary>
        public GetResult Get() => GetMultiple(1, 1);

        /// <summary>Gets objects: one id a line (every caller asks for one).</summary>
        public GetResult GetMultiple(int minimumNumber, int maximumNumber)
        {
            picked.Clear();
            while (true)
            {
                LastResult = GetResult.NoResult;
                string line = Read();
                if (LastResult == GetResult.Option)
                {
                    return LastResult;
                }
                if (line == null || line.Length == 0)
                {
                    return LastResult = line == null ? GetResult.Cancel : GetResult.Nothing;
                }
                RhinoObject obj = Guid.TryParse(line.Trim(), out Guid id) ? RhinoDoc.ActiveDoc.Objects.FindId(id) : null;
                if (obj != null && Accepts(obj))
                {
                    picked.Add(new ObjRef(obj));
                    return LastResult = GetResult.Object;
                }
                RhinoApp.WriteLine("No valid object picked.");
            }
        }

        private bool Accepts(RhinoObject obj)
        {
            ObjectType type = obj.ObjectType;
            bool kind = GeometryFilter == ObjectType.None || (GeometryFilter & type) != 0;
            return kind && CustomGeometryFilter(obj, obj.Geometry, new ComponentIndex());
        }
    }

    /// <summary>
    /// Data of a mouse move during GetPoint.
    /// </summary>
    public class GetPointMouseEventArgs : EventArgs
    {
        internal GetPointMouseEventArgs(Point3d point)
        {
            Point = point;
        }

        /// <summary>The point under the mouse.</summary>
        public Point3d Point { get; }
    }

    /// <summary>
    /// Data of a dynamic draw during GetPoint.
    /// </summary>
    public class GetPointDrawEventArgs : EventArgs
    {
        /// <summary>The pipeline to draw with.</summary>
        public DisplayPipeline Display { get; } = new DisplayPipeline();
    }

    /// <summary>
    /// Gets a point: "x,y,z" typed is a click there, projected onto the constraint.
    /// </summary>
    public class GetPoint : GetBaseClass
    {
        private Func<Point3d, Point3d> constraint = p => p;
        private Point3d point = Point3d.Unset;

        /// <summary>Keeps the points on a curve.</summary>
        public bool Constrain(Curve curve, bool allowPickingPointOffObject)
        {
            constraint = p => curve.ClosestPoint(p, out double t) ? curve.PointAt(t) : p;
            return curve != null;
        }

        /// <summary>Keeps the points on a mesh.</summary>
        public bool Constrain(Mesh mesh, bool allowPickingPointOffObject)
        {
            constraint = mesh.ClosestPoint;
            return mesh != null;
        }

        /// <summary>Keeps the points on a brep.</summary>
        public bool Constrain(Brep brep, int wireDensity, int faceIndex, bool allowPickingPointOffObject)
        {
            constraint = brep.ClosestPoint;
            return brep != null;
        }

        /// <summary>The point picked.</summary>
        public Point3d Point() => point;

        /// <summary>Called when the mouse moves.</summary>
        protected virtual void OnMouseMove(GetPointMouseEventArgs e)
        {
        }

        /// <summary>Called to draw while the mouse moves.</summary>
        protected virtual void OnDynamicDraw(GetPointDrawEventArgs e)
        {
        }

        /// <summary>Gets a point, an option, Nothing (Enter) or Cancel (end of input).</summary>
        public GetResult Get()
        {
            while (true)
            {
                LastResult = GetResult.NoResult;
                string line = Read(text => TryParse(text, out Point3d _));
                if (LastResult == GetResult.Option)
                {
                    return LastResult;
                }
                if (line == null || line.Length == 0)
                {
                    return LastResult = line == null ? GetResult.Cancel : GetResult.Nothing;
                }
                if (TryParse(line, out Point3d typed))
                {
                    point = constraint(typed);
                    Report(() => OnMouseMove(new GetPointMouseEventArgs(point)));
                    Report(() => OnDynamicDraw(new GetPointDrawEventArgs()));
                    return LastResult = GetResult.Point;
                }
                RhinoApp.WriteLine("Unknown command option: " + line);
            }
        }

        // An exception of an override is reported, as Rhino does, and the get goes on.
        private static void Report(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("An exception occurred: " + ex.Message);
            }
        }

        private static bool TryParse(string text, out Point3d typed)
        {
            typed = Point3d.Unset;
            string[] parts = text.Split(',');
            var culture = CultureInfo.InvariantCulture;
            if (parts.Length != 3 || !double.TryParse(parts[0], NumberStyles.Float, culture, out double x) || !double.TryParse(parts[1], NumberStyles.Float, culture, out double y) || !double.TryParse(parts[2], NumberStyles.Float, culture, out double z))
            {
                return false;
            }
            typed = new Point3d(x, y, z);
            return true;
        }
    }
}
