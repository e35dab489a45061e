/*
 * Screen view model that carries a message text and uses the optional title as its DisplayName,
 * both set once in the constructor.
 */
using Caliburn.Micro;
using Netperf_UI.Aspects;

namespace Netperf_UI.ViewModels
{
    [IgnorePropertyChanged]
    class MessageWindowVM : Screen
    {
        public string Message { get; private set; }

        public MessageWindowVM(string message, string title = null)
        {
            System.Diagnostics.Contracts.Contract.Requires(message != null);
            Message = message;
            DisplayName = title;
        }
    }
}
