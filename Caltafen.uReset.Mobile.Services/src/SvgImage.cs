/*
 * Declares a Xamarin.Forms view that only holds values: where to find an SVG and four flags that
 * default to false. It has no drawing or layout code of its own. Each CLR property reads and
 * writes through its BindableProperty. Values set from XAML, from a binding or from code therefore
 * end up in the same store and raise the usual property-change notices. The view models shown bind
 * SvgAssembly to the assembly holding App and SvgPath to a constant resource name.
 */
using System.Reflection;
using Xamarin.Forms;

namespace Caltafen.uReset.Mobile.Services
{
    /// <summary>
    /// An image drawn from an SVG embedded in SvgAssembly under SvgPath; each platform's renderer
    /// draws it, sized by the Is...Image kind.
    /// </summary>
    public class SvgImage : View
    {
        /// <summary>
        /// No default value is given, so SvgAssembly stays null until it is set or bound.
        /// </summary>
        public static readonly BindableProperty SvgAssemblyProperty =
            BindableProperty.Create(nameof(SvgAssembly), typeof(Assembly), typeof(SvgImage));

        /// <summary>
        /// A manifest resource name such as "Caltafen.uReset.Fingerprint.Images.back.svg", dotted
        /// from namespace and folder, not a file path.
        /// </summary>
        public static readonly BindableProperty SvgPathProperty =
            BindableProperty.Create(nameof(SvgPath), typeof(string), typeof(SvgImage));

        /// <summary>
        /// The four kind flags are separate booleans; nothing here stops two of them being true at
        /// once.
        /// </summary>
        public static readonly BindableProperty IsLazorImageProperty =
            BindableProperty.Create(nameof(IsLazorImage), typeof(bool), typeof(SvgImage), false);

        public static readonly BindableProperty IsLogoImageProperty =
            BindableProperty.Create(nameof(IsLogoImage), typeof(bool), typeof(SvgImage), false);

        public static readonly BindableProperty IsMenuImageProperty =
            BindableProperty.Create(nameof(IsMenuImage), typeof(bool), typeof(SvgImage), false);

        public static readonly BindableProperty IsBackgroundImageProperty =
            BindableProperty.Create(nameof(IsBackgroundImage), typeof(bool), typeof(SvgImage), false);

        public Assembly SvgAssembly
        {
            get => (Assembly)GetValue(SvgAssemblyProperty);
            set => SetValue(SvgAssemblyProperty, value);
        }

        public string SvgPath
        {
            get => (string)GetValue(SvgPathProperty);
            set => SetValue(SvgPathProperty, value);
        }

        public bool IsLazorImage
        {
            get => (bool)GetValue(IsLazorImageProperty);
            set => SetValue(IsLazorImageProperty, value);
        }

        public bool IsLogoImage
        {
            get => (bool)GetValue(IsLogoImageProperty);
            set => SetValue(IsLogoImageProperty, value);
        }

        public bool IsMenuImage
        {
            get => (bool)GetValue(IsMenuImageProperty);
            set => SetValue(IsMenuImageProperty, value);
        }

        public bool IsBackgroundImage
        {
            get => (bool)GetValue(IsBackgroundImageProperty);
            set => SetValue(IsBackgroundImageProperty, value);
        }
    }
}
