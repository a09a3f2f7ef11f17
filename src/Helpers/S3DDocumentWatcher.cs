/*
 * Listens to RhinoDoc.AddRhinoObject between Enable and Disable (or Dispose) and stamps every
 * added object with its own id under the Oid user string. An added object may already carry an Oid
 * naming a different id. It is then treated as a copy: ObjectCopyEvent fires, and a
 * NorvirenUserData holding the earlier id is attached to the object.
 */
using System;
using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;

namespace MitaRex.Helpers
{
    public class S3DDocumentWatcher : IDisposable
    {
        #region Attributes
        public const string _Oid = "Oid";
        public const string _SourceOid = "SourceOid";
        #endregion

        #region Properties
        /// <summary>
        /// Determine if save the relation between copied objects
        /// </summary>
        public bool StoreSourceOid { get; set; }
        #endregion

        #region Methods
        public void Enable()
        {
            // Each call adds another subscription, so calling Enable twice runs SaveData twice per
            // object until Disable has been called as often.
            RhinoDoc.AddRhinoObject += RhinoDoc_AddRhinoObject;
        }

        public void Disable()
        {
            RhinoDoc.AddRhinoObject -= RhinoDoc_AddRhinoObject;
        }

        public event EventHandler ObjectCopyEvent;
        protected virtual void SaveData(S3DWatcherData e)
        {
            // The stored Oid is read before it is overwritten below; reversing the order would
            // lose the source id.
            var storedOid = S3DDocument.GetUserString(e.ObjectId, _Oid);

            if (!string.IsNullOrEmpty(storedOid) && Guid.TryParse(storedOid, out var guid) && guid != e.ObjectId)
            {
                // The sender passed is the boxed S3DWatcherData, not the watcher.
                ObjectCopyEvent?.Invoke(e, new EventArgs());
                var data = new NorvirenUserData()
                {
                    SourceOid = guid
                };

                e.TheObject.UserData.Add(data);
            }

            S3DDocument.SetUserString(e.ObjectId, _Oid, string.Format("{0}", e.ObjectId));
        }
        #endregion

        #region Events
        private void RhinoDoc_AddRhinoObject(object sender, RhinoObjectEventArgs e)
        {
            SaveData(new S3DWatcherData(e.ObjectId, e.TheObject));
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            Disable();
        }
        #endregion
    }

    public class NorvirenUserData : UserData
    {
        public Guid SourceOid { get; set; }
        public NorvirenUserData()
        {
        }
    }

    public struct S3DWatcherData
    {
        public Guid ObjectId { get; set; }
        public RhinoObject TheObject { get; set; }

        public S3DWatcherData(Guid objId, RhinoObject obj)
        {
            ObjectId = objId;
            TheObject = obj;
        }
    }
}
