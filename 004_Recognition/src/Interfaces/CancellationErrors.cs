namespace Recognition.Interfaces
{
    /// <summary>
    /// Defines error types when the task has finished execution prematurely.
    /// </summary>
    public enum CancellationErrors
    {
        /// <summary>
        /// The task finished successfully without canceling.
        /// </summary>
        NoError = 0,

        /// <summary>
        /// Authentication failure.
        /// </summary>
        AuthenticationFailure = 1,

        /// <summary>
        /// Bad request error.
        /// </summary>
        BadRequest = 2,

        /// <summary>
        /// Too many requests error.
        /// </summary>
        TooManyRequests = 3,

        /// <summary>
        /// Forbidden.
        /// </summary>
        Forbidden = 4,

        /// <summary>
        /// Connection to the service failed.
        /// </summary>
        ConnectionFailure = 5,

        /// <summary>
        /// Timeout error.
        /// </summary>
        ServiceTimeout = 6,

        /// <summary>
        /// A service error occurred.
        /// </summary>
        ServiceError = 7,

        /// <summary>
        /// Service unavailable error.
        /// </summary>
        ServiceUnavailable = 8,

        /// <summary>
        /// A runtime error occurred.
        /// </summary>
        RuntimeError = 9,

        /// <summary>
        /// Key service error.
        /// </summary>
        KeyServiceError = 10,
    }
}
