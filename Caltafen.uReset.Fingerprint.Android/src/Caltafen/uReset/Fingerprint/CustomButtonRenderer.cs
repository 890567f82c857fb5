/*
 * Gives each CustomButton on Android a rounded, vertical two-colour gradient background chosen by
 * its ButtonType. It also copies the control's text onto the native button whenever the control
 * raises SizeRequested. OnElementChanged builds the background through CreateButtonGradient and
 * re-attaches the SizeRequested handler, first detaching it from any element being replaced.
 * SizeRequestedUpdateText reads the current Element and Control, so it only has an effect while
 * the renderer is attached to a live native button.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Caltafen.uReset.Mobile.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(CustomButton), typeof(Caltafen.uReset.Fingerprint.CustomButtonRenderer))]
namespace Caltafen.uReset.Fingerprint
{
    /// <summary>
    /// Registered by the assembly attribute above as the Android renderer for CustomButton.
    /// </summary>
    public class CustomButtonRenderer : ButtonRenderer
    {
        private readonly Context _context;

        public CustomButtonRenderer(Context context) : base(context)
        {
            _context = context;
        }

        private CustomButton FormsControl => Element as CustomButton;

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            // The replaced element no longer reports its size here.
            if (e.OldElement is CustomButton oldButton)
                oldButton.SizeRequested -= SizeRequestedUpdateText;

            if (Control != null)
            {
                StateListDrawable drawable;

                // FormsControl is null when Element is not a CustomButton, and then the fallback
                // gradient in the else branch is used.
                if (FormsControl != null)
                    switch (FormsControl.ButtonType)
                    {
                        case ButtonType.Primary:
                            drawable = CreateButtonGradient(Color.ParseColor("#FF4B778C"), Color.ParseColor("#FF0F4A65"));
                            break;
                        case ButtonType.Confirm:
                            drawable = CreateButtonGradient(Color.ParseColor("#FF48D95B"), Color.ParseColor("#FF1D8F2C"));
                            break;
                        case ButtonType.Cancel:
                            drawable = CreateButtonGradient(Color.ParseColor("#FFFF7B50"), Color.ParseColor("#FFFF3F00"));
                            break;
                        default:
                            // Any ButtonType other than the three listed throws before a
                            // background is assigned.
                            throw new ArgumentOutOfRangeException();
                    }
                else
                    drawable = CreateButtonGradient(Color.ParseColor("#FF3F3F3F"), Color.ParseColor("#FF1F1F1F"));


                // Replaces the native button's default background, so the gradient is the only
                // visual state.
                Control.Background = drawable;

                ((CustomButton) Element).SizeRequested -= SizeRequestedUpdateText;
                ((CustomButton) Element).SizeRequested += SizeRequestedUpdateText;
            }
        }


        /// <summary>
        /// Returns a StateListDrawable whose one entry has an empty state set, which matches every
        /// state, so the button looks the same pressed or not; the corner radius of 16 is in
        /// pixels.
        /// </summary>
        private static StateListDrawable CreateButtonGradient(Color startColor, Color endColor)
        {
            GradientDrawable gradientDrawable = new GradientDrawable();

            // Convert Android.Graphics.Color colors to integers.
            int[] gradientColors = { startColor.ToArgb(), endColor.ToArgb() };

            // Set gradient colors for GradientDrawable
            gradientDrawable.SetColors(gradientColors);

            // Adjusting the background such that the gradient orientation is adjusted lengthwise
            gradientDrawable.SetOrientation(GradientDrawable.Orientation.TopBottom);

            gradientDrawable.SetCornerRadius(16); // Set corner radius as needed

            // Button can have another state, pressed with a different style.
            StateListDrawable stateListDrawable = new StateListDrawable();

            // Add gradient to StateListDrawable
            stateListDrawable.AddState(new int[] { }, gradientDrawable);

            return stateListDrawable;
        }


        /// <summary>
        /// Skips null or empty text so a blank Element text never clears what the native button
        /// already shows.
        /// </summary>
        private void SizeRequestedUpdateText(object sender, EventArgs e)
        {
            if (Control != null)
                if (!string.IsNullOrEmpty(Element?.Text))
                    Control.Text = Element?.Text;
        }
    }
}
