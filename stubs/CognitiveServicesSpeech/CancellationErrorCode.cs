// Stand-in for the Speech SDK's CancellationErrorCode (Microsoft.CognitiveServices.Speech).
namespace Microsoft.CognitiveServices.Speech
{
    public enum CancellationErrorCode
    {
        NoError,
        AuthenticationFailure,
        BadRequest,
        TooManyRequests,
        Forbidden,
        ConnectionFailure,
        ServiceTimeout,
        ServiceError,
        ServiceUnavailable,
        RuntimeError
    }
}
