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
        /// later SDK releases, map to UNKNOWN.
        /// </summary>
        public static CancellationErrors ToCancellationErrors(CancellationErrorCode errorCode)
        {
            CancellationErrors cancellationErrors = CancellationErrors.CANCELLATIONERRORCODE_UNKNOWN;

            switch (errorCode)
            {
                case CancellationErrorCode.NoError: cancellationErrors= CancellationErrors.CANCELLATIONERRORCODE_NOERROR; break;
                case CancellationErrorCode.AuthenticationFailure: cancellationErrors= CancellationErrors.CANCELLATIONERRORCODE_AUTHENTICATIONFAILURE; break;
                case CancellationErrorCode.BadRequest: cancellationErrors= CancellationErrors.CANCELLATIONERRORCODE_BADREQUEST; break;
                case CancellationErrorCode.TooManyRequests: cancellationErrors= CancellationErrors.CANCELLATIONERRORCODE_TOOMANYREQUESTS; break;
                case CancellationErrorCode.Forbidden: cancellationErrors= CancellationErrors.CANCELLATIONERRORCODE_FORBIDDEN; break;
                case CancellationErrorCode.ConnectionFailure: cancellationErrors= CancellationErrors.CANCELLATIONERRORCODE_CONNECTIONFAILURE; break;
                case CancellationErrorCode.ServiceTimeout: cancellationErrors= CancellationErrors.CANCELLATIONERRORCODE_SERVICETIMEOUT; break;
                case CancellationErrorCode.ServiceError: cancellationErrors= CancellationErrors.CANCELLATIONERRORCODE_SERVICEERROR; break;
                case CancellationErrorCode.ServiceUnavailable: cancellationErrors= CancellationErrors.CANCELLATIONERRORCODE_SERVICEUNAVAILABLE; break;
                case CancellationErrorCode.RuntimeError:
                default: cancellationErrors= CancellationErrors.CANCELLATIONERRORCODE_UNKNOWN; break;
            }
        
            return cancellationErrors;
        }
    }
}
