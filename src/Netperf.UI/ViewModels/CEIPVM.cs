using Caliburn.Micro;
using NetPerf.Common.Configuration;
using System.Diagnostics.Contracts;

namespace Netperf_UI.ViewModels
{
    /// <summary>
    /// The Customer Experience Improvement Program page of the user options: whether the user
    /// takes part (<see cref="UserOptionsVM" /> stores it in the configuration on Accept).
    /// </summary>
    public class CEIPVM : Screen
    {
        public bool ParticipateInCEIP { get; set; }

        public CEIPVM(IAppConfig config)
        {
            Contract.Requires(config != null);
            DisplayName = "Customer Experience Improvement Program";
            // A copy of the setting; changing ParticipateInCEIP here does not change the
            // configuration object.
            ParticipateInCEIP = config.ParticipateInCEIP;
        }
    }
}
