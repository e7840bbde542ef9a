/*
 * Nested record types hold keyboard caps, pad spots and key layouts for the main window, with a
 * converter that shows binding text in readable form.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Globalization;
using Microsoft.Win32;

namespace AlvoFen;

public partial class MainWindow : Window
{
    /// <summary>
    /// Pairs an input string and a numeric code with the border and two text blocks that draw that
    /// cap.
    /// </summary>
    private record KbCap(string Input, Border Box, TextBlock TopText, TextBlock MapText, int Code);

    private record PadSpot(PadTarget T, double X, double Y, double R, string Text, bool Rect = false);

    /// <summary>
    /// W defaults to 1 when a key gives no width.
    /// </summary>
    private record KeySpec(string Label, string Input, double W = 1);

    /// <summary>Shows a binding input by its pretty name, or a prompt when it is unbound.</summary>
    private class PrettyConv : IValueConverter
    {
        public object Convert(object v, System.Type t, object p, CultureInfo c)
        {
            // A null or non-string value becomes empty, so it shows the unbound prompt.
            string s = v as string ?? "";
            if (!string.IsNullOrEmpty(s))
                return InputNames.Pretty(s);
            return "[Click to Bind]";
        }

        public object ConvertBack(object v, System.Type t, object p, CultureInfo c)
        {
            // The converter is one-way; writing a value back through it throws.
            throw new System.NotSupportedException();
        }
    }
}
