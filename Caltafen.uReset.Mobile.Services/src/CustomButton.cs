using System;
using Xamarin.Forms;

namespace Caltafen.uReset.Mobile.Services
{
    public enum ButtonType
    {
        Primary,
        Confirm,
        Cancel
    }

    /// <summary>
    /// A button whose look the platform renderer picks by ButtonType. SizeRequested is raised each
    /// time the button is measured.
    /// </summary>
    public class CustomButton : Button
    {
        public static readonly BindableProperty ButtonTypeProperty =
            BindableProperty.Create(nameof(ButtonType), typeof(ButtonType), typeof(CustomButton), ButtonType.Primary);

        public event EventHandler SizeRequested;

        public ButtonType ButtonType
        {
            get => (ButtonType)GetValue(ButtonTypeProperty);
            set => SetValue(ButtonTypeProperty, value);
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            SizeRequested?.Invoke(this, EventArgs.Empty);
            return base.OnMeasure(widthConstraint, heightConstraint);
        }
    }
}
