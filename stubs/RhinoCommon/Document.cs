// Stand-in of RhinoCommon (Rhino 7's API) for MitaRex: Rhino can't run here. The document holds
// objects, layers and views; every add raises RhinoDoc.AddRhinoObject. Bodies are written here
// from MitaRex's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
    /// <summary>
    /// A model: objects, layers and views.
    /// </summary>
    public sealed class RhinoDoc
    {
        private static RhinoDoc active;

        private RhinoDoc()
        {
            Objects = new ObjectTable(this);
            Layers = new LayerTable(this);
            Views = new ViewTable(this);
        }

        /// <summary>The document the commands work on.</summary>
        public static RhinoDoc ActiveDoc => active ?? (active = new RhinoDoc());

        /// <summary>Occurs when an object is added to a document.</summary>
        public static event EventHandler<RhinoObjectEventArgs> AddRhinoObject;

        /// <summary>The objects.</summary>
        public ObjectTable Objects { get; }
        /// <summary>The layers.</summary>
        public LayerTable Layers { get; }
        /// <summary>The views.</summary>
        public ViewTable Views { get; }
        /// <summary>Path of the document's file; null while never saved.</summary>
        public string Path { get; internal set; }
        /// <summary>Units of the pages.</summary>
        public UnitSystem PageUnitSystem { get; set; } = UnitSystem.Millimeters;

        internal static void OnAddRhinoObject(RhinoDoc doc, RhinoObject obj)
        {
            AddRhinoObject?.Invoke(doc, new RhinoObjectEventArgs(obj));
        }
    }
}

namespace Rhino.DocObjects.Tables
{
    /// <summary>
    /// The objects of a document.
    /// </summary>
    public sealed class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly RhinoDoc doc;
        private readonly List<RhinoObject> items = new List<RhinoObject>();

        internal ObjectTable(RhinoDoc doc)
        {
            this.doc = doc;
        }

        /// <summary>Adds a copy of a geometry.</summary>
        public Guid Add(GeometryBase geometry) => Add(geometry, null);

