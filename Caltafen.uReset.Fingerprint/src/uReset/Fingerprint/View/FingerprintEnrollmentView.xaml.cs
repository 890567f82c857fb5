/*
 * Backs the enrollment page: it resolves and binds its view model, forwards appearing and
 * disappearing to it, and sweeps LoadingLayout while the view model reports IsWorking.
 * VmPropertyChanged sets _isLoading and starts the animation, whose callbacks read that flag on
 * every frame and at every cycle end, so clearing it ends the sweep after the current cycle.
 */
using Caltafen.uReset.Mobile.Services;
using Caltafen.uReset.Mobile.Services.Interface;
using System;
using Xamarin.Forms;

namespace Caltafen.uReset.Fingerprint.View
{
    public partial class FingerprintEnrollmentView : ContentPage
    {
        private readonly IDeviceSizeProvider _deviceSizeProvider;
        private readonly FingerprintEnrollmentViewModel _vm;
        /// <summary>
        /// Shared by VmPropertyChanged and the animation callbacks; true makes frames move
        /// LoadingLayout and the animation repeat.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// Milliseconds; each animation cycle lasts AnimationTime + 100, that is 5100 ms.
        /// </summary>
        const uint AnimationTime = 5000;

        public FingerprintEnrollmentView(IViewModelResolver<FingerprintSettings> viewModelResolver)
        {
            _deviceSizeProvider = DependencyService.Get<IDeviceSizeProvider>();
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // The as cast yields null for any other view model type, and the subscription below
            // would then throw.
            _vm = viewModelResolver.GetViewModel(ViewType.FingerprintEnrollmentView) as FingerprintEnrollmentViewModel;
            BindingContext = _vm;
            _vm.PropertyChanged += VmPropertyChanged;
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            base.LayoutChildren(x, y, width, height);
            ViewHelper.LayoutLoadingLayout(LoadingLayout, _deviceSizeProvider.GetDeviceHeight(), _deviceSizeProvider.GetDeviceWidth());

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Tracer.Instance.LogMessage("Authentication View, Page Lifecycle OnAppearing");
            _vm.OnLoad();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Tracer.Instance.LogMessage("Authentication View, Page Lifecycle OnDisappearing");
            _vm.OnDisapearing();

        }

        private void InformationButtonClicked(object sender, EventArgs args)
        {
            _vm.InformationToolbarCommand.Execute(sender);
        }

        private void StartLoadingAnimation()
        {
            LoadingLayout.IsVisible = true;
            LoadingLazer.IsVisible = true;
            var deviceHeight = _deviceSizeProvider.GetDeviceHeight();
            var deviceWidth = _deviceSizeProvider.GetDeviceWidth();
            ViewHelper.LayoutLoadingLayout(LoadingLayout, deviceHeight, deviceWidth);

            // val runs from 0 to 1 over one cycle; repeat is asked at each cycle end, so the sweep
            // continues only while _isLoading is true.
            LoadingLayout.Animate("AnimateLoadingBackground",
                new Animation(val =>
                    {
                        // A size read before the page is measured can be 0, so it is read again on
                        // later frames until nonzero.
                        if (deviceWidth == 0)
                        {
                            deviceWidth = _deviceSizeProvider.GetDeviceWidth();
                        }

                        if (deviceHeight == 0)
                        {
                            deviceHeight = _deviceSizeProvider.GetDeviceHeight();
                        }
                        if (_isLoading)
                        {
                            // Example: height 800 and val 0.25 give y 200 and h 600, so the top
                            // edge moves down while the bottom stays at 800.
                            var y = deviceHeight * val;
                            var h = deviceHeight - y;
                            var newPosition = new Rectangle(0, y, deviceWidth, h);
                            LoadingLayout.Layout(newPosition);
                        }
                        else
                        {
                            // Once loading stops mid-cycle, the remaining frames hold the default
                            // layout until the cycle ends.
                            ViewHelper.LayoutLoadingLayout(LoadingLayout, deviceHeight, deviceWidth);
                        }
                    },
                    start: 0.0,
                    end: 1.0,
                    easing: null,
                    finished: null),
                finished: (val, b) => { },
                length: AnimationTime + 100, repeat: () => _isLoading);
        }

        public void ForceOnLoad()
        {
            _vm.OnLoad();
        }

        private void VmPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsWorking"))
            {
                if (!_isLoading && _vm.IsWorking)
                {
                    StartLoadingAnimation();
                    // Set after starting so the new animation's frames move the layout and its
                    // cycles repeat.
                    _isLoading = true;
                }
                else if (_isLoading && !_vm.IsWorking)
                {

                    _isLoading = false;
                    ViewHelper.LayoutLoadingLayout(LoadingLayout, _deviceSizeProvider.GetDeviceHeight(), _deviceSizeProvider.GetDeviceWidth());
                    LoadingLazer.IsVisible = false;
                }
                else if (_vm.IsWorking)
                {
                    // Already animating and still working: only the flag is kept, so no second
                    // animation starts.
                    _isLoading = true;
                }
                else
                {
                    // Not animating and not working: the layout is still reset and LoadingLazer
                    // hidden.
                    _isLoading = false;
                    ViewHelper.LayoutLoadingLayout(LoadingLayout, _deviceSizeProvider.GetDeviceHeight(), _deviceSizeProvider.GetDeviceWidth());
                    LoadingLazer.IsVisible = false;
                }
            }
        }
    }
}
