/*
 * Holds the title and message of an error that a view model asks its view to display through
 * RequestShowError.
 */
using System;

namespace GetVoices.ViewModels.Events
{
    public class RequestShowErrorEventArgs : EventArgs
    {
        public RequestShowErrorEventArgs(string errorTitle, string errorText)
        {
            ErrorTitle = errorTitle;
            ErrorText = errorText;
        }

        public string ErrorText { get; set; }
        public string ErrorTitle { get; set; }
    }
}
