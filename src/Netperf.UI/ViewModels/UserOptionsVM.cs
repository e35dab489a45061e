/*
 * Dialog conductor that holds two option pages, CEIPVM and ProblemReportingOptionsVM, and shows
 * the first one on open. AcceptChanges copies both pages' values into the shared config and
 * closes. CancelChanges closes without writing, so edits live only in the page view models until
 * they are accepted.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using NetPerf.Common.Configuration;

namespace Netperf_UI.ViewModels
{
    class UserOptionsVM : Conductor<Screen>.Collection.OneActive
    {
        public bool CanAcceptChanges
        {
            // Assumes exactly one ProblemReportingOptionsVM among Items, because Single throws
            // otherwise. Acceptance is blocked while the email rule fails.
            get { return ((ProblemReportingOptionsVM)Items.Single(i => i is ProblemReportingOptionsVM)).Validate().IsValid; }
        }

        private readonly IAppConfig _config;

        public UserOptionsVM(IAppConfig config)
        {
            System.Diagnostics.Contracts.Contract.Requires(config != null);
            _config = config;

            Items.Add(IoC.Get<CEIPVM>());
            Items.Add(IoC.Get<ProblemReportingOptionsVM>());

            ActivateItem(Items.First()); // Set activeitem to display default
        }
        
        public void AcceptChanges()
        {
            // Invalid input leaves the config untouched and the dialog open.
            if (!CanAcceptChanges)
                return;

            var ceipVM = (CEIPVM)Items.Single(i => i is CEIPVM);
            _config.ParticipateInCEIP = ceipVM.ParticipateInCEIP;

            var probVM = (ProblemReportingOptionsVM)Items.Single(i => i is ProblemReportingOptionsVM);
            var probOpt = _config.ProblemReportingOptions;
            probOpt.CanContactForInfo = probVM.CanContactForInfo;
            probOpt.ContactOption = probVM.ContactOption;
            probOpt.UserEmail = probVM.UserEmail;
            
            TryClose();
        }

        public void CancelChanges()
        {
            TryClose();
        }
    }
}
