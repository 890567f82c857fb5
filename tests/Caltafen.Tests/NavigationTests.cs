/*
 * Drives a Xamarin.Forms navigation controller on an emulated phone. A test subclass registers
 * three pages and starts both its recorded stack and the NavigationPage at SetupView. A launcher
 * activity builds that controller and publishes it through a static field. The test constructor
 * launches the app and waits for the first page, so each test starts at SetupView. Tests post
 * navigation calls to the phone's main thread, then wait until the shown page, the recorded stack
 * and the navigator's depth all agree.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.StandIn;
using Caltafen.uReset.Mobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Caltafen.Tests
{
    public class NavigationTests
    {
        /// <summary>
        /// PageStack must start with the same root as the NavigationPage, because Shows compares
        /// its count with the navigator's depth.
        /// </summary>
        private class Navigation : NavigationControllerBase<object>
        {
            public override void Initialize(object data, IViewModelResolver<object> viewModelResolver)
            {
                foreach (var view in new[] { ViewType.SetupView, ViewType.GenerateCodeView, ViewType.EnrollmentInformationView })
                {
                    Views.Add(view, new ContentPage { Title = view.ToString() });
                }

                PageStack.Add(ViewType.SetupView);
                Navigator = new NavigationPage(Views[ViewType.SetupView]);
            }
        }

        [Activity(MainLauncher = true)]
        private class NavigationActivity : FormsApplicationActivity
        {
            /// <summary>
            /// Static, so the tests can reach the controller the activity creates; it is set in
            /// OnCreate, which runs during Launch.
            /// </summary>
            public static Navigation Controller;

            protected override void OnCreate(Bundle bundle)
            {
                Forms.Init(this, bundle);
                Controller = new Navigation();
                Controller.Initialize(null, null);
                LoadApplication(new Xamarin.Forms.Application { MainPage = Controller.GetNavigationPage() });
            }
        }

        /// <summary>
        /// Text the phone prints goes to TextWriter.Null and is discarded.
        /// </summary>
        private readonly Phone _phone = new Phone(System.IO.TextWriter.Null);

        public NavigationTests()
        {
            _phone.Launch(typeof(NavigationActivity).Assembly);
            Assert.True(_phone.RunUntil(() => _phone.ShownPage != null, TimeSpan.FromSeconds(5)));
        }

        private Navigation Controller => NavigationActivity.Controller;

        /// <summary>
        /// Checks the shown page by reference, the recorded stack in order, and the depth; for
        /// example, (GenerateCodeView, SetupView, GenerateCodeView) expects depth 2.
        /// </summary>
        private void Shows(ViewType view, params ViewType[] stack)
        {
            Assert.True(_phone.RunUntil(() => _phone.ShownPage == Controller.Views[view], TimeSpan.FromSeconds(5)));
            Assert.Equal(new List<ViewType>(stack), Controller.PageStack);
            Assert.Equal(stack.Length, Controller.Navigator.StackDepth);
        }

        [Fact]
        public void NavigatePushesThePageAndRecordsIt()
        {
            // Post runs the navigation on the phone's main thread, while the test thread polls in
            // Shows.
            _phone.Post(async () => await Controller.Navigate(ViewType.GenerateCodeView));

            Shows(ViewType.GenerateCodeView, ViewType.SetupView, ViewType.GenerateCodeView);
        }

        [Fact]
        public void NavigateToAPageOnTheStackPopsBackToIt()
        {
            // After Setup, Generate and Enrollment are stacked, navigating to SetupView must pop
            // back to a one-page stack instead of pushing a second SetupView.
            _phone.Post(async () =>
            {
                await Controller.Navigate(ViewType.GenerateCodeView);
                await Controller.Navigate(ViewType.EnrollmentInformationView);
                await Controller.Navigate(ViewType.SetupView);
            });

            Shows(ViewType.SetupView, ViewType.SetupView);
        }

        [Fact]
        public void MoveBackAndTheBackButtonPopOneAndKeepTheStackInStep()
        {
            _phone.Post(async () =>
            {
                await Controller.Navigate(ViewType.GenerateCodeView);
                await Controller.Navigate(ViewType.EnrollmentInformationView);
                await Controller.MoveBack();
            });
            Shows(ViewType.GenerateCodeView, ViewType.SetupView, ViewType.GenerateCodeView);

            // The hardware back button pops the NavigationPage outside MoveBack, yet the recorded
            // stack must also drop to just SetupView.
            _phone.Input("back");
            Shows(ViewType.SetupView, ViewType.SetupView);
        }
    }
}
