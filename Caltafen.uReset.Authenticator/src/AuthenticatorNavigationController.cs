/*
 * Builds and owns the authenticator's pages and navigation stack on top of
 * NavigationControllerBase. It creates one instance of each of the four views, points Navigator at
 * a new NavigationPage and records the starting view type in PageStack. Initialize picks the start
 * page from whether a secret is stored, the enrollment entry always starts on setup, and
 * InitializeForView restarts on any registered view with a one-entry stack.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Caltafen.uReset.Mobile.Services;
using Xamarin.Forms;

namespace Caltafen.uReset.Authenticator
{
    public class AuthenticatorNavigationController : NavigationControllerBase<AuthenticatorSettings>
    {
        /// <summary>
        /// Root page of the latest Initialize or InitializeForView call; App compares it with the
        /// current page. InitializeWithParameterizedEnrollmentInformation does not set it.
        /// </summary>
        public ContentPage InitialStartPage { get; private set; }
        public override void Initialize(AuthenticatorSettings settings, IViewModelResolver<AuthenticatorSettings> viewModelResolver)
        {
            SetupViews(viewModelResolver);

            ContentPage startPage;
            // Null settings or an empty secret start on setup; any stored secret starts on the
            // code page.
            if (string.IsNullOrEmpty(settings?.Secret))
            {
                startPage = Views[ViewType.SetupView];
                PageStack.Add(ViewType.SetupView);
            }
            else
            {
                startPage = Views[ViewType.GenerateCodeView];
                PageStack.Add(ViewType.GenerateCodeView);
            }
            InitialStartPage = startPage;
            Navigator = new NavigationPage(startPage);
        }

        /// <summary>
        /// Any failure while building the views is written to debug output and rethrown unchanged.
        /// </summary>
        private void SetupViews(IViewModelResolver<AuthenticatorSettings> viewModelResolver)
        {
            try
            {
                Views.Add(ViewType.EnrollmentInformationView, new InformationView(viewModelResolver));
                Views.Add(ViewType.GenerateCodeView, new GenerateCodeView(viewModelResolver));
                Views.Add(ViewType.SetupView, new SetupSecretView(viewModelResolver));
                Views.Add(ViewType.LogView, new AuthenticatorLogView(viewModelResolver));
            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
                throw;
            }
        }

        public void InitializeWithParameterizedEnrollmentInformation(AuthenticatorSettings data, 
            IViewModelResolver<AuthenticatorSettings> viewModelResolver, 
           ParameterizedEnrollmentInformation enrollmentInformation)
        {
            // The setup view model receives the enrollment data here, so its OnLoad saves that
            // secret once the setup page loads.
            var setupVm = viewModelResolver.GetViewModel(ViewType.SetupView) as SetupVm;
            setupVm?.SetParameterizedEnrollmentInformation(enrollmentInformation);

            SetupViews(viewModelResolver);
            var startPage = Views[ViewType.SetupView];
            PageStack.Add(ViewType.SetupView);
            Navigator = new NavigationPage(startPage);
        }
        public void InitializeForView(ViewType view)
        {
            var startPage = Views[view];
            // PageStack is replaced rather than appended to, and InitialStartPage is updated, so
            // App's later comparisons treat this view as the start page.
            PageStack = new List<ViewType>{view};
            Navigator = new NavigationPage(startPage);
            InitialStartPage = startPage;
        }
    }
}
