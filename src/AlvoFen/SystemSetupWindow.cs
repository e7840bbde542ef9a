/*
 * Builds a fixed-size setup dialog in code. The dialog offers to install or repair the virtual
 * controller driver and to create Start Menu and desktop shortcuts. Whether the driver is missing
 * decides the wording and the default ticks. The constructor lays out a DockPanel: the header is
 * docked at the top, the status, progress bar and buttons at the bottom, and the checkbox list
 * fills the space between. The install handler reads the checkboxes in order. It awaits the driver
 * helper, sending status text back through the dispatcher, then creates the shortcuts, and last
 * sets a true dialog result unless the window was already closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace AlvoFen;

public class SystemSetupWindow : Window
{
    private readonly CheckBox _drvChk;
    private readonly CheckBox _startMenuChk;
    private readonly CheckBox _desktopChk;
    private readonly TextBlock _status;
    private readonly ProgressBar _bar;
    private readonly Button _installBtn;
    private readonly Button _skipBtn;
    /// <summary>
    /// Set by the Closed handler so the install handler can tell, after its awaits, that the window
    /// is already gone.
    /// </summary>
    private bool _closed;

    /// <summary>
    /// driverMissing switches the header text, the button captions and whether the driver checkbox
    /// starts ticked. The Start Menu box always starts ticked and the desktop box unticked.
    /// </summary>
    public SystemSetupWindow(bool driverMissing)
    {
        Title = "TALNORIX NOW Pad — System & Driver Setup";
        Width = 560;
        Height = 390;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        ResizeMode = ResizeMode.NoResize;
        Background = new LinearGradientBrush(Color.FromRgb(114, 56, 108), Color.FromRgb(41, 20, 53), 65.0);
        Foreground = Brushes.White;
        TextElement.SetForeground(this, Brushes.White);

        var border = new Border
        {
            Margin = new Thickness(16),
            Background = new SolidColorBrush(Color.FromArgb(215, 34, 16, 44)),
            BorderBrush = new SolidColorBrush(Color.FromArgb(140, 255, 255, 255)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(22)
        };

        var panel = new DockPanel();

        // Header Title
        var titleStack = new StackPanel { Margin = new Thickness(0, 0, 0, 14) };
        // The header is docked to the top and added before the fill child, because DockPanel lays
        // out children in the order they are added.
        DockPanel.SetDock(titleStack, Dock.Top);
        titleStack.Children.Add(new TextBlock
        {
            Text = driverMissing ? "⚠   REQUIRED DRIVER DETECTED MISSING" : "✓   SYSTEM & DRIVER SETUP",
            FontSize = 12,
            FontWeight = FontWeights.ExtraBold,
            Foreground = new SolidColorBrush(driverMissing ? Color.FromRgb(255, 200, 87) : Color.FromRgb(61, 220, 151))
        });
        titleStack.Children.Add(new TextBlock
        {
            Text = driverMissing ? "Install ViGEmBus Virtual Controller Driver" : "TALNORIX NOW Pad Driver & Shortcut Setup",
            FontSize = 20,
            FontWeight = FontWeights.ExtraBold,
            Margin = new Thickness(0, 4, 0, 4)
        });
        titleStack.Children.Add(new TextBlock
        {
            Text = driverMissing
                ? "TALNORIX NOW Pad detected that the ViGEmBus Virtual Controller Driver is not installed on this PC yet. Click 'Install & Continue' to install the bundled driver automatically."
                : "ViGEmBus Virtual Controller Driver is already installed and ready on this PC. You can repair the driver or create shortcuts below.",
            FontSize = 12.5,
            Foreground = new SolidColorBrush(Color.FromRgb(214, 196, 222)),
            TextWrapping = TextWrapping.Wrap
        });
        panel.Children.Add(titleStack);

        // Progress & Actions
        var bottomRow = new StackPanel { Margin = new Thickness(0, 12, 0, 0) };
        // Docked to the bottom before the checkbox list is added, so the list can take only the
        // space that remains.
        DockPanel.SetDock(bottomRow, Dock.Bottom);

        _status = new TextBlock
        {
            Text = "ไดรเวอร์จะถูกดาวน์โหลดจาก GitHub ของผู้พัฒนา ViGEmBus และตรวจค่าแฮชก่อนติดตั้ง (ต้องต่ออินเทอร์เน็ต)",
            FontSize = 11.5,
            Foreground = new SolidColorBrush(Color.FromRgb(214, 196, 222)),
            Margin = new Thickness(0, 0, 0, 6)
        };
        bottomRow.Children.Add(_status);

        _bar = new ProgressBar
        {
            Height = 8,
            Minimum = 0,
            Maximum = 100,
            Value = 0,
            Visibility = Visibility.Collapsed,
            Foreground = new SolidColorBrush(Color.FromRgb(61, 220, 151)),
            Background = new SolidColorBrush(Color.FromRgb(43, 20, 56)),
            Margin = new Thickness(0, 0, 0, 10)
        };
        bottomRow.Children.Add(_bar);

        var actionPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        _skipBtn = new Button
        {
            Content = driverMissing ? "Skip for Now" : "Close",
            Padding = new Thickness(16, 8, 16, 8),
            Margin = new Thickness(0, 0, 8, 0)
        };
        // Skip just closes the window without setting DialogResult, so a caller using ShowDialog
        // gets a false result.
        _skipBtn.Click += (_, _) => { Close(); };

        _installBtn = new Button
        {
            Content = driverMissing ? "⚡  Install Driver & Continue" : "⚡  Apply Setup",
            Padding = new Thickness(20, 8, 20, 8),
            FontWeight = FontWeights.ExtraBold,
            Background = Brushes.White,
            Foreground = new SolidColorBrush(Color.FromRgb(26, 12, 36)),
            BorderBrush = Brushes.White
        };
        _installBtn.Click += InstallBtn_Click;
        // The title bar stays usable while setup runs, because only the two buttons are disabled;
        // this flag records a close from there.
        Closed += (_, _) => _closed = true;

        actionPanel.Children.Add(_skipBtn);
        actionPanel.Children.Add(_installBtn);
        bottomRow.Children.Add(actionPanel);
        panel.Children.Add(bottomRow);

        // Setup Checkboxes
        var chkPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        
        _drvChk = new CheckBox
        {
            Content = driverMissing ? "Install ViGEmBus Virtual Controller Driver (Required)" : "Reinstall / Repair ViGEmBus Virtual Controller Driver (Already installed ✓)",
            IsChecked = driverMissing,
            FontSize = 13,
            FontWeight = FontWeights.SemiBold
        };
        
        _startMenuChk = new CheckBox
        {
            Content = "Create Start Menu Shortcut for TALNORIX NOW Pad",
            IsChecked = true,
            FontSize = 13
        };

        _desktopChk = new CheckBox
        {
            Content = "Create Desktop Shortcut for TALNORIX NOW Pad",
            IsChecked = false,
            FontSize = 13
        };

        chkPanel.Children.Add(_drvChk);
        chkPanel.Children.Add(_startMenuChk);
        chkPanel.Children.Add(_desktopChk);
        // Added last, so the DockPanel's default last-child fill gives the checkbox list the
        // middle area.
        panel.Children.Add(chkPanel);

        border.Child = panel;
        Content = border;
    }

    /// <summary>
    /// Both buttons are disabled first, so the steps cannot start twice and Skip cannot close the
    /// window mid-run. Progress moves in coarse steps: it is 25 at the start and 75 after the
    /// driver step, but only when that step ran. For example, a shortcuts-only run goes straight
    /// from 25 to 100.
    /// </summary>
    private async void InstallBtn_Click(object sender, RoutedEventArgs e)
    {
        _installBtn.IsEnabled = false;
        _skipBtn.IsEnabled = false;
        _bar.Visibility = Visibility.Visible;
        _bar.Value = 25;

        // When the runtime cannot report the process path, this falls back to a fixed executable
        // name in the base directory. Its directory is passed with the path to each shortcut.
        string exePath = Environment.ProcessPath ?? System.IO.Path.Combine(AppContext.BaseDirectory, "TALNORIX-NOW-Pad.exe");
        string exeDir = System.IO.Path.GetDirectoryName(exePath)!;

        // 1. ViGEmBus Driver Installation
        if (_drvChk.IsChecked == true)
        {
            // The status callback goes through Dispatcher.Invoke, so helper messages update the
            // text on the UI thread whichever thread raises them. A failed install only shows a
            // warning; setup still goes on to the shortcut steps.
            var (ok, message) = await DriverHelper.InstallViGEmAsync(status => Dispatcher.Invoke(() => _status.Text = status));
            _bar.Value = 75;
            if (!ok)
            {
                MessageBox.Show(message, "TALNORIX NOW Pad Driver Setup", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        // One try covers both shortcuts. If the Start Menu shortcut throws, the desktop shortcut
        // is not attempted, one warning is shown, and setup still finishes.
        try
        {
            // 2. Start Menu Shortcut
            if (_startMenuChk.IsChecked == true)
            {
                string startMenuPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "TALNORIX NOW Pad.lnk");
                DriverHelper.CreateShortcut(startMenuPath, exePath, exeDir, "TALNORIX NOW Pad — GTA 6 Keyboard & Mouse to Xbox Controller");
            }

            // 3. Desktop Shortcut
            if (_desktopChk.IsChecked == true)
            {
                string desktopPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "TALNORIX NOW Pad.lnk");
                DriverHelper.CreateShortcut(desktopPath, exePath, exeDir, "TALNORIX NOW Pad — GTA 6 Keyboard & Mouse to Xbox Controller");
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("Could not create the shortcut:\n" + ex.Message, "TALNORIX NOW Pad Driver Setup", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        // Reached whether or not the driver and shortcut steps succeeded, so the completion text
        // and the true result do not by themselves mean every step worked.
        _bar.Value = 100;
        _status.Text = "Setup complete!";
        // A short pause lets the full bar and the final text show before the window closes.
        await System.Threading.Tasks.Task.Delay(250);
        
        if (_closed) return; // closed from the title bar while setup ran: no dialog result to set
        DialogResult = true;
        Close();
    }
}
