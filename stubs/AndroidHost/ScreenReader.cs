// Reads the screen the way a user sees it: the top popup, else the top modal page, else the main page
// (through the selected tab and the top of the navigation stack). Lists labels, text fields, buttons,
// tappable views, list rows, tabs and toolbar items, plus any dialog, spinner or recent toast.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidHost
{
    internal sealed class ScreenReader
    {
        internal sealed class Actionable
        {
            public string Kind, Name, Text;
            public bool Enabled = true;
            public Action Act;
            public string Describe() => Kind + (Name != null ? " " + Name : "") + (string.IsNullOrEmpty(Text) ? "" : " \"" + Text + "\"");
        }

        internal sealed class Field
        {
            public string Name, Placeholder;
            public Action<string> Set;
            public Action Enter;   // the keyboard's return key (entries only)
        }

        readonly List<string> lines = new List<string>();
        readonly List<Actionable> actions = new List<Actionable>();
        readonly List<Field> fields = new List<Field>();
        readonly List<Actionable> swipes = new List<Actionable>();
        readonly List<(string Text, Syncfusion.ListView.XForms.SfListView List, object Item)> drags = new List<(string, Syncfusion.ListView.XForms.SfListView, object)>();
        readonly Dictionary<object, string> names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
        Host host;

        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        public static IEnumerable<Page> AllPages()
        {
            var app = Application.Current;
            if (app?.MainPage == null) yield break;
            var roots = new List<Page> { app.MainPage };
            roots.AddRange(app.MainPage.Navigation.ModalStack);
            roots.AddRange(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack);
            foreach (var r in roots) foreach (var p in Descend(r)) yield return p;
        }

        static IEnumerable<Page> Descend(Page page)
        {
            if (page == null) yield break;
            yield return page;
            IEnumerable<Page> children =
                page is NavigationPage np ? np.Navigation.NavigationStack :
                page is TabbedPage tp ? tp.Children :
                page is FlyoutPage fp ? new[] { fp.Flyout, fp.Detail } :
                (IEnumerable<Page>)Array.Empty<Page>();
            foreach (var c in children.ToList()) foreach (var p in Descend(c)) yield return p;
        }

        static Page RootPage()
        {
            var app = Application.Current;
            return app?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? app?.MainPage;
        }

        /// <summary>The pages on screen, outermost first (popups tell their own pages when they appear).</summary>
        public static List<Page> VisiblePages()
        {
            var list = new List<Page>();
            if (Android.App.Activity.Top is Xamarin.Forms.Platform.Android.FormsAppCompatActivity)
                for (var p = RootPage(); p != null; p = Inner(p)) list.Add(p);
            return list;
        }

        static Page Inner(Page p) => p is IPageContainer<Page> pc ? pc.CurrentPage : p is FlyoutPage fp ? fp.Detail : null;

        public static ScreenReader Read(Host host)
        {
            var r = new ScreenReader { host = host };
            r.ReadAll();
            return r;
        }

        void ReadAll()
        {
            var top = Android.App.Activity.Top;
            if (top == null) { lines.Add("(no activity: the app is closed)"); return; }
            if (!(top is Xamarin.Forms.Platform.Android.FormsAppCompatActivity)) { lines.Add("(" + top.GetType().Name + ")"); return; }

            var chain = VisiblePages();
            if (chain.Count == 0) { lines.Add("(no page yet)"); return; }
            foreach (var p in chain)
            {
                if (p is TabbedPage tp)
                {
                    var tabs = new StringBuilder("tabs:");
                    foreach (var child in tp.Children)
                    {
                        var title = child.Title ?? child.GetType().Name;
                        tabs.Append(child == tp.CurrentPage ? " [" + title + "]" : " " + title);
                        var c = child;
                        actions.Add(new Actionable { Kind = "tab", Text = title, Act = () => tp.CurrentPage = c });
                    }
                    lines.Add(tabs.ToString());
                }
                if (p is NavigationPage np && np.Navigation.NavigationStack.Count > 1)
                    lines.Add("(navigation depth " + np.Navigation.NavigationStack.Count + ": back goes to " + Title(np.Navigation.NavigationStack[np.Navigation.NavigationStack.Count - 2]) + ")");
            }
            var page = chain.Last();
            var popups = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                lines.Add("(popup over " + Title(page) + ")");
                page = popups.Last();
            }
            lines.Add("=== " + Title(page) + " ===");
            foreach (var item in chain.SelectMany(p => p.ToolbarItems).Distinct())
            {
                var ti = item;
                var tt = ti.Text ?? (ti.IconImageSource as FontImageSource)?.Glyph;
                if (string.IsNullOrEmpty(tt)) continue;   // an icon with no glyph (size 0, transparent) shows nothing
                lines.Add("toolbar: " + tt);
                actions.Add(new Actionable { Kind = "toolbar item", Name = NameOf(ti), Text = tt, Enabled = ti.IsEnabled, Act = () => ((IMenuItemController)ti).Activate() });
            }
            Walk(page, 0);
        }

        static string Title(Page p) => p.GetType().Name + (string.IsNullOrEmpty(p.Title) ? "" : " \"" + p.Title + "\"");

        public string Text(DateTime since)
        {
            var sb = new StringBuilder();
            foreach (var l in lines) sb.AppendLine(l);
            foreach (var d in host.Dialogs)
            {
                if (d is AlertArguments a) sb.AppendLine("*** alert: " + a.Title + (string.IsNullOrEmpty(a.Message) ? "" : " — " + a.Message));
                else if (d is ActionSheetArguments s) sb.AppendLine("*** choose: " + s.Title);
                sb.AppendLine("    choices: " + string.Join(" | ", Host.Choices(d).Select(c => "[" + c + "]")));
            }
            if (AndroidHUD.AndHUD.Shared.IsShowing) sb.AppendLine("*** busy: " + AndroidHUD.AndHUD.Shared.Status);
            if (Android.Widget.Toast.LastShown != null && Android.Widget.Toast.LastShownUtc >= since) sb.AppendLine("*** toast: " + Android.Widget.Toast.LastShown);
            return sb.ToString().TrimEnd();
        }

        /// <summary>Something to tap: an exact name, then an exact text (innermost), then the shortest text containing it.</summary>
        public Actionable Find(string target)
        {
            bool Eq(string a) => a != null && string.Equals(a.Trim(), target, StringComparison.OrdinalIgnoreCase);
            return actions.FirstOrDefault(a => Eq(a.Name))
                ?? actions.LastOrDefault(a => Eq(a.Text))
                ?? actions.Where(a => a.Text != null && a.Text.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(a => a.Text.Length).FirstOrDefault();
        }

        public Actionable FindSwipe(string target) =>
            swipes.Where(a => a.Text != null && a.Text.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(a => a.Text.Length).FirstOrDefault();

        /// <summary>A row of a list in drag mode (DragStartMode other than None) whose text contains target.</summary>
        public (string Text, Syncfusion.ListView.XForms.SfListView List, object Item) FindDrag(string target) =>
            drags.Where(d => d.Text.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(d => d.Text.Length).FirstOrDefault();

        public Field FindField(string name) =>
            fields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase))
            ?? fields.FirstOrDefault(f => f.Placeholder != null && f.Placeholder.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0);

        void CollectNames(Element e)
        {
            // x:Name gives the XAML root a field per named element.
            for (var t = e.GetType(); t != null && t.Assembly != typeof(Element).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (typeof(Element).IsAssignableFrom(f.FieldType) && f.GetValue(e) is Element v && !names.ContainsKey(v))
                        names[v] = f.Name.StartsWith("<") ? null : f.Name;
        }

        string NameOf(Element e) => names.TryGetValue(e, out var n) && n != null ? n : !string.IsNullOrEmpty(e.StyleId) ? e.StyleId : string.IsNullOrEmpty(e.AutomationId) ? null : e.AutomationId;

        void Add(int depth, string text) => lines.Add(new string(' ', depth * 2) + text.Replace("\n", "\n" + new string(' ', depth * 2 + 2)));

        static string TextWithin(Element e)
        {
            var parts = new List<string>();
            void Go(Element x)
            {
                if (x is VisualElement v && !v.IsVisible) return;
                if (x is Label l) { var t = LabelText(l); if (!string.IsNullOrWhiteSpace(t)) parts.Add(t.Trim()); }
                else if (x is Button b && !string.IsNullOrWhiteSpace(b.Text)) parts.Add(b.Text.Trim());
                foreach (var c in ((IElementController)x).LogicalChildren) Go(c);
            }
            Go(e);
            return string.Join(" ", parts);
        }

        static string LabelText(Label l) => l.FormattedText != null ? l.FormattedText.ToString() : l.Text;

        void Walk(Element e, int depth)
        {
            if (e is VisualElement ve && !ve.IsVisible) return;
            CollectNames(e);
            if (e is VisualElement rv && Xamarin.Forms.Platform.Android.Platform.GetRenderer(rv) == null && Android.App.Activity.Top != null)
                Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(rv, Android.App.Activity.Top);
            var name = NameOf(e);
            var enabled = !(e is VisualElement en) || en.IsEnabled;

            if (e is View view)
            {
                var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (taps.Count > 0)
                {
                    var text = TextWithin(view);
                    // A tappable picture with no name of its own goes by its first named child (e.g. a logo image).
                    if (name == null && text.Length == 0) name = ((IElementController)view).LogicalChildren.Select(NameOf).FirstOrDefault(n => n != null);
                    Add(depth, "tappable" + (name != null ? " " + name : "") + (text.Length > 0 ? ": " + text : ""));
                    actions.Add(new Actionable { Kind = "tappable", Name = name, Text = text, Enabled = enabled, Act = () => taps.ForEach(t => t.SendTapped(view)) });
                    depth++;
                }
            }

            if (e is SwipeView swipe)
            {
                // A swipe on a row reveals its swipe items; the host's "swipe TEXT" swipes and taps the first one.
                var item = swipe.RightItems.Concat(swipe.LeftItems).OfType<ISwipeItem>().FirstOrDefault();
                if (item != null)
                    swipes.Add(new Actionable { Kind = "swipe", Text = TextWithin(swipe.Content), Act = () =>
                    {
                        var sc = (ISwipeViewController)swipe;
                        sc.SendSwipeStarted(new SwipeStartedEventArgs(SwipeDirection.Left));
                        sc.SendSwipeEnded(new SwipeEndedEventArgs(SwipeDirection.Left, true));
                        item.OnInvoked();
                    } });
            }
            if (e is Syncfusion.ListView.XForms.SfListView sf && sf.AllowSwiping && Syncfusion.ListView.XForms.Control.Helpers.ListViewHelpers.GetScrollView(sf).Content is Layout<View> rows)
            {
                // A row of a Syncfusion list swipes open its RightSwipeTemplate (tap what it reveals next).
                foreach (var row in rows.Children.GroupBy(r => r.BindingContext).Select(g => g.First()).ToList())
                    swipes.Add(new Actionable { Kind = "swipe", Text = TextWithin(row), Act = () => sf.SwipeItem(row.BindingContext, Syncfusion.ListView.XForms.SwipeDirection.Left) });
            }
            if (e is Syncfusion.ListView.XForms.SfListView dl && dl.DragStartMode != Syncfusion.ListView.XForms.DragStartMode.None && Syncfusion.ListView.XForms.Control.Helpers.ListViewHelpers.GetScrollView(dl).Content is Layout<View> dragRows)
                foreach (var row in dragRows.Children.GroupBy(r => r.BindingContext).Select(g => g.First()).ToList())
                    drags.Add((TextWithin(row), dl, row.BindingContext));
            if (e is RefreshView pull && pull.Command != null)
            {
                // Pulling the list down ("tap pull to refresh") sets IsRefreshing, which runs the view's Command.
                Add(depth, "pull to refresh" + (name != null ? " " + name : ""));
                actions.Add(new Actionable { Kind = "pull", Name = name, Text = "pull to refresh", Enabled = enabled, Act = () => pull.IsRefreshing = true });
            }

            switch (e)
            {
                case Label l:
                    var lt = LabelText(l);
                    if (!string.IsNullOrWhiteSpace(lt)) Add(depth, "label" + (name != null ? " " + name : "") + ": " + lt.Trim());
                    return;
                case Entry entry:
                    AddField(depth, "entry", name, entry.Placeholder, entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text, enabled, t => entry.Text = t);
                    fields[fields.Count - 1].Enter = entry.SendCompleted;
                    return;
                case Editor editor:
                    AddField(depth, "editor", name, editor.Placeholder, editor.Text, enabled, t => editor.Text = t);
                    return;
                case SearchBar search:
                    AddField(depth, "search", name, search.Placeholder, search.Text, enabled, t => search.Text = t);
                    actions.Add(new Actionable { Kind = "search button", Name = name, Text = search.Placeholder, Enabled = enabled, Act = () => ((ISearchBarController)search).OnSearchButtonPressed() });
                    return;
                case Button button:
                    // An icon-only button shows its font glyph, which is what the user sees (and can be tapped by).
                    var btext = string.IsNullOrEmpty(button.Text) && button.ImageSource is FontImageSource glyph ? glyph.Glyph : button.Text;
                    Add(depth, "button" + (name != null ? " " + name : "") + ": " + btext + (enabled ? "" : " (disabled)"));
                    actions.Add(new Actionable { Kind = "button", Name = name, Text = btext, Enabled = enabled, Act = () => { var bc = (IButtonController)button; bc.SendPressed(); bc.SendReleased(); bc.SendClicked(); } });
                    return;
                case ImageButton ib:
                    Add(depth, "image button" + (name != null ? " " + name : ""));
                    actions.Add(new Actionable { Kind = "image button", Name = name, Enabled = enabled, Act = () => ((IButtonController)ib).SendClicked() });
                    return;
                case Switch sw:
                    Add(depth, "switch" + (name != null ? " " + name : "") + ": " + (sw.IsToggled ? "on" : "off"));
                    actions.Add(new Actionable { Kind = "switch", Name = name, Enabled = enabled, Act = () => sw.IsToggled = !sw.IsToggled });
                    return;
                case CheckBox cb:
                    Add(depth, "checkbox" + (name != null ? " " + name : "") + ": " + (cb.IsChecked ? "checked" : "unchecked"));
                    actions.Add(new Actionable { Kind = "checkbox", Name = name, Enabled = enabled, Act = () => cb.IsChecked = !cb.IsChecked });
                    return;
                case Picker picker:
                    var items = picker.ItemsSource != null ? picker.ItemsSource.Cast<object>().Select(i => picker.ItemDisplayBinding == null ? i?.ToString() : DisplayOf(picker, i)).ToList() : picker.Items.ToList();
                    // A real Android picker shows its choices only in a dialog after a tap. Here
                    // they are printed on the picker's own line, and the field's Set selects a
                    // choice by its text, ignoring case, without any dialog. Text that matches no
                    // choice gives FindIndex -1, which leaves the picker with no selection.
                    Add(depth, "picker" + (name != null ? " " + name : "") + ": " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < items.Count ? items[picker.SelectedIndex] : "(none)") + "  choices: " + string.Join(" | ", items));
                    fields.Add(new Field { Name = name, Placeholder = picker.Title, Set = t => picker.SelectedIndex = items.FindIndex(i => string.Equals(i, t, StringComparison.OrdinalIgnoreCase)) });
                    return;
                case DatePicker dp:
                    Add(depth, "date" + (name != null ? " " + name : "") + ": " + dp.Date.ToString("yyyy-MM-dd"));
                    // A real date picker opens a calendar dialog. Here the date is set directly
                    // from text parsed with the invariant culture, and that text is not checked
                    // before parsing.
                    fields.Add(new Field { Name = name, Set = t => dp.Date = DateTime.Parse(t, System.Globalization.CultureInfo.InvariantCulture) });
                    return;
                case ActivityIndicator ai:
                    if (ai.IsRunning) Add(depth, "(busy)");
                    return;
                case ListView lv:
                    ReadListView(lv, name, depth);
                    return;
                case ItemsView iv:
                    ReadItemsView(iv, name, depth);
                    return;
                case TableView tv:
                    foreach (var section in tv.Root.ToList())
                    {
                        if (!string.IsNullOrEmpty(section.Title)) Add(depth, "section: " + section.Title);
                        foreach (var cell in section.ToList())
                            if (cell is ViewCell vc && vc.View != null) Walk(vc.View, depth + 1);
                            else Add(depth + 1, "cell: " + CellText(cell));
                    }
                    return;
            }
            foreach (var child in ((IElementController)e).LogicalChildren.ToList()) Walk(child, depth);
        }

        static string DisplayOf(Picker picker, object item)
        {
            var probe = new Label { BindingContext = item };
            probe.SetBinding(Label.TextProperty, picker.ItemDisplayBinding);
            return probe.Text;
        }

        void AddField(int depth, string kind, string name, string placeholder, string text, bool enabled, Action<string> set)
        {
            Add(depth, kind + (name != null ? " " + name : "") + ": \"" + text + "\"" + (string.IsNullOrEmpty(placeholder) ? "" : " (" + placeholder + ")") + (enabled ? "" : " (disabled)"));
            fields.Add(new Field { Name = name, Placeholder = placeholder, Set = set });
        }

        void ReadListView(ListView lv, string name, int depth)
        {
            Add(depth, "list" + (name != null ? " " + name : "") + ":");
            if (lv.Header is View header0) Walk(header0, depth + 1);   // a list's header and footer views scroll with it
            if (lv.Footer is View footer) Walk(footer, depth + 1);
            // Every templated row is read, including rows that would be scrolled out of view,
            // whereas a real Android list shows only the rows that fit on the screen; the printed
            // screen can therefore list more rows than a device would show at once.
            var templated = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            if (lv.IsGroupingEnabled)
            {
                for (int g = 0; g < templated.Count; g++)
                {
                    var group = templated.GetGroup(g);
                    var header = group.HeaderContent;
                    if (header != null) Add(depth + 1, "group: " + CellText(header));
                    for (int i = 0; i < group.Count; i++) AddRow(lv, group[i], depth + 2, g, i);
                }
            }
            else
                for (int i = 0; i < templated.Count; i++) AddRow(lv, templated[i], depth + 1, -1, i);
        }

        void AddRow(ListView lv, Cell cell, int depth, int group, int index)
        {
            var text = CellText(cell);
            Add(depth, "row: " + text);
            actions.Add(new Actionable { Kind = "row", Text = text, Enabled = cell.IsEnabled, Act = () => { if (group >= 0) lv.NotifyRowTapped(group, index, cell); else lv.NotifyRowTapped(index, cell); } });
            if (cell is ViewCell vc && vc.View != null) foreach (var c in ((IElementController)vc.View).LogicalChildren) CollectTapsOnly(c);
        }

        // Tap gestures and buttons inside a list row can be tapped too (they are not printed again).
        void CollectTapsOnly(Element e)
        {
            var before = lines.Count;
            Walk(e, 0);
            lines.RemoveRange(before, lines.Count - before);
        }

        static string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell tc: return tc.Text + (string.IsNullOrEmpty(tc.Detail) ? "" : " — " + tc.Detail);
                case ViewCell vc: return vc.View == null ? "" : TextWithin(vc.View);
                default: return cell.GetType().Name;
            }
        }

        void ReadItemsView(ItemsView iv, string name, int depth)
        {
            Add(depth, "items" + (name != null ? " " + name : "") + ":");
            if (iv.ItemsSource == null) return;
            var cache = itemViews.GetOrCreateValue(iv);
            // Every item in ItemsSource gets a view and is listed, unlike a real CollectionView,
            // which realizes views only for the items on screen. Views are kept in itemViews per
            // ItemsView and per item, so each read after the first reuses the same view instead of
            // applying the template again.
            foreach (var item in iv.ItemsSource.Cast<object>().ToList())
            {
                if (item == null) continue;
                if (!cache.TryGetValue(item, out var view))
                {
                    var template = iv.ItemTemplate is DataTemplateSelector sel ? sel.SelectTemplate(item, iv) : iv.ItemTemplate;
                    view = template?.CreateContent() as View ?? new Label { Text = item.ToString() };
                    view.BindingContext = item;
                    iv.AddLogicalChild(view);
                    cache[item] = view;
                }
                var text = TextWithin(view);
                Add(depth + 1, "item: " + text);
                if (iv is SelectableItemsView siv && siv.SelectionMode != SelectionMode.None)
                {
                    var it = item;
                    actions.Add(new Actionable { Kind = "item", Text = text, Act = () =>
                    {
                        // With multiple selection a tap ticks or unticks the row.
                        if (siv.SelectionMode != SelectionMode.Multiple) siv.SelectedItem = it;
                        else if (!siv.SelectedItems.Remove(it)) siv.SelectedItems.Add(it);
                    } });
                }
                CollectTapsOnly(view);
            }
        }
    }
}
