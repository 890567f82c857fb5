// Stands in for the phone's screen and touch: it shows the page on top (its visible labels, entries, buttons and
// elements with an AutomationId), sends pages their Appearing and Disappearing, and takes taps, typing and the back button.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace Android.StandIn
{
    public sealed partial class Phone
    {
        private Page _shownPage;
        private string _shownText;

        /// <summary>
        /// The page on top of the foreground app, as the user sees it.
        /// </summary>
        public Page ShownPage => _shownPage;

        public string ShownText => _shownText;

        private static Page OnTop(Page page)
        {
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
            {
                page = container.CurrentPage;
            }

            return page;
        }

        /// <summary>
        /// After each piece of main-thread work: the page that came on top appears, the one it left
        /// disappears, and the screen is shown again when what it shows has changed.
        /// </summary>
        private void Refresh()
        {
            var activity = Foreground;
            if (activity == null || !activity.IsResumed)
            {
                return;
            }

            var page = OnTop(activity.FormsApplication?.MainPage);
            if (page != _shownPage)
            {
                var left = _shownPage;
                _shownPage = page;
                left?.SendDisappearing();
                page?.SendAppearing();
                PageShown(page);
            }

            var text = page == null ? null : Describe(page);
            if (text != _shownText)
            {
                _shownText = text;
                if (text != null)
                {
                    Screen.Write(text);
                }
            }
        }

        partial void PageShown(Page page);

        private static string Describe(Page page)
        {
            var text = new StringBuilder();
            text.AppendLine($"--- {page.GetType().Name} {page.Title}".TrimEnd() + " ---");
            foreach (var element in Visible(page))
            {
                var id = string.IsNullOrEmpty(element.AutomationId) ? string.Empty : $"<{element.AutomationId}> ";
                switch (element)
                {
                    case Label label when !string.IsNullOrWhiteSpace(label.Text):
                        text.AppendLine($"  {id}{label.Text}");
                        break;
                    case Entry entry:
                        text.AppendLine($"  {id}{entry.Placeholder}: [{entry.Text}]");
                        break;
                    case Button button:
                        text.AppendLine($"  {id}[ {button.Text} ]{(button.IsEnabled ? string.Empty : " (disabled)")}");
                        break;
                    default:
                        if (id.Length > 0)
                        {
                            text.AppendLine($"  {id.Trim()}");
                        }

                        break;
                }
            }

            return text.ToString();
        }

        private static IEnumerable<Element> Visible(Element element) => Tree(element, true);

        private static IEnumerable<Element> Tree(Element element, bool visibleOnly)
        {
            if (visibleOnly && element is VisualElement visual && !visual.IsVisible)
            {
                yield break;
            }

            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                foreach (var descendant in Tree(child, visibleOnly))
                {
                    yield return descendant;
                }
            }
        }

        private IEnumerable<Element> OnScreen() => _shownPage == null ? Enumerable.Empty<Element>() : Visible(_shownPage);

        /// <summary>
        /// Taps a button by its text or AutomationId, or an element with a tap gesture by its
        /// AutomationId or text.
        /// </summary>
        private void Tap(string name)
        {
            foreach (var element in OnScreen())
            {
                if (element is Button button && (button.Text == name || button.AutomationId == name))
                {
                    if (button.IsEnabled)
                    {
                        button.SendClicked();
                    }
                    else
                    {
                        Print($"({name} is disabled)");
                    }

                    return;
                }

                if (element is View view && (view.AutomationId == name || (view as Label)?.Text == name))
                {
                    var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (tap != null)
                    {
                        tap.SendTapped(view);
                        return;
                    }
                }
            }

            Print($"(nothing to tap called {name})");
        }

        /// <summary>
        /// Types into an entry found by its placeholder or AutomationId: "type Secret=ABC".
        /// </summary>
        private void TypeText(string argument)
        {
            var separator = argument.IndexOf('=');
            var name = separator < 0 ? argument : argument.Substring(0, separator).Trim();
            var value = separator < 0 ? string.Empty : argument.Substring(separator + 1);
            var entry = OnScreen().OfType<Entry>().FirstOrDefault(e => e.Placeholder == name || e.AutomationId == name);
            if (entry == null)
            {
                Print($"(no entry called {name})");
                return;
            }

            entry.Text = value;
        }

        /// <summary>
        /// The back button: the app pops its page, or, when it cannot, the activity finishes.
        /// </summary>
        private void Back()
        {
            var activity = Foreground;
            if (activity?.FormsApplication?.MainPage?.SendBackButtonPressed() != true)
            {
                activity?.Finish();
            }
        }
    }
}
