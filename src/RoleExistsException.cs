/*
 * Defines the exception raised when a role already exists, with the standard constructor set
 * including binary serialization support.
 */
using System;

namespace Portals.Models
{
    [Serializable]
    public class RoleExistsException : Exception
    {
        public RoleExistsException() { }
        public RoleExistsException(string message) : base(message) { }
        public RoleExistsException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Rebuilds the exception from serialized data during deserialization.
        /// </summary>
        protected RoleExistsException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context)
        { }
    }
}
