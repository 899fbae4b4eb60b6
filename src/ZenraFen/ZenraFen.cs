using System;

namespace ZenraFen
{
    /// <summary>
	/// Marks a property that should not be serialized to the project file
	/// </summary>
    public class NoSerializeAttribute : Attribute
    { }

    /// <summary>
	/// Passed by the serializers in an exceptional event.
	/// </summary>
    public class SerializerException : Exception
    {
        /// <summary>
        /// standard exception constructor
        /// </summary>
        /// <param name="s">the exceptional reason</param>
        public SerializerException(string s) : base(s) { }
    }
}
