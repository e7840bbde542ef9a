/*
 * Reads a license text embedded in the assembly and shows it in a scrollable, wrapped monospace
 * window. It also holds a fixed privacy note string.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AlvoFen;

public static class Brand
{
    public static string LicenseText()
    {
        try
        {
            using var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("LICENSES.txt");
            // A missing LICENSES.txt resource or a read error gives an empty string, never null.
            if (s == null) return "";
            using var r = new StreamReader(s);
            return r.ReadToEnd();
        }
        catch { return ""; }
    }
    public const string PrivacyNote = "โปรแกรมนี้ไม่บันทึกและไม่ส่งปุ่มที่คุณกดไปที่ใด และไม่มีการอัปเดตอัตโนมัติ รุ่นใหม่ดาวน์โหลดได้จากเว็บของร้านเท่านั้น";
}

public class LicensesWindow : Window
{
    public LicensesWindow()
    {
        Title = "สัญญาอนุญาตโอเพนซอร์ส";
        Width = 640; Height = 520; WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Background = new SolidColorBrush(Color.FromRgb(0x22, 0x10, 0x2C));
        var sv = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Padding = new Thickness(18) };
        // The text is read once, when the window is constructed, so it is not refreshed later.
        sv.Content = new TextBlock {
            Text = Brand.LicenseText(), Foreground = Brushes.White,
            FontFamily = new FontFamily("Consolas"), FontSize = 12, TextWrapping = TextWrapping.Wrap };
        Content = sv;
    }
}
