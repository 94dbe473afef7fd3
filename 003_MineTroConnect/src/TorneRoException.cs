/*
 * Application exception that carries an optional message for the user alongside the technical one.
 * It also has a flag that every constructor sets to true, including the deserialization
 * constructor.
 */
using System;
using System.Runtime.Serialization;
namespace MineTro.Connect
{
    [Serializable()]
    public class TorneRoException : ApplicationException
    {
        public string UserMessage { get; set; }
        /// <summary>
        /// Stays true unless a caller sets it to false after construction.
        /// </summary>
        public bool LogError { get; set; }
        public TorneRoException()
        {
            LogError = true;
        }
        public TorneRoException(string message)
            : base(message)
        {
            LogError = true;
        }
        public TorneRoException(string message, Exception inner)
            : base(message, inner)
        {
            LogError = true;
        }
        protected TorneRoException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            LogError = true;
        }
    }
}
