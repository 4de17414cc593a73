/*
 * Event arguments that carry the outcome of one asynchronous organization service call: the raw
 * results array, plus the error, cancelled flag and user state kept by AsyncCompletedEventArgs.
 * Each Result property first lets the base class throw if the call failed or was cancelled, and
 * only then casts the first array element to the operation's return type. Reading Result is
 * therefore how a completion handler both checks for failure and gets the value.
 */
using System;
using System.ComponentModel;

namespace Microsoft.Xrm.Sdk
{
    public class CreateCompletedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Results as the call delivered them; only element 0 is ever read.
        /// </summary>
        private object[] results;

        public CreateCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public Guid Result
        {
            get
            {
                // Throws a TargetInvocationException wrapping Error when the call failed, or an
                // InvalidOperationException when it was cancelled, so the cast below runs only
                // after success.
                base.RaiseExceptionIfNecessary();
                // A null array throws NullReferenceException and an empty one
                // IndexOutOfRangeException here, rather than returning a default.
                return ((Guid)(this.results[0]));
            }
        }
    }

    public class RetrieveCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        public RetrieveCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public Entity Result
        {
            get
            {
                base.RaiseExceptionIfNecessary();
                return ((Entity)(this.results[0]));
            }
        }
    }

    public class ExecuteCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        public ExecuteCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public OrganizationResponse Result
        {
            get
            {
                base.RaiseExceptionIfNecessary();
                return ((OrganizationResponse)(this.results[0]));
            }
        }
    }

    public class RetrieveMultipleCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        public RetrieveMultipleCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public EntityCollection Result
        {
            get
            {
                base.RaiseExceptionIfNecessary();
                return ((EntityCollection)(this.results[0]));
            }
        }
    }
}
