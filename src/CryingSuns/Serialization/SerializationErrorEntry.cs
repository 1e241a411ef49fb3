using System;

namespace CryingSuns.Serialization
{
    /// <summary>
    /// One error met while loading or promoting a save: where, what kind, and the exception if any.
    /// </summary>
    public class SerializationErrorEntry
    {
        public string message;
        public Exception exception;
        public SerializationErrorType errorType;

        /// <summary>
        /// Example: "[UnknownErrorType] Loading error (msg)". The parenthesised part appears only
        /// when an exception is attached.
        /// </summary>
        public override string ToString()
        {
            return "[" + errorType + "] " + message + (exception != null ? " (" + exception.Message + ")" : "");
        }
    }
}
