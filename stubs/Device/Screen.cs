// Stand-in for a device's screen (see README): the page on top read as text, with each element
// that can be tapped or typed into numbered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

static class Screen
{
    /// <summary>What a number on the screen does: a tap, or typing into an entry.</summary>
    public class Target
    {
        public string Text;
        public Action Tap;
        public Entry Entry;
    }

    static readonly double width = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Width / Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density;

    public static string Read(List<Target> targets)
    {
        var page = FormsAppCompatActivity.TopPage;
        var text = new StringBuilder();
        if (page == null)
        {
            return "(no page)\n";
        }
        text.Append("== ").Append(page.GetType().Name).Append('\n');
        Walk(page, text, targets, 1);
        return text.ToString();
    }

    static bool Shown(Element element)
    {
        // An element counts as hidden here only when it is not visible or is slid past the right
        // edge. Unlike a real screen, zero opacity, zero size and clipping do not hide it.
        return !(element is VisualElement v) || (v.IsVisible && v.TranslationX < width);
    }

    static bool Tappable(View view, out TapGestureRecognizer tap)
    {
        tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault(t => t.NumberOfTapsRequired == 1);
        return tap != null;
    }

    static void Line(StringBuilder text, int depth, string line)
    {
        text.Append(' ', depth * 2).Append(line).Append('\n');
    }

    static string Number(List<Target> targets, Target target, string text)
    {
        target.Text = text;
        targets.Add(target);
        return "[" + targets.Count + "] " + text;
    }

    /// <summary>The texts and images of a tappable element, as one line.</summary>
    static string Describe(Element element)
    {
        var parts = new List<string>();
        void Collect(Element e)
        {
            if (!Shown(e)) return;
            switch (e)
            {
                case Label label when !string.IsNullOrEmpty(label.Text): parts.Add(label.Text); break;
                case Image image when image.Source != null: parts.Add(Source(image.Source)); break;
            }
            foreach (var child in ((IElementController)e).LogicalChildren) Collect(child);
        }
        Collect(element);
        // Icon font glyphs (private use characters) read as "(icon)".
        var described = System.Text.RegularExpressions.Regex.Replace(string.Join(" ", parts), "[\uE000-\uF8FF]", "(icon)").Trim();
        return described == "" ? "(area)" : described;
    }

    static string Source(ImageSource source) => source is FileImageSource file ? System.IO.Path.GetFileName(file.File) : source.ToString();

    static IEnumerable<Element> Children(Element element)
    {
        if (element is AbsoluteLayout absolute)
        {
            // A full-size child covers the children under it, as a popup or a slid-in menu does.
            var children = absolute.Children.ToList();
            var cover = children.FindLastIndex(c => Shown(c) && AbsoluteLayout.GetLayoutFlags(c) == AbsoluteLayoutFlags.All
                && AbsoluteLayout.GetLayoutBounds(c) == new Rectangle(0, 0, 1, 1));
            return children.Skip(Math.Max(cover, 0));
        }
        return ((IElementController)element).LogicalChildren;
    }

    static void Walk(Element element, StringBuilder text, List<Target> targets, int depth)
    {
        if (!Shown(element)) return;
        switch (element)
        {
            case Entry entry:
                Line(text, depth, Number(targets, new Target { Entry = entry }, "entry \"" + (entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text)
                    + "\" (" + entry.Placeholder + ")" + (entry.IsEnabled ? "" : " disabled")));
                return;
            case Button button:
                Line(text, depth, button.IsEnabled ? Number(targets, new Target { Tap = () => ((IButtonController)button).SendClicked() }, "button " + button.Text) : "button " + button.Text + " disabled");
                return;
            case View view when Tappable(view, out var tap):
                Line(text, depth, Number(targets, new Target { Tap = () => tap.SendTapped(view) }, Describe(view)));
                return;
            case Label label:
                if (!string.IsNullOrEmpty(label.Text)) Line(text, depth, label.Text);
                return;
            case Image image:
                if (image.Source != null) Line(text, depth, "image " + Source(image.Source));
                return;
            case ActivityIndicator indicator:
                if (indicator.IsRunning) Line(text, depth, "(loading)");
                return;
            case WebView web:
                var native = (Renderers.Of(web) as Xamarin.Forms.Platform.Android.WebViewRenderer)?.Control;
                Line(text, depth, native?.Url == null ? "web (loading)" : "web " + native.LastStatus + " " + native.Url + " \u00ab" + native.Title + "\u00bb " + native.Text);
                return;
            case ListView list:
                if (list.Header is View header) Walk(header, text, targets, depth);
                var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                var tapped = typeof(ListView).GetField("ItemTapped", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(list) != null;
                for (var i = 0; i < rows.Count; i++)
                {
                    var cell = rows[i];
                    var row = i;
                    if (cell is ViewCell viewCell && !tapped) Walk(viewCell.View, text, targets, depth);
                    else Line(text, depth, Number(targets, new Target { Tap = () => ((IListViewController)list).NotifyRowTapped(0, row, cell) }, Describe(cell is ViewCell v ? v.View : cell)));
                }
                if (list.Footer is View footer) Walk(footer, text, targets, depth);
                return;
        }
        foreach (var child in Children(element)) Walk(child, text, targets, depth + (element is Layout ? 0 : 1));
    }
}
