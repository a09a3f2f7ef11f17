// Stand-in of RhinoCommon (Rhino 7's API) for MitaRex: Rhino can't run here. Document objects,
// their attributes and user data, layers and references. Bodies are written here from MitaRex's
// callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    /// <summary>
    /// Kinds of objects, as filter flags.
    /// </summary>
    [Flags]
    public enum ObjectType : uint
    {
        None = 0,
        Point = 1,
        PointSet = 2,
        Curve = 4,
        Surface = 8,
        Brep = 0x10,
        Mesh = 0x20,
        Annotation = 0x200,
        TextDot = 0x2000,
        Detail = 0x8000,
        Hatch = 0x10000,
        SubD = 0x40000,
        AnyObject = 0xFFFFFFFF
    }

    /// <summary>
    /// Where an object takes its colour from.
    /// </summary>
    public enum ObjectColorSource
    {
        ColorFromLayer = 0,
        ColorFromObject = 1
    }

    /// <summary>
    /// Attributes of a document object.
    /// </summary>
    public class ObjectAttributes
    {
        private NameValueCollection userStrings = new NameValueCollection();

        /// <summary>Index of the object's layer.</summary>
        public int LayerIndex { get; set; }
        /// <summary>Where the colour comes from.</summary>
        public ObjectColorSource ColorSource { get; set; }
        /// <summary>The object's own colour.</summary>
        public Color ObjectColor { get; set; } = Color.Black;
        /// <summary>Name of the object.</summary>
        public string Name { get; set; }

        /// <summary>Sets a user string; true on success.</summary>
        public bool SetUserString(string key, string value)
        {
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            if (value == null)
            {
                userStrings.Remove(key);
            }
            else
            {
                userStrings[key] = value;
            }
            return true;
        }

        /// <summary>A user string, or null.</summary>
        public string GetUserString(string key)
        {
            return userStrings[key];
        }

        /// <summary>Deletes a user string; true when it was there.</summary>
        public bool DeleteUserString(string key)
        {
            bool had = userStrings[key] != null;
            userStrings.Remove(key);
            return had;
        }

        /// <summary>Copies the attributes.</summary>
        public ObjectAttributes Duplicate()
        {
            var copy = (ObjectAttributes)MemberwiseClone();
            copy.userStrings = new NameValueCollection(userStrings);
            return copy;
        }
    }

    /// <summary>
    /// An object of a document.
    /// </summary>
    public class RhinoObject
    {
        internal RhinoObject(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes)
        {
            Document = doc;
            Id = Guid.NewGuid();
            Geometry = geometry;
            Attributes = attributes;
            UserData = new Custom.UserDataList();
        }

        /// <summary>Id of the object.</summary>
        public Guid Id { get; internal set; }
        /// <summary>The document of the object.</summary>
        public RhinoDoc Document { get; }
        /// <summary>Attributes; change them, then CommitChanges.</summary>
        public ObjectAttributes Attributes { get; set; }
        /// <summary>Geometry of the object.</summary>
        public GeometryBase Geometry { get; internal set; }
        /// <summary>User data of the object.</summary>
        public Custom.UserDataList UserData { get; }
        /// <summary>Kind of the object.</summary>
        public ObjectType ObjectType => Geometry?.ObjectType ?? ObjectType.None;
        /// <summary>True once deleted.</summary>
        public bool IsDeleted { get; internal set; }

        /// <summary>Keeps the changes of the attributes.</summary>
        public bool CommitChanges()
        {
            return !IsDeleted;
        }
    }

    /// <summary>
    /// Data of an object added event.
    /// </summary>
    public class RhinoObjectEventArgs : EventArgs
    {
        internal RhinoObjectEventArgs(RhinoObject obj)
        {
            TheObject = obj;
        }

        /// <summary>Id of the object.</summary>
        public Guid ObjectId => TheObject.Id;
        /// <summary>The object.</summary>
        public RhinoObject TheObject { get; }
    }

    /// <summary>
    /// A reference to a document object.
    /// </summary>
    public class ObjRef
    {
        private readonly RhinoDoc doc;

        /// <summary>Refers to an object of a document by id.</summary>
        public ObjRef(RhinoDoc doc, Guid id)
        {
            this.doc = doc;
            ObjectId = id;
        }

        /// <summary>Refers to an object.</summary>
        public ObjRef(RhinoObject rhinoObject)
        {
            doc = rhinoObject.Document;
            ObjectId = rhinoObject.Id;
        }

        /// <summary>Id of the object.</summary>
        public Guid ObjectId { get; }

        /// <summary>The object, or null.</summary>
        public RhinoObject Object() => doc?.Objects.FindId(ObjectId);
        /// <summary>The geometry, or null.</summary>
        public GeometryBase Geometry() => Object()?.Geometry;
        /// <summary>The SubD, or null.</summary>
        public SubD SubD() => Geometry() as SubD;

        /// <summary>The surface: a surface or the face of a single face brep, or null.</summary>
        public Surface Surface()
        {
            GeometryBase geometry = Geometry();
            return geometry as Surface ?? (geometry is Brep brep && brep.Faces.Count == 1 ? brep.Faces[0] : null);
        }
    }

    /// <summary>
    /// A layer of a document.
    /// </summary>
    public class Layer
    {
        private readonly Dictionary<Guid, bool> perViewport = new Dictionary<Guid, bool>();

        /// <summary>Name of the layer.</summary>
        public string Name { get; set; }
        /// <summary>Colour of the layer.</summary>
        public Color Color { get; set; } = Color.Black;
        /// <summary>Id of the layer.</summary>
        public Guid Id { get; set; }
        /// <summary>Id of the parent layer, empty for a top layer.</summary>
        public Guid ParentLayerId { get; set; }
        /// <summary>Index in the layer table; -1 until added.</summary>
        public int Index { get; internal set; } = -1;
        /// <summary>True when visible.</summary>
        public bool IsVisible { get; set; } = true;
        /// <summary>True when expanded in the layer panel.</summary>
        public bool IsExpanded { get; set; } = true;
        /// <summary>True once deleted.</summary>
        public bool IsDeleted { get; internal set; }

        /// <summary>Sets the visibility of the layer in one viewport.</summary>
        public void SetPerViewportVisible(Guid viewportId, bool visible)
        {
            perViewport[viewportId] = visible;
        }

        /// <summary>Visibility of the layer in one viewport.</summary>
        public bool GetPerViewportVisible(Guid viewportId)
        {
            return perViewport.TryGetValue(viewportId, out bool visible) ? visible : IsVisible;
        }
    }

    /// <summary>
    /// A font.
    /// </summary>
    public class Font
    {
        /// <summary>A font of a family (text is not drawn here).</summary>
        public Font(string familyName)
        {
        }
    }

    /// <summary>
    /// A detail view on a page.
    /// </summary>
    public class DetailViewObject : RhinoObject
    {
        internal DetailViewObject(RhinoDoc doc, string title)
            : base(doc, new DetailView(), new ObjectAttributes { Name = title })
        {
        }

        /// <summary>Title of the detail.</summary>
        public string DescriptiveTitle => Attributes.Name;
        /// <summary>The detail's viewport.</summary>
        public RhinoViewport Viewport { get; } = new RhinoViewport();
        /// <summary>The detail's geometry.</summary>
        public DetailView DetailGeometry => (DetailView)Geometry;
    }
}

namespace Rhino.DocObjects.Custom
{
    /// <summary>
    /// Data a plug-in keeps on an object.
    /// </summary>
    public abstract class UserData
    {
        /// <summary>Creates user data.</summary>
        protected UserData()
        {
        }
    }

    /// <summary>
    /// The user data of an object.
    /// </summary>
    public class UserDataList : IEnumerable<UserData>
    {
        private readonly List<UserData> items = new List<UserData>();

        /// <summary>Adds user data; false for null or one already there.</summary>
        public bool Add(UserData userdata)
        {
            if (userdata == null || items.Contains(userdata))
            {
                return false;
            }
            items.Add(userdata);
            return true;
        }

        /// <inheritdoc/>
        public IEnumerator<UserData> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
