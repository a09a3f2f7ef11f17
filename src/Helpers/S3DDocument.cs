/*
 * Wraps Newtonsoft JSON serialization and adds Guid extension methods that read and write user
 * strings on objects of the active Rhino document. Point lists and booleans are stored as JSON
 * text under a key, so LoadPointsList and GetBoolean read back what SavePointsList and SaveBoolean
 * wrote. The two serialization wrappers rethrow with the inner exception kept. The user-string
 * helpers swallow errors and return false, null or a default instead.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace MitaRex.Helpers
{
    public static class S3DDocument
    {
        public static T DeserializeObject<T>(string obj)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(obj);
            }
            catch (Exception e)
            {
                throw new Exception("DeserializeObject: " + e.Message, e);
            }
        }

        public static string SerializeObject<T>(T objectToSerialize)
        {
            try
            {
                return JsonConvert.SerializeObject(objectToSerialize);
            }
            catch (Exception e)
            {
                throw new Exception("SerializeObject: " + e.Message, e);
            }
        }

        public static bool DeleteUserString(this Guid objGuid, string key)
        {
            try
            {
                // An id not found in the active document leaves Object() null, which yields false.
                // The attribute change only reaches the document through CommitChanges.
                var rhObj = new ObjRef(RhinoDoc.ActiveDoc, objGuid);

                if (rhObj.Object() == null)
                    return false;

                var returnVal = rhObj.Object().Attributes.DeleteUserString(key);
                rhObj.Object().CommitChanges();

                return returnVal;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool SetUserString(this Guid objGuid, string key, string data)
        {
            try
            {
                bool returnVal = false;
                // Unlike the ObjRef-based helpers, this looks the object up directly in the
                // document's object table.
                RhinoObject rhObj = RhinoDoc.ActiveDoc.Objects.FindId(objGuid);

                if (rhObj != null)
                {
                    returnVal = rhObj.Attributes.SetUserString(key, data);
                    rhObj.CommitChanges();
                }

                return returnVal;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static System.Collections.Generic.List<Point3d> LoadPointsList(this Guid rhinoObjId, string key)
        {
            try
            {
                // GetUserString returns null for an empty id or an error, and an empty string when
                // the object is not found; both come back as null here. So does text that is not a
                // JSON array of points.
                var json = GetUserString(rhinoObjId, key);

                if (!string.IsNullOrEmpty(json))
                {
                    return JsonConvert.DeserializeObject<System.Collections.Generic.List<Point3d>>(json);
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        public static void SavePointsList(this Guid rhinoObjId, string key, System.Collections.Generic.IEnumerable<Point3d> points)
        {
            // A null sequence writes nothing. The SetUserString result is dropped, so a missing
            // object fails silently.
            if (points == null) return;

            string json = JsonConvert.SerializeObject(new System.Collections.Generic.List<Point3d>(points));

            SetUserString(rhinoObjId, key, json);
        }

        public static void SaveBoolean(this Guid rhinoObjId, string key, bool value)
        {
            // The value is stored as JSON, so the text is true or false.
            string json = JsonConvert.SerializeObject(value);

            SetUserString(rhinoObjId, key, json);
        }

        public static bool GetBoolean(this Guid rhinoObjId, string key, bool defaultValue = false)
        {
            try
            {
                var json = GetUserString(rhinoObjId, key);

                // A missing key, a missing object or unparsable text all give defaultValue. For
                // example, stored text abc makes DeserializeObject throw, and the catch returns
                // the default.
                if (!string.IsNullOrEmpty(json))
                {
                    return JsonConvert.DeserializeObject<bool>(json);
                }

                return defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// There are three results: null for Guid.Empty or any exception; the attribute value,
        /// which may itself be null for an unknown key, when the object exists; and string.Empty
        /// when it does not.
        /// </summary>
        public static string GetUserString(this Guid RhinoObjectId, string Key)
        {
            try
            {
                if (RhinoObjectId == Guid.Empty) return null;

                var rhObj = new ObjRef(RhinoDoc.ActiveDoc, RhinoObjectId);

                if (rhObj == null) return null;

                if (rhObj.Object() != null)
                {
                    return rhObj.Object().Attributes.GetUserString(Key);
                }
            }
            catch
            {
                return null;
            }

            return string.Empty;
        }

        public static bool ReadData(Guid objGuid, ref string data, string key)
        {
            try
            {
                var rhObj = new ObjRef(RhinoDoc.ActiveDoc, objGuid);

                if (rhObj == null) return false;

                // When the object is missing, Object() is null and the resulting exception is
                // caught, so this returns false and leaves data unchanged. Success needs non-empty
                // text.
                data = rhObj.Object().Attributes.GetUserString(key);

                if (!string.IsNullOrEmpty(data))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Follows the same steps as DeleteUserString but writes the value instead, and returns
        /// false for an id that does not resolve.
        /// </summary>
        public static bool SetData(Guid objGuid, string data, string key, string Name = null)
        {
            try
            {
                var rhObj = new ObjRef(RhinoDoc.ActiveDoc, objGuid);

                if (rhObj.Object() == null)
                    return false;

                var returnVal = rhObj.Object().Attributes.SetUserString(key, data);
                rhObj.Object().CommitChanges();

                return returnVal;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
