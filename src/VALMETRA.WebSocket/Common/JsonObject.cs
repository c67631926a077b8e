using System;
using System.Linq;
using VALMETRA.Tools;
using Newtonsoft.Json;

namespace VALMETRA.WebSocket.Common
{
    /// <summary>
    /// Describes a Json Object
    /// </summary>
    public class JsonObject : SerializableObjList
    {
        /// <summary>
        /// The Json string message
        /// </summary>
        SerializableString JsonMessage;

        /// <summary>
        /// Constructor
        /// </summary>
        public JsonObject()
        {
            // The field is set before Add so the serialized list never holds a null string.
            JsonMessage = "";
            Add(() => JsonMessage);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="JsonMessage"></param>
        public JsonObject(string JsonMessage)
        {
            // This assignment converts the string to the serializable type.
            this.JsonMessage = JsonMessage;
            // The field is registered through a lambda, so the list sees the value of the field at
            // serialization time.
            Add(() => this.JsonMessage);
        }

        /// <summary>
        /// Get a structure from this Json object
        /// </summary>
        /// <typeparam name="TYPE">Type of the structure</typeparam>
        /// <returns></returns>
        public TYPE Get<TYPE>()
        {
            // This deserializes the raw JSON each time it is called, and an empty message gives
            // the default of the type.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<TYPE>(JsonMessage);
        }
    }
}
