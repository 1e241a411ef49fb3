using System;

namespace UnityEngine.PostProcessing
{
    /// <summary>
    /// These attributes only carry data for the inspector; PropertyAttribute subclasses are read by
    /// editor drawers.
    /// </summary>
    public sealed class GetSetAttribute : PropertyAttribute
    {
        public readonly string name;
        /// <summary>
        /// Public and mutable, unlike name, so it can be changed after construction.
        /// </summary>
        public bool dirty;

        public GetSetAttribute(string name)
        {
            this.name = name;
        }
    }

    public sealed class MinAttribute : PropertyAttribute
    {
        /// <summary>
        /// Stored lower bound for the decorated field.
        /// </summary>
        public readonly float min;

        public MinAttribute(float min)
        {
            this.min = min;
        }
    }

    /// <summary>
    /// Attribute used to make a float or Vector drawn as a 3-way trackball in the inspector
    /// </summary>
    public sealed class TrackballAttribute : PropertyAttribute
    {
        public readonly string method;

        /// <summary>
        /// The attribute constructor.
        /// </summary>
        /// <param name="method">The name of the method in PostProcessingComponentBase to provide data for this Trackball.</param>
        public TrackballAttribute(string method)
        {
            this.method = method;
        }
    }

    /// <summary>
    /// Attribute used to group multiple trackball properties into one row.
    /// </summary>
    public sealed class TrackballGroupAttribute : PropertyAttribute
    {
        /// <summary>
        /// Marker with no data; grouping comes from the attribute's presence alone.
        /// </summary>
        public TrackballGroupAttribute() { }
    }
}
