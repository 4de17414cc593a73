/*
 * An exception type that only wraps a message and the exception that caused it.
 */
using System;

namespace CrmField.Win8App.Data
{
    public class ActivityDataSourceException : Exception
    {
        public ActivityDataSourceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
