using System;
using System.Linq;

namespace JigLibX
{
    /// <summary>
    /// Exception class for the JigLibX Physic library.
    /// Currently it makes no diference from a usual Exception class but can be modified in the future..
    /// </summary>
    public class JigLibXException : Exception
    {
        /// <summary>
        /// Initialize a new JigLibbX Exception class.
        /// </summary>
        public JigLibXException()
            :base("JigLibX Physic Library has thrown an Exception.")
        {
        }

        /// <summary>
        /// Initialize a new JigLibbX Exception class.
        /// </summary>
        public JigLibXException(string message)
            :base(message)
        {
        }

        /// <summary>
        /// Initialize a new JigLibbX Exception class.
        /// </summary>
        public JigLibXException(string message, Exception innerException)
            :base(message, innerException)
        {
        }
    }
}