        /// <summary>Adds a copy of a geometry with attributes; a surface is kept as a brep.</summary>
        public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            if (geometry == null)
            {
                return Guid.Empty;
            }
            GeometryBase copy = geometry is Surface surface ? surface.ToBrep() : geometry.Duplicate();
            ObjectAttributes attr = attributes?.Duplicate() ?? new ObjectAttributes { LayerIndex = doc.Layers.CurrentLayerIndex };
            var obj = new RhinoObject(doc, copy, attr);
            items.Add(obj);
            RhinoDoc.OnAddRhinoObject(doc, obj);
            return obj.Id;
        }

        /// <summary>Adds a circle.</summary>
        public Guid AddCircle(Circle circle) => Add(circle.ToNurbsCurve());
        /// <summary>Adds a circle with attributes.</summary>
        public Guid AddCircle(Circle circle, ObjectAttributes attributes) => Add(circle.ToNurbsCurve(), attributes);
        /// <summary>Adds a curve.</summary>
        public Guid AddCurve(Curve curve) => Add(curve);
        /// <summary>Adds a point.</summary>
        public Guid AddPoint(Point3d point) => Add(new Geometry.Point(point));
        /// <summary>Adds a text dot.</summary>
        public Guid AddTextDot(string text, Point3d location) => Add(new TextDot(text, location));
        /// <summary>Adds a text dot with attributes.</summary>
        public Guid AddTextDot(TextDot dot, ObjectAttributes attributes) => Add(dot, attributes);
        /// <summary>Adds a text with attributes.</summary>
        public Guid AddText(TextEntity text, ObjectAttributes attributes) => Add(text, attributes);
        /// <summary>Adds a hatch with attributes.</summary>
        public Guid AddHatch(Hatch hatch, ObjectAttributes attributes) => Add(hatch, attributes);
        /// <summary>Adds a surface.</summary>
        public Guid AddSurface(Surface surface) => Add(surface);
        /// <summary>Adds a mesh.</summary>
        public Guid AddMesh(Mesh mesh) => Add(mesh);

        private bool ReplaceGeometry(Guid objectId, GeometryBase geometry)
        {
            RhinoObject obj = FindId(objectId);
            if (obj == null || geometry == null)
            {
                return false;
            }
            obj.Geometry = geometry.Duplicate();
            return true;
        }

        /// <summary>Replaces the geometry of an object with a circle.</summary>
        public bool Replace(Guid objectId, Circle circle) => ReplaceGeometry(objectId, circle.ToNurbsCurve());
        /// <summary>Replaces the geometry of an object with a hatch.</summary>
        public bool Replace(Guid objectId, Hatch hatch) => ReplaceGeometry(objectId, hatch);
        /// <summary>Replaces the geometry of an object with a dot.</summary>
        public bool Replace(Guid objectId, TextDot dot) => ReplaceGeometry(objectId, dot);
        /// <summary>Replaces the geometry of an object with a text.</summary>
        public bool Replace(Guid objectId, TextEntity text) => ReplaceGeometry(objectId, text);

        /// <summary>Deletes an object.</summary>
        public bool Delete(RhinoObject item) => Delete(item, true);

        /// <summary>Deletes an object.</summary>
        public bool Delete(RhinoObject obj, bool quiet)
        {
            if (obj == null || !items.Remove(obj))
            {
                return false;
            }
            obj.IsDeleted = true;
            return true;
        }

        /// <summary>Deletes an object by id.</summary>
        public bool Delete(Guid objectId, bool quiet) => Delete(FindId(objectId), quiet);

        /// <summary>Deletes objects by id; returns how many were deleted.</summary>
        public int Delete(IEnumerable<Guid> objectIds, bool quiet) => objectIds.Count(id => Delete(id, quiet));

        /// <summary>The object with an id, or null.</summary>
        public RhinoObject FindId(Guid id) => items.FirstOrDefault(o => o.Id == id);

        /// <summary>The objects on a layer.</summary>
        public RhinoObject[] FindByLayer(Layer layer) => items.Where(o => o.Attributes.LayerIndex == layer.Index).ToArray();

        /// <summary>Locks an object (nothing is picked with the mouse here).</summary>
        public bool Lock(Guid objectId, bool ignoreLayerMode) => FindId(objectId) != null;

        /// <summary>Unlocks an object.</summary>
        public bool Unlock(Guid objectId, bool ignoreLayerMode) => FindId(objectId) != null;

        /// <summary>Unselects every object; returns how many were selected (none are kept selected here).</summary>
        public int UnselectAll() => 0;

        /// <inheritdoc/>
        public IEnumerator<RhinoObject> GetEnumerator() => items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// The layers of a document; deleted layers keep their index.
    /// </summary>
    public sealed class LayerTable : IEnumerable<Layer>
    {
        private readonly RhinoDoc doc;
        private readonly List<Layer> items = new List<Layer>();

        internal LayerTable(RhinoDoc doc)
        {
            this.doc = doc;
            Add(new Layer { Name = "Default" });
        }

        /// <summary>Index of the current layer.</summary>
        public int CurrentLayerIndex { get; set; }
        /// <summary>Layer at an index.</summary>
        public Layer this[int index] => items[index];

        /// <summary>Adds a layer; -1 when it has no name or its parent already holds that name or its id is taken.</summary>
        public int Add(Layer layer)
        {
            if (layer == null || string.IsNullOrEmpty(layer.Name) || this.Any(l => (l.Name == layer.Name && l.ParentLayerId == layer.ParentLayerId) || (layer.Id != Guid.Empty && l.Id == layer.Id)))
            {
                return -1;
            }
            if (layer.Id == Guid.Empty)
            {
                layer.Id = Guid.NewGuid();
            }
            layer.Index = items.Count;
            items.Add(layer);
            return layer.Index;
        }

        /// <summary>The first layer with a name, or null.</summary>
        public Layer FindName(string layerName) => this.FirstOrDefault(l => l.Name == layerName);

        /// <summary>The layer with an id, or null.</summary>
        public Layer FindId(Guid layerId) => this.FirstOrDefault(l => l.Id == layerId);

        /// <summary>Deletes a layer; false for the current layer, one holding objects or one with sublayers.</summary>
        public bool Delete(Layer item)
        {
            if (item == null || item.IsDeleted || item.Index == CurrentLayerIndex || doc.Objects.FindByLayer(item).Length > 0 || this.Any(l => l.ParentLayerId == item.Id))
            {
                return false;
            }
            item.IsDeleted = true;
            return true;
        }

        /// <inheritdoc/>
        public IEnumerator<Layer> GetEnumerator() => items.Where(l => !l.IsDeleted).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// The views of a document: the four model views and the pages.
    /// </summary>
    public sealed class ViewTable : IEnumerable<RhinoView>
    {
        private readonly RhinoDoc doc;
        private readonly List<RhinoView> items = new List<RhinoView>();

        internal ViewTable(RhinoDoc doc)
        {
            this.doc = doc;
            for (int i = 0; i < 4; i++)
            {
                items.Add(new RhinoView());
            }
            ActiveView = items[3];
        }

        /// <summary>The active view.</summary>
        public RhinoView ActiveView { get; set; }
        /// <summary>False while redrawing is off.</summary>
        public bool RedrawEnabled { get; set; } = true;

        /// <summary>Redraws the views (nothing is drawn here).</summary>
        public void Redraw()
        {
        }

        /// <summary>Adds a page.</summary>
        public RhinoPageView AddPageView(string title, double pageWidth, double pageHeight)
        {
            var page = new RhinoPageView(doc, title, pageWidth, pageHeight);
            items.Add(page);
            return page;
        }

        /// <inheritdoc/>
        public IEnumerator<RhinoView> GetEnumerator() => items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Rhino.Display
{
    /// <summary>
    /// Standard projections of viewports.
    /// </summary>
    public enum DefinedViewportProjection
    {
        Top = 1,
        Perspective = 7
    }

    /// <summary>
    /// A viewport.
    /// </summary>
    public class RhinoViewport
    {
        internal RhinoViewport()
        {
        }

        /// <summary>Id of the viewport.</summary>
        public Guid Id { get; } = Guid.NewGuid();

        /// <summary>Zooms to every object (nothing is drawn here).</summary>
        public bool ZoomExtents() => true;
    }

    /// <summary>
    /// A view of a document.
    /// </summary>
    public class RhinoView
    {
        internal RhinoView()
        {
        }

        /// <summary>The viewport of the view.</summary>
        public RhinoViewport ActiveViewport { get; } = new RhinoViewport();

        /// <summary>Redraws the view (nothing is drawn here).</summary>
        public void Redraw()
        {
        }
    }

    /// <summary>
    /// A page (layout) with detail views.
    /// </summary>
    public class RhinoPageView : RhinoView
    {
        private readonly RhinoDoc doc;
        private readonly List<DetailViewObject> details = new List<DetailViewObject>();

        /// <summary>
        /// Width and height are dropped in this stub, unlike RhinoCommon, where they set the page
        /// size.
        /// </summary>
        internal RhinoPageView(RhinoDoc doc, string title, double width, double height)
        {
            this.doc = doc;
            PageName = title;
        }

        /// <summary>Name of the page.</summary>
        public string PageName { get; set; }

        /// <summary>Adds a detail view between two corners of the page.</summary>
        public DetailViewObject AddDetailView(string title, Point2d corner0, Point2d corner1, DefinedViewportProjection initialProjection)
        {
            // The corners and the projection are ignored in this stub, unlike RhinoCommon, which
            // places the detail between the corners with that projection.
            var detail = new DetailViewObject(doc, title);
            details.Add(detail);
            return detail;
        }

        /// <summary>The detail views of the page.</summary>
        public DetailViewObject[] GetDetailViews() => details.ToArray();
    }

    /// <summary>
    /// Draws in the viewports; nothing is drawn here (the renderer is not rebuilt).
    /// </summary>
    public class DisplayPipeline
    {
        /// <summary>Draws a curve.</summary>
        public void DrawCurve(Curve curve, System.Drawing.Color color)
        {
        }

        /// <summary>Draws a circle.</summary>
        public void DrawCircle(Circle circle, System.Drawing.Color color)
        {
        }

        /// <summary>Draws a dot.</summary>
        public void DrawDot(Point3d point, string text)
        {
        }

        /// <summary>Draws a point.</summary>
        public void DrawPoint(Point3d point)
        {
        }

        /// <summary>Draws a text in a plane.</summary>
        public void Draw3dText(string text, System.Drawing.Color color, Plane textPlane, double height, string fontface)
        {
        }
    }

    /// <summary>
    /// A text to draw.
    /// </summary>
    public class Text3d
    {
        /// <summary>Creates a text (nothing is drawn here).</summary>
        public Text3d(string text)
        {
        }

        /// <summary>Box of the drawn text (nothing is drawn here).</summary>
        public BoundingBox BoundingBox => new BoundingBox(Point3d.Origin, Point3d.Origin);
    }
}
