/*
 * Adds two view-facing events, RequestClose and RequestShowError, to ObservableObject. Subclasses
 * raise them through protected helpers, and with no subscriber the helpers do nothing.
 */
using GetVoices.ViewModels.Events;
using System;

namespace GetVoices.ViewModels
{
    public abstract class ViewModelBase : ObservableObject
    {
        public event EventHandler RequestClose;
        public event EventHandler<RequestShowErrorEventArgs> RequestShowError;

        protected void RaiseRequestClose()
        {
            RequestClose?.Invoke(this, EventArgs.Empty);
        }

        protected void RaiseRequestShowError(RequestShowErrorEventArgs e)
        {
            RequestShowError?.Invoke(this, e);
        }
    }
}
