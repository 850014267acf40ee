using Microsoft.CognitiveServices.Speech;
using Recognition.Interfaces;

namespace Recognition
{
    // Helper converter functions
    internal static class CancellationErrorCodeConverter
    {
        /// <summary>
        /// Maps Speech SDK cancellation codes to this project's own enum so callers do not depend
        /// on the SDK type. RuntimeError and any code not listed here, including values added in
        /// later SDK releases, map to RuntimeError.
        /// </summary>
        public static CancellationErrors ToCancellationErrors(CancellationErrorCode errorCode)
        {
            CancellationErrors cancellationErrors = CancellationErrors.RuntimeError;

            switch (errorCode)
            {
                case CancellationErrorCode.NoError: cancellationErrors= CancellationErrors.NoError; break;
                case CancellationErrorCode.AuthenticationFailure: cancellationErrors= CancellationErrors.AuthenticationFailure; break;
                case CancellationErrorCode.BadRequest: cancellationErrors= CancellationErrors.BadRequest; break;
                case CancellationErrorCode.TooManyRequests: cancellationErrors= CancellationErrors.TooManyRequests; break;
                case CancellationErrorCode.Forbidden: cancellationErrors= CancellationErrors.Forbidden; break;
                case CancellationErrorCode.ConnectionFailure: cancellationErrors= CancellationErrors.ConnectionFailure; break;
                case CancellationErrorCode.ServiceTimeout: cancellationErrors= CancellationErrors.ServiceTimeout; break;
                case CancellationErrorCode.ServiceError: cancellationErrors= CancellationErrors.ServiceError; break;
                case CancellationErrorCode.ServiceUnavailable: cancellationErrors= CancellationErrors.ServiceUnavailable; break;
                case CancellationErrorCode.RuntimeError:
                default: cancellationErrors= CancellationErrors.RuntimeError; break;
            }
        
            return cancellationErrors;
        }
    }
}
