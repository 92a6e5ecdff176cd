// The phone stand-in: the text screen. It lists the shown page's visible elements as numbered
// lines and does what a finger does to the element a number names (tap, type, pick).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace TorvaNia.PhoneHost
{
    /// <summary>
    /// Renders a page as text and keeps, for each numbered line, the element it stands for.
    /// </summary>
    internal sealed class TextScreen
    {
        /// <summary>
        /// A numbered line's element: a view, a map pin, a list row (List and Row) or a row's
        /// context action (Action).
        /// </summary>
        private sealed class Item
        {
            public Element Element;
            public ListView List;
            public int Row;
            public MenuItem Action;
        }

        private readonly List<Item> items = new List<Item>();
        private readonly StringBuilder text = new StringBuilder();

        // The lines an in-page alert or dialog covers: the page's own, while one shows.
        private int covered;

        /// <summary>
        /// The page's type and title bar text, then its visible elements in tree order; the
        /// app's in-page alerts and dialogs come last.
        /// </summary>
        public string Render(Page page)
        {
            items.Clear();
            text.Clear();
            var dialogs = new List<View>();
            string title = Find(page, e => e.GetType().GetProperty("TitleBarText")?.GetValue(e) as string) ?? page.Title;
            text.AppendLine($"== {page.GetType().Name}: {title}");
            Walk(page, dialogs, false);
            covered = dialogs.Count > 0 ? items.Count : 0;
            foreach (var dialog in dialogs)
            {
                text.AppendLine($"-- {dialog.GetType().Name} --");
                Walk(dialog, null, false);
            }
            return text.ToString();
        }

        private void Walk(Element element, List<View> dialogs, bool inRow)
        {
            if (element is VisualElement visual && !visual.IsVisible || element is Cell)
            {
                return;
            }
            var name = element.GetType().Name;
            if (dialogs != null && (name.EndsWith("AlertView") || name.EndsWith("DialogView")))
            {
                dialogs.Add((View)element);
                return;
            }
            string line = Describe(element);
            bool tappable = element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            if (line == null && tappable)
            {
                line = "(tap) " + Summary(element);
            }
            else if (line != null && tappable)
            {
                line += " (tap)";
            }
            if (line != null && !(inRow && !tappable && (element is Label || element is Image)))
            {
                Add(new Item { Element = element }, (inRow ? "    " : "") + line);
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Walk(child, dialogs, inRow);
            }
            if (element is ListView list)
            {
                for (int i = 0; i < list.TemplatedItems.Count; i++)
                {
                    Cell cell = list.TemplatedItems[i];
                    View rowView = (cell as ViewCell)?.View;
                    Add(new Item { List = list, Row = i }, "row: " + (rowView == null ? "" : Summary(rowView)));
                    foreach (var action in cell.ContextActions)
                    {
                        Add(new Item { Action = action }, $"    action: {action.Text}");
                    }
                    if (rowView != null)
                    {
                        Walk(rowView, dialogs, true);
                    }
                }
            }
            if (element is Map map)
            {
                foreach (var pin in map.Pins)
                {
                    Add(new Item { Element = pin }, $"    pin: {pin.Label}{(string.IsNullOrEmpty(pin.Address) ? "" : " | " + pin.Address)} (tap)");
                }
            }
        }

        private void Add(Item item, string line)
        {
            items.Add(item);
            text.AppendLine($"{items.Count,3}. {line}");
        }

        private static string Describe(Element element)
        {
            switch (element)
            {
                case Label label:
                    string labelText = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    return string.IsNullOrWhiteSpace(labelText) ? null : labelText.Replace("\n", " ");
                case Button button:
                    return $"[{button.Text}]" + (button.IsEnabled ? "" : " (disabled)");
                case Entry entry:
                    return $"entry {entry.Placeholder ?? AutomationProperties.GetName(entry)}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}";
                case Switch toggle:
                    return "switch " + (toggle.IsToggled ? "on" : "off");
                case Picker picker:
                    return $"picker {picker.Title}: {(picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "")} (options: {string.Join(" | ", picker.Items)})";
                case WebView web:
                    return "web " + ((web.Source as UrlWebViewSource)?.Url ?? (web.Source is HtmlWebViewSource ? "(html)" : ""));
                case Image image:
                    return image.Source == null ? null : "image " + Source(image.Source);
                case ActivityIndicator busy:
                    return busy.IsRunning ? "(busy)" : null;
                case Map map:
                    return map.VisibleRegion == null ? "map" : $"map around {map.VisibleRegion.Center.Latitude:0.####}, {map.VisibleRegion.Center.Longitude:0.####}, {map.VisibleRegion.Radius.Miles:0.#} mi";
            }
            // The app's own check boxes hold their state in a bool Checked property.
            var checkedProperty = element.GetType().GetProperty("Checked", typeof(bool));
            return checkedProperty == null ? null : "check " + ((bool)checkedProperty.GetValue(element) ? "on" : "off");
        }

        private static string Source(ImageSource source) =>
            (source as FileImageSource)?.File ?? (source as UriImageSource)?.Uri?.ToString() ?? source?.GetType().Name;

        /// <summary>
        /// What a tappable area says: its accessibility name, else the texts inside it, else its
        /// first image.
        /// </summary>
        private static string Summary(Element element)
        {
            string name = AutomationProperties.GetName(element);
            if (!string.IsNullOrEmpty(name))
            {
                return name.Replace("\n", " ");
            }
            var texts = new List<string>();
            Collect(element, texts);
            return texts.Count > 0 ? string.Join(" | ", texts) : Find(element, e => e is Image image && image.Source != null ? "image " + Source(image.Source) : null) ?? "";
        }

        private static void Collect(Element element, List<string> texts)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            if (element is Label || element is Button)
            {
                string line = Describe(element);
                if (line != null)
                {
                    texts.Add(line);
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Collect(child, texts);
            }
        }

        private static string Find(Element element, Func<Element, string> pick)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return null;
            }
            return pick(element) ?? ((IElementController)element).LogicalChildren.Select(c => Find(c, pick)).FirstOrDefault(s => s != null);
        }

        /// <summary>
        /// A finger on line n: clicks a button, taps a row, a context action, a map pin or a tap
        /// area, flips a switch or a check box.
        /// </summary>
        public string Tap(int n)
        {
            var item = Get(n);
            if (item.Action != null)
            {
                ((IMenuItemController)item.Action).Activate();
                return null;
            }
            if (item.List != null)
            {
                item.List.NotifyRowTapped(item.Row, null);
                return null;
            }
            var element = item.Element;
            if (element is Pin pin)
            {
                pin.SendMarkerClick();
                return null;
            }
            if (element is VisualElement visual && !visual.IsEnabled)
            {
                return $"{n} is disabled";
            }
            var taps = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps?.Count > 0)
            {
                taps.ForEach(tap => tap.SendTapped((View)element));
                return null;
            }
            switch (element)
            {
                case Button button:
                    button.SendClicked();
                    return null;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
            }
            var checkedProperty = element.GetType().GetProperty("Checked", typeof(bool));
            if (checkedProperty != null)
            {
                checkedProperty.SetValue(element, !(bool)checkedProperty.GetValue(element));
                return null;
            }
            return $"{n} does nothing on a tap";
        }

        /// <summary>
        /// Types into an entry as a user would: focus, text, the keyboard's done, focus leaves.
        /// </summary>
        public string Type(int n, string value)
        {
            // A disabled text box takes no focus or typing on a device, but this stub never reads
            // IsEnabled and types into any visible InputView that a line names.
            if (!(Get(n).Element is InputView input))
            {
                return $"{n} is not a text box";
            }
            ((IElementController)input).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            // The whole value arrives in one assignment, so TextChanged fires once and the old
            // text is replaced outright, unlike typing on a device, where each keystroke changes
            // the text and raises its own TextChanged.
            input.Text = value;
            if (input is Entry entry)
            {
                ((IEntryController)entry).SendCompleted();
            }
            ((IElementController)input).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            return null;
        }

        /// <summary>
        /// Chooses a picker's option by its text (or its number from 1).
        /// </summary>
        public string Pick(int n, string choice)
        {
            if (!(Get(n).Element is Picker picker))
            {
                return $"{n} is not a picker";
            }
            int index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, choice, StringComparison.OrdinalIgnoreCase)));
            if (index < 0 && int.TryParse(choice, out int number) && number >= 1 && number <= picker.Items.Count)
            {
                index = number - 1;
            }
            if (index < 0)
            {
                return $"no option {choice}";
            }
            // A disabled picker cannot be opened on a device, but this stub sets SelectedIndex
            // without reading the picker's IsEnabled.
            picker.SelectedIndex = index;
            return null;
        }

        /// <summary>
        /// Clicks the button with this text in a shown in-page dialog (or anywhere on the page).
        /// </summary>
        public bool Answer(Page page, string buttonText)
        {
            var button = Buttons(page).LastOrDefault(b => string.Equals(b.Text?.Trim(), buttonText.Trim(), StringComparison.OrdinalIgnoreCase));
            button?.SendClicked();
            return button != null;
        }

        private static IEnumerable<Button> Buttons(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return Enumerable.Empty<Button>();
            }
            var own = element is Button button ? new[] { button } : Enumerable.Empty<Button>();
            return own.Concat(((IElementController)element).LogicalChildren.SelectMany(Buttons));
        }

        private Item Get(int n)
        {
            if (n < 1 || n > items.Count)
            {
                throw new ArgumentException($"there is no line {n}");
            }
            if (n <= covered)
            {
                throw new ArgumentException($"line {n} is under the alert");
            }
            return items[n - 1];
        }
    }
}
