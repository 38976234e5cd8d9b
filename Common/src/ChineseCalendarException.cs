/*
 * Declares a serializable exception type that adds no state; each constructor just passes its
 * message and any inner exception to the matching base Exception constructor.
 */
using System;
namespace Common
{
    [Serializable]
    public class ChineseCalendarException : Exception
    {
        public ChineseCalendarException(string msg)
            : base(msg)
        {

        }
        public ChineseCalendarException()
            : base()
        {

        }

        public ChineseCalendarException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
}
