// Stands in for Xamarin.Forms.Platform.Android's renderers: Forms.Init registers the app's [assembly: ExportRenderer]
// handlers, and when a page comes on screen the phone creates the registered renderer of each element and hands it the
// element, as Android's platform does.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.StandIn;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        /// <summary>
        /// Only the handler-and-target constructor is here; the library's attribute also has one
        /// that takes the supported visuals.
        /// </summary>
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static partial class Forms
    {
        /// <summary>
        /// The handlers of earlier apps are forgotten; this app's are registered.
        /// </summary>
        static partial void InitRenderers()
        {
            typeof(Registrar).GetProperty(nameof(Registrar.Registered)).SetValue(null, new Registrar<IRegisterable>());
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    using global::Android.Graphics;

    public interface IVisualElementRenderer
    {
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer, IRegisterable
        where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = (TElement)element;
            // Only OnElementChanged runs; unlike the library's renderer, this one does not watch
            // the element's PropertyChanged, so there is no OnElementPropertyChanged and later
            // changes to the element reach no renderer.
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control) => Control = control;
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                SetNativeControl(new global::Android.Widget.Button(Context));
            }

            // The text is copied once, when the element is set, so a later change to Button.Text
            // leaves Control.Text as it was, unlike the library's button renderer, which follows
            // the change.
            Control.Text = Element.Text;
        }
    }

    public class FrameRenderer : VisualElementRenderer<Frame>
    {
        public FrameRenderer(Context context) : base(context)
        {
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Xamarin.Forms.Color color) =>
            new global::Android.Graphics.Color(((int)(color.A * 255) << 24) | ((int)(color.R * 255) << 16) | ((int)(color.G * 255) << 8) | (int)(color.B * 255));
    }
}

namespace Android.StandIn
{
    using Xamarin.Forms;

    public sealed partial class Phone
    {
        private readonly ConditionalWeakTable<Element, IVisualElementRenderer> _renderers = new ConditionalWeakTable<Element, IVisualElementRenderer>();

        /// <summary>
        /// Each element of the page on screen gets its registered renderer once.
        /// </summary>
        partial void PageShown(Page page)
        {
            if (page == null)
            {
                return;
            }

            foreach (var element in Tree(page, false))
            {
                if (element is VisualElement visual && !_renderers.TryGetValue(element, out _))
                {
                    var handler = Registrar.Registered.GetHandlerType(element.GetType());
                    if (handler != null && typeof(IVisualElementRenderer).IsAssignableFrom(handler))
                    {
                        var renderer = (IVisualElementRenderer)Activator.CreateInstance(handler, Forms.Context);
                        _renderers.Add(element, renderer);
                        renderer.SetElement(visual);
                    }
                }
            }
        }
    }
}
