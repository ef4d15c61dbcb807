/*
 * Rewrites displayed text in place. A tree walk hooks every TextBlock, its runs, each
 * ContentControl holding a string and every element's tooltip, then passes their text through
 * Convert and writes back whatever differs. Attach drives walks from a window's Loaded event and,
 * while L.Hebrew is set, from a layout-triggered timer. ApplyAll forces a refreshing walk that
 * also re-reads bindings and reprocesses elements hooked earlier. Hooked records which objects
 * already carry handlers, so repeated walks never subscribe twice.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace VELNENEX.WinWizard.UI;

/// <summary>
/// Translates every English string in the program to Hebrew when that language is chosen.
/// The strings live at their call sites, so this is convention-free: anything built through
/// <see cref="L.T"/> is translated by the source string itself, and anything written as an
/// English literal is matched against the same table. Strings nobody has translated are
/// shown untranslated rather than hidden.
/// </summary>
public static class Translator
{
    /// <summary>
    /// Descriptors allow subscribing to changes of these dependency properties on any instance
    /// without subclassing the controls.
    /// </summary>
    private static readonly DependencyPropertyDescriptor TextBlockText =
        DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock));
    private static readonly DependencyPropertyDescriptor RunText =
        DependencyPropertyDescriptor.FromProperty(Run.TextProperty, typeof(Run));
    private static readonly DependencyPropertyDescriptor Content =
        DependencyPropertyDescriptor.FromProperty(ContentControl.ContentProperty, typeof(ContentControl));
    private static readonly DependencyPropertyDescriptor Tip =
        DependencyPropertyDescriptor.FromProperty(FrameworkElement.ToolTipProperty, typeof(FrameworkElement));

    //Weak by key, so a hooked element can still be collected once its window is gone.
    //Keys are compared by reference, so dependency objects' value equality cannot collapse
    //two distinct controls into one entry the way a hash-based table would.
    private static readonly ConditionalWeakTable<DependencyObject, object> Hooked = new();

    /// <summary>
    /// A plain textbox holds its text in a value that raises no event, so one changed later by
    /// a binding is never re-translated and stays in English while the rest of the page turned
    /// Hebrew. Re-translate when the page re-renders during layout, throttled to a quiet 300 ms
    /// while painting. A one-shot pass would also miss any text bound after open.
    /// </summary>
    public static void Attach(Window w)
    {
        var timer = new DispatcherTimer(DispatcherPriority.Background, w.Dispatcher)
        {
            Interval = System.TimeSpan.FromMilliseconds(300)
        };
        // The tick stops the timer, so the first LayoutUpdated while it is idle schedules exactly
        // one walk 300 ms later; layout passes in between add nothing. These walks do not refresh,
        // so they only reach elements not yet hooked.
        timer.Tick += (_, _) => { timer.Stop(); Walk(w, refresh: false); };
        w.Loaded += (_, _) => Walk(w, refresh: false);
        w.LayoutUpdated += (_, _) => { if (L.Hebrew && !timer.IsEnabled) timer.Start(); };
    }

    public static void ApplyAll(DependencyObject root) => Walk(root, refresh: true);

    private static void Walk(DependencyObject root, bool refresh = false)
    {
        // An element can be reached through both its logical and its visual parent, so seen limits
        // it to one visit per walk.
        var seen = new HashSet<DependencyObject>();
        void Visit(DependencyObject d)
        {
            if (d == null || !seen.Add(d)) return;
            //Opt-out for text that must never be translated — code samples, blocks the program
            //reads its input back from, protocol terms. Set `Tag="raw"` on the element; what it
            //holds, such as the TextBlock WPF makes for a button's string content, is skipped too.
            if (d as FrameworkElement is { Tag: "raw" }) return;
            Hook(d, refresh);
            // Children are copied into a list first because hooking can rewrite content, and with
            // it the collection being enumerated.
            foreach (var child in LogicalTreeHelper.GetChildren(d).OfType<DependencyObject>().ToList())
                Visit(child);
            //ItemsControl pages are not in the logical tree; without this pass every card
            //built as a template was skipped — titles stayed English and their tips kept
            //the language they were first set in.
            if (d is Visual || d is System.Windows.Media.Media3D.Visual3D)
                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
                    Visit(VisualTreeHelper.GetChild(d, i));
        }
        Visit(root);
    }

    private static void Hook(DependencyObject d, bool refresh = false)
    {
        // A fresh object is recorded and gets its handlers. An object seen before is reprocessed
        // only on a refreshing pass, and then without subscribing again.
        var fresh = !Hooked.TryGetValue(d, out _);
        if (!fresh && !refresh) return;
        if (fresh) Hooked.Add(d, null);
        switch (d)
        {
            // For example, a TextBlock holding a Run, a LineBreak and another Run has three
            // inlines and takes this branch; a single Run or no inlines at all goes to the plain
            // branch.
            case TextBlock t when t.Inlines.Count > 1 || (t.Inlines.Count == 1 && t.Inlines.FirstInline is not Run):
                // A block made of several runs or mixed with other inlines would lose that
                // structure if rebuilt, so each run is translated on its own. Skipping these
                // entirely left every line of it in English.
                foreach (var run in t.Inlines.OfType<Run>().ToList())
                {
                    // Runs are tracked in Hooked apart from their TextBlock, so a refreshing pass
                    // translates them again without adding a second handler.
                    if (!Hooked.TryGetValue(run, out _))
                    {
                        Hooked.Add(run, null);
                        RunText.AddValueChanged(run, OnChanged);
                    }
                    Translate(run, refresh);
                }
                break;
            case TextBlock:
                if (fresh) TextBlockText.AddValueChanged(d, OnChanged);
                Translate(d, refresh);
                break;
            // A Window is also a ContentControl but is excluded here; only its tooltip is handled
            // below.
            case ContentControl cc when cc is not Window:
                if (fresh) Content.AddValueChanged(d, OnChanged);
                Translate(d, refresh);
                break;
        }
        if (d is FrameworkElement fe)
        {
            if (fresh) Tip.AddValueChanged(fe, OnTipChanged);
            TranslateTip(fe, refresh);
        }
    }

    /// <summary>
    /// These handlers also fire on the write Set itself makes. Because Set writes only when Convert
    /// changes the text, the chain ends once Convert returns its input unchanged.
    /// </summary>
    private static void OnChanged(object sender, System.EventArgs e) => Translate((DependencyObject)sender);
    private static void OnTipChanged(object sender, System.EventArgs e) => TranslateTip((FrameworkElement)sender);

    private static string Convert(string text) =>
        L.Hebrew ? L.T(L.English(text)) : L.English(text);

    private static void Translate(DependencyObject d, bool refresh = false)
    {
        switch (d)
        {
            case TextBlock t:
                Pull(t, TextBlock.TextProperty, refresh);
                Set(t, TextBlock.TextProperty, t.Text);
                break;
            case Run r:
                //A run's text is not a ContentControl, so a binding landing on one would go
                //unseen even by the re-translating walk — pull it before judging translation.
                Pull(r, Run.TextProperty, refresh);
                Set(r, Run.TextProperty, r.Text);
                break;
            // Content is read again after Pull; if it is no longer a string, the string matched
            // before is used.
            case ContentControl cc when cc.Content is string s:
                Pull(cc, ContentControl.ContentProperty, refresh);
                Set(cc, ContentControl.ContentProperty, cc.Content as string ?? s);
                break;
        }
    }

    private static void TranslateTip(FrameworkElement fe, bool refresh = false)
    {
        Pull(fe, FrameworkElement.ToolTipProperty, refresh);
        // Only string tooltips are converted; a ToolTip control or any other object is left as it
        // is.
        if (fe.ToolTip is string s)
            Set(fe, FrameworkElement.ToolTipProperty, s);
    }

    /// <summary>On a refreshing pass, re-read a bound value from its source, without which a
    /// value applied later is invisible to the walk and the Hebrew copy can never appear.</summary>
    private static void Pull(DependencyObject d, DependencyProperty p, bool refresh)
    {
        // A property with no binding yields null here and is left untouched.
        if (refresh) BindingOperations.GetBindingExpression(d, p)?.UpdateTarget();
    }

    private static void Set(DependencyObject d, DependencyProperty p, string current)
    {
        // Null or empty text is never converted. Otherwise the value is written only when the
        // result differs ordinally from what is shown.
        if (string.IsNullOrEmpty(current)) return;
        var shown = Convert(current);
        if (!string.Equals(shown, current, System.StringComparison.Ordinal))
            //SetCurrentValue, never the plain setter: a binding targeting Text renders
            //through this same property, and overwriting it would orphan the binding —
            //the field stops live-updating and typing replaces a block of text outright.
            d.SetCurrentValue(p, shown);
    }
}
