/*
 * Shows an available release in a fixed-size window: its title, the current-to-new version change,
 * the repository, the asset name and scrollable release notes, with a progress bar and two
 * buttons. The release passed in is kept and handed to the updater when the user chooses to
 * install. The install handler gives the updater a progress callback that sets the bar percentage
 * and the status text on the UI thread. On failure it re-enables the buttons and reports the
 * error, so the user can retry or dismiss the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace AlvoFen;

public class UpdateWindow : Window
{
    /// <summary>
    /// Kept from the constructor, because the click handler needs the same release to download.
    /// </summary>
    private readonly ReleaseInfo _rel;
    private readonly ProgressBar _bar;
    private readonly TextBlock _status;
    private readonly Button _installBtn;
    private readonly Button _laterBtn;

    public UpdateWindow(ReleaseInfo rel)
    {
        _rel = rel;
        Title = $"TALNORIX NOW Pad Update Available — {rel.TagName}";
        Width = 540;
        Height = 420;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        ResizeMode = ResizeMode.NoResize;
        Background = new SolidColorBrush(Color.FromRgb(34, 16, 44));
        Foreground = Brushes.White;
        TextElement.SetForeground(this, Brushes.White);

        var border = new Border
        {
            Margin = new Thickness(16),
            Background = new SolidColorBrush(Color.FromRgb(30, 33, 40)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(61, 220, 151)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(20)
        };

        var panel = new DockPanel();

        // Header Title
        var titleStack = new StackPanel { Margin = new Thickness(0, 0, 0, 12) };
        // The header is docked to the top and added first, because DockPanel lays out children in
        // the order they are added.
        DockPanel.SetDock(titleStack, Dock.Top);
        titleStack.Children.Add(new TextBlock
        {
            Text = "NEW GITHUB UPDATE AVAILABLE",
            FontSize = 11,
            FontWeight = FontWeights.Bold,
            Foreground = new SolidColorBrush(Color.FromRgb(61, 220, 151))
        });
        titleStack.Children.Add(new TextBlock
        {
            Text = $"{rel.Title}  ({Updater.CurrentVersionString} → {rel.TagName})",
            FontSize = 20,
            FontWeight = FontWeights.Bold,
            Margin = new Thickness(0, 4, 0, 2)
        });
        // An empty or null asset name is shown as "Source release" instead of a blank value.
        titleStack.Children.Add(new TextBlock
        {
            Text = $"Repository: {AppSettings.Instance.GitHubRepo}   ·   Asset: {(string.IsNullOrEmpty(rel.AssetName) ? "Source release" : rel.AssetName)}",
            FontSize = 12,
            Foreground = new SolidColorBrush(Color.FromRgb(139, 145, 160))
        });
        panel.Children.Add(titleStack);

        // Bottom Actions Row
        var bottomRow = new StackPanel { Margin = new Thickness(0, 12, 0, 0) };
        // Docked to the bottom before the notes are added, so the notes only get the space that is
        // left.
        DockPanel.SetDock(bottomRow, Dock.Bottom);

        _status = new TextBlock
        {
            Text = "Click 'Install Update & Restart' to automatically download and apply this update.",
            FontSize = 12,
            Foreground = new SolidColorBrush(Color.FromRgb(139, 145, 160)),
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
            Background = new SolidColorBrush(Color.FromRgb(38, 42, 51)),
            Margin = new Thickness(0, 0, 0, 12)
        };
        bottomRow.Children.Add(_bar);

        var actionPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        _laterBtn = new Button
        {
            Content = "Remind Me Later",
            Padding = new Thickness(14, 8, 14, 8),
            Margin = new Thickness(0, 0, 8, 0)
        };
        // Closing here leaves DialogResult unset; nothing else happens on this path.
        _laterBtn.Click += (_, _) => { Close(); };

        _installBtn = new Button
        {
            Content = "⬇  Install Update & Restart",
            Padding = new Thickness(18, 8, 18, 8),
            FontWeight = FontWeights.Bold,
            Background = new SolidColorBrush(Color.FromRgb(30, 138, 90)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(61, 220, 151))
        };
        _installBtn.Click += InstallBtn_Click;

        actionPanel.Children.Add(_laterBtn);
        actionPanel.Children.Add(_installBtn);
        bottomRow.Children.Add(actionPanel);
        panel.Children.Add(bottomRow);

        // Scrollable Release Notes
        var notesBorder = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(21, 23, 28)),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(12)
        };
        var notesScroll = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        // Null, empty or whitespace-only notes fall back to a fixed message, so the scroll area is
        // never blank.
        notesScroll.Content = new TextBlock
        {
            Text = string.IsNullOrWhiteSpace(rel.Notes) ? "No release notes provided." : rel.Notes,
            TextWrapping = TextWrapping.Wrap,
            FontSize = 13,
            LineHeight = 20
        };
        notesBorder.Child = notesScroll;
        // Added last, so the DockPanel's default last-child fill gives the scrollable notes the
        // middle of the window.
        panel.Children.Add(notesBorder);

        border.Child = panel;
        Content = border;
    }

    /// <summary>
    /// Both buttons are disabled for the whole download, so the install cannot be started twice or
    /// the window dismissed through Remind Me Later mid-run.
    /// </summary>
    private async void InstallBtn_Click(object sender, RoutedEventArgs e)
    {
        _installBtn.IsEnabled = false;
        _laterBtn.IsEnabled = false;
        // The bar becomes visible but stays at 0 until the updater first reports progress.
        _bar.Visibility = Visibility.Visible;

        try
        {
            // The callback passes a percentage, which is used directly as the bar value on the 0
            // to 100 range, along with a message. Dispatcher.Invoke runs both updates on the UI
            // thread, whichever thread reports them.
            await Updater.DownloadAndInstallUpdateAsync(_rel, (pct, msg) =>
            {
                Dispatcher.Invoke(() =>
                {
                    _bar.Value = pct;
                    _status.Text = msg;
                });
            });
        }
        catch (Exception ex)
        {
            // Only the failure path re-enables the buttons, so the user can retry. On success the
            // buttons stay disabled and nothing here closes the window.
            _installBtn.IsEnabled = true;
            _laterBtn.IsEnabled = true;
            _status.Text = "Update failed: " + ex.Message;
            MessageBox.Show("Could not install update:\n" + ex.Message, "TALNORIX NOW Pad Update", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
