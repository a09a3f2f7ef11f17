/*
 * Gates features by number. A subclass passes a NorvirenFeatures value, and the constructor and
 * Check() throw MissingNorvirenFeatureException unless Init52 or Init53 has put that number into
 * the static list shared by all instances. Those Init methods must therefore run first.
 */
using System;
using System.Collections.Generic;
using Gma.System.MouseKeyHook;
using Rhino;
using Rhino.Input;
using Rhino.Input.Custom;

namespace MitaRex
{
    public abstract class NorvirenBase
    {
        protected bool CheckFeature { get; set; } = true;
        protected IKeyboardMouseEvents GlobalHook;

        protected RhinoDoc CurrentDocument => RhinoDoc.ActiveDoc;
        protected int FeatureId { get; private set; }
        protected static List<int> IsActive { get; private set; } = new List<int>();

        protected NorvirenBase(NorvirenFeatures featureId)
        {
            FeatureId = (int)featureId;
            Check();
        }

        public static void Init53()
        {
            IsActive.Add(53);
        }

        public static void Init52()
        {
            IsActive.Add(52);
        }

        protected void Check()
        {
            // Setting CheckFeature to false cannot skip the constructor check, because the base
            // constructor runs before a subclass could set it.
            if (CheckFeature && !IsActive.Contains(FeatureId))
                throw new MissingNorvirenFeatureException();
        }
    }

    public class MissingNorvirenFeatureException : Exception
    {
        public MissingNorvirenFeatureException() :
            base("You are not enabled to use this method.")
        { }
    }
}
