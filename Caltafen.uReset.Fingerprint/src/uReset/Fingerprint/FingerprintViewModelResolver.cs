/*
 * Creates exactly one view model per fingerprint view up front and hands back the same instance on
 * every lookup. All four view models receive the shared services and settings. The scanner,
 * signer, web client, application closer and push provider go only to the view models that take
 * them. A lookup for any other view type throws.
 */
using System;
using System.Collections.Generic;
using Caltafen.uReset.Mobile.Services;
using Caltafen.uReset.Mobile.Services.Interface;

namespace Caltafen.uReset.Fingerprint
{
    public class FingerprintViewModelResolver : IViewModelResolver<FingerprintSettings>
    {
        private readonly Dictionary<ViewType, ViewModelBase<FingerprintSettings>> _viewModels =
            new Dictionary<ViewType, ViewModelBase<FingerprintSettings>>();

        public FingerprintViewModelResolver(MobileApplicationServices<FingerprintSettings> services, 
            FingerprintSettings data, IQrCodeScanner qrCodeScanner, 
            IVersionProvider versionProvider, IKeyPairGenerator keyPairGenerator, 
            ISignatureCreator signatureCreator, IWebApiClient webApiClient, 
            ICertifcatePinningPersister certifcatePinningPersister,
            IApplicationCloser applicationCloser, IFingerprintHardwareChecker fingerprintHardwareChecker,
            IPushNotificationProvider pushNotificationProvider)
        {
            // Dictionary.Add throws on a duplicate key, so each view type is registered once,
            // here.
            _viewModels.Add(ViewType.FingerprintEnrollmentView, new FingerprintEnrollmentViewModel(services, data, 
                qrCodeScanner, keyPairGenerator, signatureCreator, webApiClient, 
                applicationCloser, fingerprintHardwareChecker, pushNotificationProvider));
            _viewModels.Add(ViewType.FingerprintAuthenticationView, 
                new FingerprintAuthenticationViewModel(services, data, signatureCreator, 
                    webApiClient, applicationCloser, qrCodeScanner));
            _viewModels.Add(ViewType.FingerprintInformationView, 
                new FingerprintInformationViewModel(services, data, versionProvider));
            _viewModels.Add(ViewType.FingerprintLogView, new FingerprintLogViewModel(services, data, pushNotificationProvider));
        }

        public ViewModelBase<FingerprintSettings> GetViewModel(ViewType view)
        {
            // Because instances are cached, state set on a view model, such as the enrollment
            // parameters from the navigation controller, stays with it for later lookups.
            if (_viewModels.TryGetValue(view, out ViewModelBase<FingerprintSettings> viewModel))
            {
                return viewModel;
            }

            throw new Exception("No View Model for the provided type was found.");
        }
    }
}
