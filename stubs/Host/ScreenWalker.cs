// Stand-in for the phone's screen: reads the visible Xamarin.Forms page tree and writes it as numbered text lines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Input;
using Xamarin.Forms;

namespace RalteLix.StandIn.Host
{
    /// <summary>One line of the text screen. Number 0 = a line that is only read (a dialog's message).</summary>
    public sealed class ScreenLine
    {
        public int Number { get; internal set; }
        internal bool Numbered = true;
        public string Text { get; internal set; }
        /// <summary>The element (or dialog part) the line shows.</summary>
        public object Node { get; internal set; }
        /// <summary>What a finger on this line does (its own action, else the nearest ancestor's); null = nothing.</summary>
        public Action Tap { get; internal set; }
        /// <summary>Typing into this line (entries, editors, prompts); null = it takes no text.</summary>
        public Action<string> Type { get; internal set; }
        public override string ToString() => Number > 0 ? $"{Number,3}. {Text}" : "     " + Text;
    }

    /// <summary>What the screen shows at one moment.</summary>
    public sealed class ScreenSnapshot
    {
        public string Title { get; internal set; }
        /// <summary>The page (or popup) on top, null when a native dialog is on top.</summary>
        public Page Page { get; internal set; }
        public HostDialog Dialog { get; internal set; }
        public IReadOnlyList<ScreenLine> Lines { get; internal set; }
        /// <summary>The lists (ItemsViews) that show on the screen.</summary>
        public IReadOnlyList<ItemsView> Lists { get; internal set; }
        public ScreenLine Line(int number) => Lines.FirstOrDefault(l => l.Number == number);
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("== " + Title + " ==");
            foreach (var l in Lines) sb.AppendLine(l.ToString());
            return sb.ToString();
        }
    }

    /// <summary>
    /// Walks the visible page: Xamarin.Forms views by type, views of other libraries by reflection
    /// (Text, Hint/Placeholder, IsChecked, Command/CommandParameter, SendClicked/SendTapped,
    /// ItemsSource + ItemTemplate, Items + SelectedIndex, Content/InputView/Children/Items).
    /// </summary>
    public sealed class ScreenWalker
    {
        private static readonly Assembly FormsAssembly = typeof(Element).Assembly;
        private static readonly string[] ChildProperties = { "Content", "InputView", "Children", "Items" };
        // Item views built through templates, kept per list and item so that a tap reaches the same view again.
        private static readonly ConditionalWeakTable<object, Dictionary<object, KeyValuePair<DataTemplate, object>>> ItemViews =
            new ConditionalWeakTable<object, Dictionary<object, KeyValuePair<DataTemplate, object>>>();

        private readonly HostDialogs dialogs;
        private readonly List<ScreenLine> lines = new List<ScreenLine>();
        private readonly List<ItemsView> lists = new List<ItemsView>();
        private readonly HashSet<object> visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
        private readonly List<object> path = new List<object>();
        private readonly Dictionary<object, string> hints = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
        private readonly List<BindableObject> openPopups = new List<BindableObject>();
        private int listDepth;
        private bool itemStart;

        private ScreenWalker(HostDialogs dialogs) { this.dialogs = dialogs; }

        /// <summary>A marker on the walk path: the list item a line belongs to.</summary>
        private sealed class ItemNode
        {
            public object Item;
            public Action Select;
        }

        // ---------------------------------------------------------------- what is on top

        /// <summary>The pages from a top page down to the one shown (NavigationPage, TabbedPage, FlyoutPage are passed through).</summary>
        public static List<Page> Chain(Page page)
        {
            var chain = new List<Page>();
            while (page != null)
            {
                chain.Add(page);
                switch (page)
                {
                    case NavigationPage np: page = np.CurrentPage; break;
                    case FlyoutPage fp: page = fp.IsPresented ? fp.Flyout : fp.Detail; break;
                    case MultiPage<Page> mp: page = mp.CurrentPage; break;
                    default: page = null; break;
                }
            }
            return chain;
        }

        /// <summary>The open popups (Rg.Plugins.Popup's PopupNavigation.Instance.PopupStack), bottom first; empty when that library is not loaded.</summary>
        public static IReadOnlyList<Page> PopupStack()
        {
            var nav = PopupNavigationInstance();
            var stack = nav?.GetType().GetProperty("PopupStack")?.GetValue(nav) as IEnumerable;
            return stack?.OfType<Page>().ToList() ?? new List<Page>();
        }

        /// <summary>Rg.Plugins.Popup's PopupNavigation.Instance, found by name (null when not loaded).</summary>
        public static object PopupNavigationInstance()
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!asm.GetName().Name.StartsWith("Rg.Plugins.Popup", StringComparison.Ordinal)) continue;
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                {
                    if (t.Name != "PopupNavigation") continue;
                    var instance = t.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
                    if (instance != null) return instance;
                }
            }
            return null;
        }

        /// <summary>The page the user looks at: top modal page of MainPage, else MainPage (not popups).</summary>
        public static Page BasePage(Application app)
        {
            var main = app?.MainPage;
            if (main == null) return null;
            var modals = main.Navigation.ModalStack;
            return modals.Count > 0 ? modals[modals.Count - 1] : main;
        }

        // ---------------------------------------------------------------- capture

        /// <summary>Reads what the screen shows now: a native dialog on top, else the top popup, else the top modal, else MainPage.</summary>
        public static ScreenSnapshot Capture(Application app, HostDialogs dialogs)
        {
            var w = new ScreenWalker(dialogs);
            var snap = new ScreenSnapshot();
            var dialog = dialogs?.Top;
            if (dialog != null)
            {
                snap.Dialog = dialog;
                snap.Title = dialog.Kind + (string.IsNullOrEmpty(dialog.Title) ? "" : ": " + Clean(dialog.Title));
                if (!string.IsNullOrEmpty(dialog.Message)) w.lines.Add(new ScreenLine { Text = Clean(dialog.Message), Node = dialog, Numbered = false });
                if (dialog.HasEntry)
                    w.Add($"entry \"{dialog.Placeholder}\": {dialog.EntryText}", dialog, null, t => dialog.EntryText = t);
                foreach (var b in dialog.Buttons) w.Add("[" + Clean(b.Key) + "]", dialog, b.Value, null);
            }
            else
            {
                var popups = PopupStack();
                var top = popups.Count > 0 ? popups[popups.Count - 1] : BasePage(app);
                var kind = popups.Count > 0 ? "popup " : top != null && top != app?.MainPage ? "modal " : "";
                if (top == null) snap.Title = "(no page)";
                else w.WalkPage(top, kind, snap);
            }
            var n = 0;
            foreach (var l in w.lines) if (l.Numbered) l.Number = ++n;
            snap.Lines = w.lines;
            snap.Lists = w.lists;
            return snap;
        }

        private void WalkPage(Page top, string kind, ScreenSnapshot snap)
        {
            var chain = Chain(top);
            var leaf = chain[chain.Count - 1];
            snap.Page = leaf;
            var name = leaf.GetType().Name;
            var title = chain.Select(p => p.Title).LastOrDefault(t => !string.IsNullOrEmpty(t)) ?? "";
            snap.Title = kind + (string.IsNullOrEmpty(title) ? "(" + name + ")" : Clean(title) + " (" + name + ")");
            foreach (var p in chain)
                foreach (var item in p.ToolbarItems)
                {
                    var label = !string.IsNullOrEmpty(item.Text) ? item.Text : SourceName(item.IconImageSource);
                    var ti = item;
                    Add("[toolbar: " + Clean(label) + "]" + (item.IsEnabled ? "" : " (disabled)"), item,
                        item.IsEnabled ? () => ((IMenuItemController)ti).Activate() : Nothing, null);
                }
            path.Add(leaf);
            DescendChildren(leaf);
            path.Clear();
            if (openPopups.Count > 0)
            {
                // An open popup inside the page covers it: only the popup is shown.
                var popup = openPopups[openPopups.Count - 1];
                lines.Clear();
                lists.Clear();
                visited.Clear();
                snap.Title = "popup in " + snap.Title;
                Walk(popup);
                return;
            }
            foreach (var p in chain)
            {
                if (!(p is MultiPage<Page> tabs)) continue;
                foreach (var child in tabs.Children)
                {
                    var c = child;
                    var label = TabTitle(child);
                    Add("tab: " + Clean(label) + (child == tabs.CurrentPage ? " *" : ""), child, () => tabs.CurrentPage = c, null);
                }
            }
        }

        private static string TabTitle(Page page)
        {
            if (!string.IsNullOrEmpty(page.Title)) return page.Title;
            if (page is NavigationPage np && np.RootPage != null && !string.IsNullOrEmpty(np.RootPage.Title)) return np.RootPage.Title;
            var icon = SourceName(page.IconImageSource);
            if (!string.IsNullOrEmpty(icon)) return icon;
            return (page is NavigationPage n2 && n2.RootPage != null ? n2.RootPage : page).GetType().Name;
        }

        // ---------------------------------------------------------------- the walk

        private void Walk(object node)
        {
            // Only IsVisible decides here whether an element shows. On a real screen a view with
            // Opacity 0, no size, clipped by its parent or scrolled out of sight is also unseen,
            // but this walk still gives it lines.
            if (node == null || node is string || !visited.Add(node) || !IsShown(node)) return;
            path.Add(node);
            try { WalkNode(node); }
            finally { path.RemoveAt(path.Count - 1); }
        }

        private void WalkNode(object node)
        {
            var before = lines.Count;
            switch (node)
            {
                case Label l: WalkLabel(l); return;
                case Button b: Add(Bracket(!string.IsNullOrEmpty(b.Text) ? b.Text : "image: " + SourceName(b.ImageSource)) + Disabled(b), b); return;
                case ImageButton ib: Add("[image: " + SourceName(ib.Source) + "]" + Disabled(ib), ib); return;
                case InputView iv: WalkInput(iv); return;
                case Switch s: Add("switch: " + (s.IsToggled ? "on" : "off") + Disabled(s), s); return;
                case CheckBox c: Add("checkbox [" + (c.IsChecked ? "x" : " ") + "]" + Disabled(c), c); return;
                case RadioButton r: Add("(" + (r.IsChecked ? "o" : " ") + ") " + Clean(r.Content as string ?? r.Value?.ToString()) + Disabled(r), r); return;
                case Picker pk: Add($"picker \"{pk.Title}\": {Clean(PickerText(pk, pk.SelectedIndex))}" + Disabled(pk), pk); return;
                // A real DatePicker takes a new date only through the platform's calendar dialog
                // and shows it in its Format (by default the short date pattern). Here the line
                // always shows yyyy-MM-dd, and typed text is parsed with the invariant culture and
                // set straight on Date, so text that does not parse as a date throws
                // FormatException.
                case DatePicker dp: Add("date: " + dp.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), dp, null, t => dp.Date = DateTime.Parse(t, CultureInfo.InvariantCulture)); return;
                // A real TimePicker shows the time in its Format and changes only through the
                // platform's time dialog. Here the line always shows hh:mm, and typed text goes
                // through TimeSpan.Parse, which throws on text it cannot read instead of refusing
                // it.
                case TimePicker tp: Add("time: " + tp.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture), tp, null, t => tp.Time = TimeSpan.Parse(t, CultureInfo.InvariantCulture)); return;
                // A real Slider changes only by dragging. Here any typed number is parsed and
                // written to Value, and text that is not a number throws FormatException.
                case Slider sl: Add("slider: " + sl.Value.ToString(CultureInfo.InvariantCulture), sl, null, t => sl.Value = double.Parse(t, CultureInfo.InvariantCulture)); return;
                case Stepper st: Add("stepper: " + st.Value.ToString(CultureInfo.InvariantCulture), st, null, t => st.Value = double.Parse(t, CultureInfo.InvariantCulture)); return;
                case ActivityIndicator ai: if (ai.IsRunning) Add("(busy)", ai); return;
                case BoxView _: return;
                // Only the address of a UrlWebViewSource shows, not the page a real WebView would
                // render. Any other source shows as (html).
                case WebView wv: Add("web: " + ((wv.Source as UrlWebViewSource)?.Url ?? "(html)"), wv); return;
                case ListView lv: WalkListView(lv); return;
                case ItemsView iv: WalkItemsView(iv); return;
                case TextCell tc: Add(Clean(tc.Text) + (string.IsNullOrEmpty(tc.Detail) ? "" : " / " + Clean(tc.Detail)), tc); return;
                case ViewCell vc: Walk(vc.View); return;
                case RefreshView rv:
                    if (rv.IsEnabled && rv.Command != null) Add("[pull to refresh]", rv, () => rv.IsRefreshing = true, null);
                    break;
            }
            if (IsForms(node)) DescendChildren(node);
            else WalkForeign(node);
            FallbackLine(node, before);
        }

        // A tappable element that showed nothing of its own (an icon, a picture) still gets a line.
        private void FallbackLine(object node, int before)
        {
            if (lines.Count != before || OwnTap(node) == null) return;
            var image = FindImage(node);
            Add("[" + (image != null ? "image: " + image : node.GetType().Name) + "]", node);
        }

        private void WalkLabel(Label l)
        {
            var text = l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
            if (!string.IsNullOrEmpty(text)) Add(OwnTap(l) != null ? Bracket(text) : Clean(text), l);
            if (l.FormattedText == null) return;
            foreach (var span in l.FormattedText.Spans)
            {
                var tap = span.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null) Add("[" + Clean(span.Text) + "]", span, () => tap.SendTapped(l), null);
            }
        }

        private void WalkInput(InputView iv)
        {
            hints.TryGetValue(iv, out var hint);
            var placeholder = iv.Placeholder;
            var label = hint != null && !string.IsNullOrEmpty(placeholder) && hint != placeholder ? hint + " / " + placeholder : hint ?? placeholder ?? "";
            var kind = iv is Editor ? "editor" : iv is SearchBar ? "search" : "entry";
            var text = iv.Text ?? "";
            if (iv is Entry e && e.IsPassword) text = new string('*', text.Length);
            var typable = iv.IsEnabled && !iv.IsReadOnly;
            Add($"{kind} \"{Clean(label)}\": {Clean(text)}" + (typable ? "" : iv.IsReadOnly ? " (read-only)" : " (disabled)"), iv, null,
                typable ? t => TypeInto(iv, t) : (Action<string>)null);
        }

        /// <summary>What typing does: focus the field, set its text (TextChanged, bindings), leave it.</summary>
        public static void TypeInto(VisualElement view, string text)
        {
            // A real keyboard changes the text one keystroke at a time, so it raises TextChanged
            // for each character. Here Text is set once for the whole string, giving a single
            // TextChanged. Entry.Completed is never raised, because nothing calls SendCompleted,
            // unlike pressing the return key on a phone.
            view.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            if (view is InputView iv) iv.Text = text;
            else view.GetType().GetProperty("Text")?.SetValue(view, text);
            view.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        private void DescendChildren(object node)
        {
            if (node is Element e)
            {
                var children = ((IElementController)e).LogicalChildren;
                if (children.Count > 0 || IsForms(node))
                {
                    foreach (var child in children.ToList()) Walk(child);
                    return;
                }
            }
            foreach (var name in ChildProperties)
            {
                var value = Prop(node, name);
                if (value is string s) { if (name == "Content" && s.Length > 0) Add(Clean(s), node); }
                else if (value is IEnumerable list) foreach (var item in list.Cast<object>().ToList()) Walk(item);
                else if (value is BindableObject) Walk(value);
            }
        }

        // ---------------------------------------------------------------- views of other libraries

        /// <summary>A view from another library (or the app's own), read by its public members.</summary>
        private void WalkForeign(object node)
        {
            // A field with a floating hint (Hint + InputView): the hint names the field inside.
            var input = Prop(node, "InputView");
            var hint = Prop(node, "Hint") as string;
            if (input != null && !string.IsNullOrEmpty(hint)) hints[input] = hint;

            // Tabs or segments: Items + SelectedIndex; every header shows, only the selected one's content.
            if (Prop(node, "SelectedIndex") is int selected && (Prop(node, "Items") as IEnumerable ?? Prop(node, "ItemsSource") as IEnumerable) is IEnumerable tabItems && !(tabItems is string))
            {
                var items = tabItems.Cast<object>().ToList();
                var sendIndex = node.GetType().GetMethod("SendItemTapped", new[] { typeof(int) });
                for (var i = 0; i < items.Count; i++)
                {
                    var index = i;
                    var label = items[i] as string ?? FirstString(items[i], "Title", "Header", "Text") ?? items[i].GetType().Name;
                    Add((Prop(node, "Items") != null ? "tab: " : "option: ") + Clean(label) + (i == selected ? " *" : ""), items[i],
                        sendIndex != null ? () => sendIndex.Invoke(node, new object[] { index }) : (Action)(() => SetProp(node, "SelectedIndex", index)), null);
                }
                if (selected >= 0 && selected < items.Count)
                {
                    var content = Prop(items[selected], "Content");
                    if (content is BindableObject) Walk(content); else DescendChildren(items[selected]);
                }
                return;
            }

            // A chart (Series of GetPoints()): its title, then one line per point of each series.
            if (Prop(node, "Series") is IEnumerable chartSeries && !(chartSeries is string))
            {
                var chartTitle = Prop(node, "Title");
                Add("chart: " + Clean(chartTitle == null ? null : Prop(chartTitle, "Text") as string), node);
                foreach (var series in chartSeries.Cast<object>().ToList())
                    if (series.GetType().GetMethod("GetPoints")?.Invoke(series, null) is IEnumerable points)
                        foreach (var point in points.Cast<ValueTuple<object, double>>().ToList())
                            Add($"  {point.Item1}: {point.Item2.ToString(CultureInfo.InvariantCulture)}", node);
                return;
            }

            // A popup inside the page (IsOpen + PopupView): shown on top of the page, see WalkPage.
            if (Prop(node, "IsOpen") is bool open && open && Prop(node, "PopupView") is BindableObject popupView) openPopups.Add(popupView);

            // A list that built its item views itself (ItemViews): each view is an item; a tap goes to the list.
            if (Prop(node, "ItemViews") is IEnumerable itemViews && !(itemViews is string))
            {
                Walk(Prop(node, "HeaderView"));
                var views = itemViews.Cast<object>().ToList();
                for (var i = 0; i < views.Count; i++)
                {
                    var item = (views[i] as BindableObject)?.BindingContext;
                    WalkBuiltItem(node, views[i], item, ItemSelect(node, i, item));
                }
                Walk(Prop(node, "FooterView"));
                DescendChildren(node);
                return;
            }

            // A list: ItemsSource + ItemTemplate, items built through the template (unless the view built its own children).
            if (Prop(node, "ItemsSource") is IEnumerable source && Prop(node, "ItemTemplate") is DataTemplate template
                && !(node is Element el && ((IElementController)el).LogicalChildren.Count > 0))
            {
                foreach (var item in source.Cast<object>().ToList())
                    WalkItem(node, item, template, ForeignSelect(node, item));
                return;
            }

            var hasChildren = node is Element ce && ((IElementController)ce).LogicalChildren.Count > 0;
            var text = Prop(node, "Text") as string;

            // A chooser: SendItemTapped(int) over Items (a drop-down) or ItemCount (rating stars); a tap opens the list to pick from.
            var sendItem = node.GetType().GetMethod("SendItemTapped", new[] { typeof(int) });
            if (sendItem != null && !hasChildren)
            {
                var stars = Prop(node, "ItemCount") as int?;
                var choices = Prop(node, "Items") is IEnumerable entries && !(entries is string)
                    ? entries.Cast<object>().Select(o => DisplayText(node, o)).ToList()
                    : stars != null ? Enumerable.Range(1, stars.Value).Select(i => i.ToString(CultureInfo.InvariantCulture)).ToList() : null;
                if (choices != null)
                {
                    var label = stars != null
                        ? $"rating: {Prop(node, "Value")} of {stars}"
                        : $"choice \"{Clean(hint ?? FirstString(node, "Placeholder", "Watermark"))}\": {Clean(text ?? DisplayText(node, Prop(node, "SelectedItem")))}";
                    Add(label + Disabled(node), node, () => OpenChooser(stars != null ? "Rating" : hint, choices, i => sendItem.Invoke(node, new object[] { i })), null);
                    return;
                }
            }

            var tap = OwnTap(node);
            var isChecked = Prop(node, "IsChecked") as bool?;
            var placeholder = FirstString(node, "Placeholder", "Watermark");
            if (!hasChildren)
            {
                var check = isChecked == null ? "" : "[" + (isChecked.Value ? "x" : " ") + "] ";
                if (placeholder != null || (hint != null && input == null))
                {
                    var writable = node.GetType().GetProperty("Text")?.CanWrite == true && node is VisualElement;
                    Add($"entry \"{Clean(hint ?? placeholder)}\": {Clean(text)}", node, null, writable ? t => TypeInto((VisualElement)node, t) : (Action<string>)null);
                    return;
                }
                if (!string.IsNullOrEmpty(text)) { Add(check + (tap != null ? Bracket(text) : Clean(text)) + Disabled(node), node); if (tap != null) return; }
                else if (isChecked != null) Add("checkbox " + check.TrimEnd() + Disabled(node), node);
            }
            DescendChildren(node);
            if (input != null) Walk(input);
            if (Prop(node, "HasError") is bool error && error && FirstString(node, "ErrorText") is string errorText) Add("error: " + Clean(errorText), node);
        }

        private static Action ItemSelect(object list, int index, object item)
        {
            var send = list.GetType().GetMethod("SendItemTapped", new[] { typeof(int) });
            if (send != null) return () => send.Invoke(list, new object[] { index });
            return ForeignSelect(list, item);
        }

        private static Action ForeignSelect(object list, object item)
        {
            var send = list.GetType().GetMethod("SendItemTapped", new[] { typeof(object) }) ?? list.GetType().GetMethod("SendTapped", new[] { typeof(object) });
            if (send != null) return () => send.Invoke(list, new[] { item });
            var command = (Prop(list, "TapCommand") ?? Prop(list, "ItemTappedCommand")) as ICommand;
            if (command != null) return () => { if (command.CanExecute(item)) command.Execute(item); };
            var selected = list.GetType().GetProperty("SelectedItem");
            if (selected?.CanWrite == true) return () => selected.SetValue(list, item);
            return null;
        }

        // ---------------------------------------------------------------- lists

        private void WalkListView(ListView lv)
        {
            WalkHeader(lv, lv.Header);
            // Every templated row gets lines, so the whole list shows at once. A real ListView
            // shows only the rows that fit on screen and needs scrolling for the rest.
            var cells = lv.TemplatedItems;
            for (var i = 0; i < cells.Count; i++)
            {
                var cell = cells[i];
                var index = i;
                BeginItem(cell.BindingContext, () => lv.NotifyRowTapped(index, cell));
                Walk(cell);
                EndItem(cell.BindingContext);
            }
            WalkHeader(lv, lv.Footer);
        }

        private void WalkItemsView(ItemsView iv)
        {
            lists.Add(iv);
            var structured = iv as StructuredItemsView;
            if (structured != null) WalkHeader(iv, structured.HeaderTemplate != null && structured.Header != null ? ItemView(iv, structured.Header, structured.HeaderTemplate) : structured.Header);
            // All items of ItemsSource are walked, with no scrolling or virtualisation. A real
            // CollectionView shows only the items in its viewport and raises
            // RemainingItemsThresholdReached as the user scrolls, which this walk never does.
            var items = iv.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var grouped = iv is GroupableItemsView g && g.IsGrouped;
            if (items.Count == 0)
            {
                if (iv.EmptyView is string s) Add(Clean(s), iv);
                else WalkHeader(iv, iv.EmptyView);
            }
            foreach (var item in items)
            {
                if (grouped && item is IEnumerable group)
                {
                    var gv = (GroupableItemsView)iv;
                    if (gv.GroupHeaderTemplate != null) Walk(ItemView(iv, item, gv.GroupHeaderTemplate));
                    foreach (var child in group.Cast<object>().ToList()) WalkItem(iv, child, iv.ItemTemplate, SelectionOf(iv, child));
                }
                else WalkItem(iv, item, iv.ItemTemplate, SelectionOf(iv, item));
            }
            if (structured != null) WalkHeader(iv, structured.Footer);
        }

        private void WalkHeader(Element owner, object header)
        {
            if (header is string s) { Add(Clean(s), owner); return; }
            if (!(header is View v)) return;
            if (v.Parent == null) v.Parent = owner;
            Walk(v);
        }

        private static Action SelectionOf(ItemsView iv, object item)
        {
            if (!(iv is SelectableItemsView sv)) return null;
            switch (sv.SelectionMode)
            {
                case SelectionMode.Single: return () => sv.SelectedItem = item;
                case SelectionMode.Multiple: return () => { if (sv.SelectedItems.Contains(item)) sv.SelectedItems.Remove(item); else sv.SelectedItems.Add(item); };
                default: return null;
            }
        }

        private void WalkItem(object list, object item, DataTemplate template, Action select)
        {
            if (item == null) return;
            var content = ItemView(list, item, template);
            BeginItem(item, select);
            var before = lines.Count;
            if (content != null) Walk(content);
            if (lines.Count == before) Add(Clean(item.ToString()), item);
            EndItem(item);
            var isSelected = list is SelectableItemsView sv ? sv.SelectedItem == item || (sv.SelectedItems?.Contains(item) ?? false)
                : !IsForms(list) && Equals(Prop(list, "SelectedItem"), item);
            if (isSelected && lines.Count > before) lines[before].Text += " *";
        }

        private void WalkBuiltItem(object list, object view, object item, Action select)
        {
            BeginItem(item, select);
            var before = lines.Count;
            Walk(view);
            if (lines.Count == before && item != null) Add(Clean(item.ToString()), view);
            EndItem(item);
            if (item != null && Equals(Prop(list, "SelectedItem"), item) && lines.Count > before) lines[before].Text += " *";
        }

        private void BeginItem(object item, Action select)
        {
            path.Add(new ItemNode { Item = item, Select = select });
            listDepth++;
            itemStart = true;
        }

        private void EndItem(object item)
        {
            listDepth--;
            path.RemoveAt(path.Count - 1);
            itemStart = false;
        }

        /// <summary>The view of one item, built once through the (selected) template with the item as its BindingContext.</summary>
        private static object ItemView(object list, object item, DataTemplate template)
        {
            if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, list as BindableObject);
            if (template == null) return null;
            var cache = ItemViews.GetValue(list, _ => new Dictionary<object, KeyValuePair<DataTemplate, object>>(ReferenceEqualityComparer.Instance));
            if (cache.TryGetValue(item, out var cached) && cached.Key == template) return cached.Value;
            var content = template.CreateContent();
            if (content is Element e && list is Element owner) e.Parent = owner;
            if (content is BindableObject b) b.BindingContext = item;
            cache[item] = new KeyValuePair<DataTemplate, object>(template, content);
            return content;
        }

        // ---------------------------------------------------------------- taps

        private static readonly Action Nothing = () => { };

        /// <summary>What a finger does on this element itself (null: nothing, the tap goes to its parent).</summary>
        public Action OwnTap(object node)
        {
            if (node is ItemNode item) return item.Select;
            // An input-transparent element lets the finger through to what lies under it.
            if (node is VisualElement see && see.InputTransparent) return null;
            if (node is VisualElement ve && !ve.IsEnabled) return Nothing;
            switch (node)
            {
                case Button b: return b.SendClicked;
                case ImageButton ib: return ib.SendClicked;
                case Switch s: return () => s.IsToggled = !s.IsToggled;
                case CheckBox c: return () => c.IsChecked = !c.IsChecked;
                case RadioButton r: return () => r.IsChecked = true;
                // A real Picker opens the platform's own picker. Here a Choose dialog is put on
                // HostDialogs, with one button per entry plus Cancel. When the walker has no
                // HostDialogs, the tap does nothing at all (see OpenChooser).
                case Picker pk: return () => OpenChooser(pk.Title, Enumerable.Range(0, pk.ItemsSource?.Count ?? pk.Items.Count).Select(i => PickerText(pk, i)).ToList(), i => pk.SelectedIndex = i);
                case TextCell tc when tc.Command != null: return () => { if (tc.Command.CanExecute(tc.CommandParameter)) tc.Command.Execute(tc.CommandParameter); };
            }
            if (!IsForms(node))
            {
                var method = FindMethod(node, "SendClicked") ?? FindMethod(node, "SendTapped");
                if (method != null) return () => method.Invoke(node, null);
                if (Prop(node, "Command") is ICommand command)
                {
                    var parameter = Prop(node, "CommandParameter");
                    return () => { if (command.CanExecute(parameter)) command.Execute(parameter); };
                }
                var check = node.GetType().GetProperty("IsChecked");
                if (check?.PropertyType == typeof(bool) && check.CanWrite) return () => check.SetValue(node, !(bool)check.GetValue(node));
            }
            if (node is View v)
            {
                var taps = v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                var tap = taps.FirstOrDefault(t => t.NumberOfTapsRequired <= 1) ?? taps.FirstOrDefault();
                if (tap != null) return () => tap.SendTapped(v);
            }
            return null;
        }

        /// <summary>A native list to pick one entry from (a picker's or drop-down's list), shown on top like a dialog.</summary>
        private void OpenChooser(string title, IList<string> choices, Action<int> pick)
        {
            if (dialogs == null) return;
            var d = new HostDialog { Kind = "Choose", Title = title };
            d.Cancel = () => dialogs.Close(d);
            for (var i = 0; i < choices.Count; i++)
            {
                var index = i;
                d.Buttons.Add(new KeyValuePair<string, Action>(choices[i], () => { dialogs.Close(d); pick(index); }));
            }
            d.Buttons.Add(new KeyValuePair<string, Action>("Cancel", d.Cancel));
            dialogs.Show(d);
        }

        private static string DisplayText(object owner, object item)
        {
            if (item == null) return "";
            var display = owner.GetType().GetMethod("GetDisplayText", new[] { typeof(object) });
            return display != null ? display.Invoke(owner, new[] { item }) as string ?? "" : item.ToString();
        }

        private static string PickerText(Picker pk, int index)
        {
            if (index < 0) return "";
            if (pk.ItemsSource == null) return index < pk.Items.Count ? pk.Items[index] : "";
            if (index >= pk.ItemsSource.Count) return "";
            var item = pk.ItemsSource[index];
            // A real Picker evaluates ItemDisplayBinding as a binding, so its Converter and
            // StringFormat apply. Here only the dotted Path is followed by reading public
            // properties one by one. A Converter or StringFormat is ignored, and a missing
            // property along the path gives an empty text.
            if (pk.ItemDisplayBinding is Binding binding && !string.IsNullOrEmpty(binding.Path))
            {
                object value = item;
                foreach (var part in binding.Path.Split('.')) value = value == null ? null : Prop(value, part);
                return value?.ToString() ?? "";
            }
            return item?.ToString() ?? "";
        }

        // ---------------------------------------------------------------- lines

        private void Add(string text, object node) => Add(text, node, null, null, true);

        private void Add(string text, object node, Action tap, Action<string> type) => Add(text, node, tap, type, false);

        private void Add(string text, object node, Action tap, Action<string> type, bool resolveTap)
        {
            if (resolveTap)
            {
                tap = null;
                for (var i = path.Count - 1; i >= 0 && tap == null; i--) tap = OwnTap(path[i]);
                if (tap == null && path.Count == 0) tap = OwnTap(node);
            }
            if (listDepth > 0)
            {
                text = new string(' ', 2 * (listDepth - 1)) + (itemStart ? "- " : "  ") + text;
                itemStart = false;
            }
            lines.Add(new ScreenLine { Text = text, Node = node, Tap = tap, Type = type });
        }

        private static string Bracket(string text) => "[" + Clean(text) + "]";

        private static string Disabled(object node) => node is VisualElement ve && !ve.IsEnabled ? " (disabled)" : "";

        /// <summary>One line of text: new lines folded, icon-font glyphs (private-use characters) shown as icon:hex.</summary>
        public static string Clean(string text)
        {
            if (text == null) return "";
            var sb = new StringBuilder();
            foreach (var ch in text)
            {
                if (ch >= '\uE000' && ch <= '\uF8FF') sb.Append("icon:").Append(((int)ch).ToString("x4"));
                else if (ch == '\n') sb.Append(" / ");
                else if (ch != '\r') sb.Append(ch);
            }
            var s = sb.ToString().Trim();
            return s.Length > 200 ? s.Substring(0, 200) + "..." : s;
        }

        private static string SourceName(object source)
        {
            switch (source)
            {
                case null: return "";
                case FileImageSource f: return f.File;
                case UriImageSource u: return u.Uri?.Segments.LastOrDefault() ?? "";
                case FontImageSource g: return Clean(g.Glyph);
                case string s: return s;
                case ImageSource _: return source.GetType().Name;
                default: return source.ToString();
            }
        }

        private static string FindImage(object node)
        {
            switch (node)
            {
                case Image i: return SourceName(i.Source);
                case ImageButton ib: return SourceName(ib.Source);
            }
            if (!IsForms(node) && node.GetType().GetProperty("Source") != null) return SourceName(Prop(node, "Source"));
            if (node is Element e)
                foreach (var child in ((IElementController)e).LogicalChildren)
                {
                    if (!IsShown(child)) continue;
                    var found = FindImage(child);
                    if (found != null) return found;
                }
            return null;
        }

        // ---------------------------------------------------------------- reflection helpers

        private static bool IsForms(object node) => node.GetType().Assembly == FormsAssembly;

        private static bool IsShown(object node)
        {
            if (node is VisualElement ve) return ve.IsVisible;
            return !(Prop(node, "IsVisible") is bool b) || b;
        }

        private static object Prop(object target, string name)
        {
            try
            {
                var p = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                return p != null && p.GetIndexParameters().Length == 0 ? p.GetValue(target) : null;
            }
            catch (AmbiguousMatchException)
            {
                var p = target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).First(x => x.Name == name);
                return p.GetValue(target);
            }
        }

        private static void SetProp(object target, string name, object value) => target.GetType().GetProperty(name)?.SetValue(target, value);

        private static string FirstString(object target, params string[] names)
        {
            foreach (var n in names) if (Prop(target, n) is string s && s.Length > 0) return s;
            return null;
        }

        private static MethodInfo FindMethod(object target, string name)
        {
            var t = target.GetType();
            var m = t.GetMethod(name, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (m != null) return m;
            foreach (var i in t.GetInterfaces())
            {
                m = i.GetMethod(name, Type.EmptyTypes);
                if (m != null) return m;
            }
            return null;
        }
    }
}
