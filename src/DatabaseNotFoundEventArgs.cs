/*
 * Packages a connection string and an exception into event arguments, which the raiser builds once
 * and each handler only reads.
 */
using System;

namespace DatabaseInterface
{
    public class DatabaseNotFoundEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; private set; }
        public string ConnectionString { get; private set; }
        /// <summary>
        /// The private setters mean these two assignments are the only place either value is set.
        /// </summary>
        public DatabaseNotFoundEventArgs(string connectionString, Exception exceptionObject)
        {
            ConnectionString = connectionString;
            ExceptionObject = exceptionObject;
        }
    }
}
