/*
 * Carries the result of an asynchronous call to the update service. A generic base holds the raw
 * result array, and each small subclass fixes its type for one service operation (version, version
 * history or a yes/no answer). A handler reads Result, which first checks for cancellation or
 * error and then casts the first result.
 */
namespace Insight.AutoUpdating
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Result of an asynchronous call of the update service: the first of the call's results,
    /// read through Result, which rethrows the call's error.
    /// </summary>
    public class UpdateServiceCompletedEventArgs<T> : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Kept as delivered; only element 0 is ever read.
        /// </summary>
        private readonly object[] results;

        public UpdateServiceCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public T Result
        {
            get
            {
                // Throws InvalidOperationException if the call was cancelled, and
                // TargetInvocationException wrapping Error if it failed, before any result is
                // touched.
                RaiseExceptionIfNecessary();
                // The cast assumes element 0 holds a T, or is null for reference types.
                return (T)results[0];
            }
        }
    }

    /// <summary>
    /// Result is the single version returned by the service.
    /// </summary>
    public class LatestVersionCompletedEventArgs : UpdateServiceCompletedEventArgs<Detect3DVersion>
    {
        public LatestVersionCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public class LatestProductVersionCompletedEventArgs : UpdateServiceCompletedEventArgs<AppVersion>
    {
        public LatestProductVersionCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public class GetVersionHistoryCompletedEventArgs : UpdateServiceCompletedEventArgs<Detect3DVersion[]>
    {
        public GetVersionHistoryCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    /// <summary>
    /// Result is an array of product versions.
    /// </summary>
    public class GetProductVersionHistoryCompletedEventArgs : UpdateServiceCompletedEventArgs<AppVersion[]>
    {
        public GetProductVersionHistoryCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    /// <summary>
    /// Result is the service's boolean answer.
    /// </summary>
    public class UpdateLatestVersionCompletedEventArgs : UpdateServiceCompletedEventArgs<bool>
    {
        public UpdateLatestVersionCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public class UpdateLatestProductVersionCompletedEventArgs : UpdateServiceCompletedEventArgs<bool>
    {
        public UpdateLatestProductVersionCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
}
