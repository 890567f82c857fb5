/*
 * Creates one view model per view type at construction and hands them out by type, so the views
 * and App share the same instances and the same settings object. Each of the four view models
 * receives only the services it takes. Asking for a type that was never registered throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Caltafen.uReset.Mobile.Services;

namespace Caltafen.uReset.Authenticator
{
    public class AuthenticatorViewModelResolver : IViewModelResolver<AuthenticatorSettings>
    {
        private readonly Dictionary<ViewType, ViewModelBase<AuthenticatorSettings>> _viewModels = new Dictionary<ViewType, ViewModelBase<AuthenticatorSettings>>();
        public AuthenticatorViewModelResolver(MobileApplicationServices<AuthenticatorSettings> services, AuthenticatorSettings settings, IHmacSha1Hasher hmacSha1Hasher,  IQrCodeScanner qrCodeScanner, ICopyToClipboard copyToClipboard , IVersionProvider versionProvider)
        {
            // Any failure while constructing the view models is written to debug output and
            // rethrown.
            try
            {
                _viewModels.Add(ViewType.SetupView, new SetupVm(services, settings, hmacSha1Hasher, qrCodeScanner));
                _viewModels.Add(ViewType.GenerateCodeView, new CodeVm(services, settings, hmacSha1Hasher, copyToClipboard));
                _viewModels.Add(ViewType.EnrollmentInformationView, new InfoVm(services, settings, versionProvider));
                _viewModels.Add(ViewType.LogView, new LogVm(services, settings));
            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
                throw;
            }
        }

        public ViewModelBase<AuthenticatorSettings> GetViewModel(ViewType view)
        {
            // An unknown view type throws a general Exception instead of returning null.
            if (_viewModels.TryGetValue(view, out ViewModelBase<AuthenticatorSettings> viewModel))
            {
                return viewModel;
            }

            throw new Exception("No View Model for the provided type was found.");
        }
    }
}
