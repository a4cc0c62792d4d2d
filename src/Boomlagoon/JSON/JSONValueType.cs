using System;

namespace Boomlagoon.JSON
{
    /// <summary>
    /// Specifies a JSON value's data type.
    /// </summary>
    public enum JSONValueType
    {
        /// <summary>
        /// The represented data is a string.
        /// </summary>
        String,

        /// <summary>
        /// The represented data is numeric.
        /// </summary>
        Number,

        /// <summary>
        /// The represented data is an object. Each JSON object is represented by an instance of type <see cref="JSONObject"/>.
        /// </summary>
        Object,

        /// <summary>
        /// The represented data is an array. Each array value is represented by an instance of type <see cref="JSONArray"/>.
        /// </summary>
        Array,

        /// <summary>
        /// The represented data is a Boolean value.
        /// </summary>
        Boolean,

        /// <summary>
        /// The represented data is null.
        /// </summary>
        Null
    }
}
