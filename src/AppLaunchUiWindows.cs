/*
 * Defines two dialogs that are built entirely in code: a first-launch picker for the
 * control-scheme preset and a confirmation shown once the virtual pad starts. The picker builds
 * one card per entry in Profile.GtaLayouts. Each card's buttons record the choice in
 * SelectedLayout and ResetRequested, mark initial setup as done in AppSettings, save it and close
 * the dialog. The caller reads the dialog result and those two properties after the dialog closes.
 * The second dialog has no state and closes with a true result from its button or from Enter,
 * Space or Escape.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Documents;

namespace AlvoFen;

/// <summary>Control-scheme picker shown on first launch: select one of the presets or restore its default keybinds.</summary>
public class GtaLayoutWindow : Window
{
    /// <summary>
    /// The layout the caller should apply once the dialog closes. A card's select or restore button
    /// overwrites it; otherwise it keeps the value chosen in the constructor.
    /// </summary>
    public GtaLayoutId SelectedLayout { get; private set; }
    /// <summary>
    /// True only when the user confirmed "Restore Default" on a card. It tells the caller to reset
    /// that layout's keybinds before applying it.
    /// </summary>
    public bool ResetRequested { get; private set; }

    /// <summary>
    /// Shared by every instance of the window. DarkInk is the text colour on the white badges and
    /// buttons of the active card; PlumCard and ActiveCard are the card backgrounds.
    /// </summary>
    private static readonly Brush DarkInk   = new SolidColorBrush(Color.FromRgb(26, 12, 36));
    private static readonly Brush PlumCard  = new SolidColorBrush(Color.FromArgb(200, 46, 22, 58));
    private static readonly Brush ActiveCard = new SolidColorBrush(Color.FromArgb(235, 75, 35, 82));

    public GtaLayoutWindow(GtaLayoutId currentLayout)
    {
        int total = Profile.GtaLayouts.Length;
        // A default enum value counts as "no layout yet" and falls back to AlvoFen. The card
        // highlighting further down still compares against the raw currentLayout argument.
        SelectedLayout = currentLayout == default ? GtaLayoutId.AlvoFen : currentLayout;

        Title = "TALNORIX NOW Pad — Select GTA 6 Control Scheme (1/4 ★ TALNORIX NOW Pad · 2/4 Default · 3/4 Classic · 4/4 Left-Handed)";
        Width = 1280; Height = 690;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ResizeMode = ResizeMode.NoResize;
        // The third argument is the gradient angle in degrees, so the colour runs diagonally from
        // the lighter top-left to the darker bottom-right.
        Background = new LinearGradientBrush(Color.FromRgb(114, 56, 108), Color.FromRgb(41, 20, 53), 65);
        Foreground = Brushes.White;
        // TextElement.Foreground is inherited, so every TextBlock below is white unless it sets
        // its own Foreground.
        TextElement.SetForeground(this, Brushes.White);

        var outer = new Border
        {
            Margin = new Thickness(14),
            Background = new SolidColorBrush(Color.FromArgb(200, 34, 16, 44)),
            BorderBrush = new SolidColorBrush(Color.FromArgb(130, 255, 255, 255)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(20)
        };
        // DockPanel fills the remaining space with its last child. The header and footer must be
        // docked and added before the card grid, or the grid would not take the middle area.
        var panel = new DockPanel();

        var headerStack = new StackPanel { Margin = new Thickness(0, 0, 0, 14) };
        DockPanel.SetDock(headerStack, Dock.Top);
        headerStack.Children.Add(new TextBlock
        {
            Text = "SETTINGS   /   CONTROL SCHEME",
            FontSize = 13, FontWeight = FontWeights.Bold,
            Foreground = new SolidColorBrush(Color.FromRgb(246, 135, 179))
        });
        headerStack.Children.Add(new TextBlock
        {
            Text = "SELECT YOUR GTA 6 CONTROL SCHEME (1 / 4 ★ TALNORIX NOW Pad  ·  2 / 4 DEFAULT  ·  3 / 4 CLASSIC  ·  4 / 4 LEFT-HANDED)",
            FontSize = 20.5, FontWeight = FontWeights.ExtraBold, Foreground = Brushes.White, Margin = new Thickness(0, 3, 0, 3)
        });
        headerStack.Children.Add(new TextBlock
        {
            Text = "Preset 1/4 (★ TALNORIX NOW Pad) is your custom GTA 6 keybind setup. Presets 2/4, 3/4, and 4/4 match the 3 GTA 6 in-game Control Schemes. Your choice is saved automatically.",
            FontSize = 12.5, Foreground = new SolidColorBrush(Color.FromRgb(226, 212, 232)), TextWrapping = TextWrapping.Wrap
        });
        panel.Children.Add(headerStack);

        var cancelRow = new DockPanel { Margin = new Thickness(0, 12, 0, 0) };
        DockPanel.SetDock(cancelRow, Dock.Bottom);
        var cancelBtn = new Button
        {
            Content = "CONTINUE WITH SELECTED (B)",
            Padding = new Thickness(20, 8, 20, 8), FontWeight = FontWeights.Bold
        };
        // Dismissing still marks setup as complete and saves it, so the picker is not shown again.
        // DialogResult false tells the caller nothing was chosen, and SelectedLayout keeps its
        // constructor value.
        cancelBtn.Click += (_, __) => { AppSettings.Instance.HasCompletedInitialSetup = true; AppSettings.Instance.Save(); DialogResult = false; Close(); };
        DockPanel.SetDock(cancelBtn, Dock.Right);
        cancelRow.Children.Add(cancelBtn);
        cancelRow.Children.Add(new TextBlock
        {
            Text = "Tip: This screen only pops up the first time you open TALNORIX NOW Pad. You can reopen it anytime using 'Compare All 4 Presets'.",
            FontSize = 12,
            Foreground = new SolidColorBrush(Color.FromRgb(214, 196, 222)),
            VerticalAlignment = VerticalAlignment.Center
        });
        panel.Children.Add(cancelRow);

        // One equal-width column per preset card.
        var grid = new UniformGrid { Columns = total, Rows = 1 };
        foreach (var info in Profile.GtaLayouts)
        {
            // Highlighting uses the layout passed in, not SelectedLayout. A card is active only
            // when its Id equals currentLayout.
            var isActive = info.Id == currentLayout;
            var card = new Border
            {
                Margin = new Thickness(5, 2, 5, 2),
                Background = isActive ? ActiveCard : PlumCard,
                BorderBrush = isActive ? Brushes.White : new SolidColorBrush(Color.FromArgb(100, 255, 255, 255)),
                BorderThickness = new Thickness(isActive ? 2.5 : 1),
                CornerRadius = new CornerRadius(5),
                Padding = new Thickness(12, 10, 12, 10)
            };
            // Inside each card, the name badge is docked to the top and the action buttons to the
            // bottom. The callout list is added last, so it fills and centres in the space between
            // them.
            var stack = new DockPanel();

            var nameBadge = new Border
            {
                Background = isActive ? new LinearGradientBrush(Colors.White, Color.FromRgb(200, 178, 210), 0) : new SolidColorBrush(Color.FromArgb(55, 255, 255, 255)),
                CornerRadius = new CornerRadius(2),
                Padding = new Thickness(10, 6, 10, 6),
                Margin = new Thickness(0, 0, 0, 8)
            };
            DockPanel.SetDock(nameBadge, Dock.Top);
            var nameRow = new DockPanel();
            var indexTag = new TextBlock
            {
                Text = $"{info.Index} / {total}",
                FontWeight = FontWeights.ExtraBold, FontSize = 13.5,
                Foreground = isActive ? DarkInk : Brushes.White
            };
            // The tag is docked right before the name is added, so the name takes the remaining
            // width to its left.
            DockPanel.SetDock(indexTag, Dock.Right);
            nameRow.Children.Add(indexTag);
            nameRow.Children.Add(new TextBlock
            {
                Text = info.SchemeName,
                FontWeight = FontWeights.ExtraBold, FontSize = 15,
                Foreground = isActive ? DarkInk : Brushes.White
            });
            nameBadge.Child = nameRow;
            stack.Children.Add(nameBadge);

            var actionStack = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
            DockPanel.SetDock(actionStack, Dock.Bottom);
            var selectBtn = new Button
            {
                Content = isActive ? $"✓ ACTIVE ({info.Index}/{total})" : $"SELECT {info.SchemeName.ToUpper()} ({info.Index}/{total})",
                Padding = new Thickness(8, 8, 8, 8),
                FontSize = 11.5,
                FontWeight = FontWeights.ExtraBold,
                Background = isActive ? Brushes.White : new SolidColorBrush(Color.FromRgb(61, 31, 76)),
                Foreground = isActive ? DarkInk : Brushes.White,
                BorderBrush = Brushes.White
            };
            // Each lambda captures that iteration's info, so every button reports its own card's
            // Id. Setting DialogResult to true closes the window when it is shown with ShowDialog.
            // It throws if the window was opened with Show, so callers must show it modally.
            selectBtn.Click += (_, __) => { SelectedLayout = info.Id; ResetRequested = false; AppSettings.Instance.HasCompletedInitialSetup = true; AppSettings.Instance.Save(); DialogResult = true; Close(); };
            actionStack.Children.Add(selectBtn);

            var resetBtn = new Button
            {
                Content = "↺ RESTORE DEFAULT (X)",
                Padding = new Thickness(6, 5, 6, 5),
                Margin = new Thickness(0, 4, 0, 0),
                FontSize = 10.5,
                FontWeight = FontWeights.SemiBold,
            };
            // Restoring goes through a Yes/No confirmation first. Any answer other than Yes
            // returns early, leaves the window open and changes nothing.
            resetBtn.Click += (_, __) =>
            {
                var answer = MessageBox.Show(
                    $"Restore '{info.SchemeName} ({info.Index}/{total})' back to its default keybinds?",
                    "Restore Default", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (answer != MessageBoxResult.Yes) return;
                // The same exit path as selecting, except that ResetRequested is set so the caller
                // restores this layout's defaults.
                SelectedLayout = info.Id;
                ResetRequested = true;
                AppSettings.Instance.HasCompletedInitialSetup = true;
                AppSettings.Instance.Save();
                DialogResult = true;
                Close();
            };
            actionStack.Children.Add(resetBtn);
            stack.Children.Add(actionStack);

            // Callouts — centered vertically inside the card.
            var listStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            foreach (var callout in info.Callouts)
            {
                // A callout without a hold action shows only its tap label. Otherwise both labels
                // are joined, e.g. tap "Sprint" and hold "Dive" becomes "Sprint · ◎ Dive".
                var labelText = callout.HoldLabel == null ? callout.TapLabel : $"{callout.TapLabel} · ◎ {callout.HoldLabel}";
                var itemRow = new DockPanel { Margin = new Thickness(0, 1.3, 0, 1.3) };
                // The fixed 28-pixel width keeps the label column aligned across rows, whatever
                // the glyph length.
                var buttonBadge = new Border
                {
                    Width = 28,
                    Background = new SolidColorBrush(Color.FromArgb(110, 20, 8, 28)),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(165, 255, 255, 255)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(9),
                    Padding = new Thickness(2, 0.5, 2, 0.5),
                    Margin = new Thickness(0, 0, 6, 0)
                };
                var buttonGlyphText = new TextBlock
                {
                    Text = callout.ButtonGlyph,
                    FontSize = 9,
                    FontWeight = FontWeights.ExtraBold,
                    Foreground = Brushes.White,
                    HorizontalAlignment = HorizontalAlignment.Center
                };
                buttonBadge.Child = buttonGlyphText;
                DockPanel.SetDock(buttonBadge, Dock.Left);
                itemRow.Children.Add(buttonBadge);
                // The columns are equal widths set by the UniformGrid. Long labels are cut off
                // with an ellipsis instead of wrapping and stretching the card.
                itemRow.Children.Add(new TextBlock
                {
                    Text = labelText,
                    FontSize = 10,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = Brushes.White,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis
                });
                listStack.Children.Add(itemRow);
            }
            stack.Children.Add(listStack);
            card.Child = stack;
            grid.Children.Add(card);
        }
        // Added last, so the card grid fills the space between the header and the footer.
        panel.Children.Add(grid);
        outer.Child = panel;
        Content = outer;
    }
}

/// <summary>'Virtual Pad Started' dialog shown after clicking Start, listing the pause and stop hotkeys.</summary>
public class VirtualPadStartedWindow : Window
{
    /// <summary>
    /// The controller type only changes the label text. Any value other than PlayStation is shown
    /// as "Xbox 360".
    /// </summary>
    public VirtualPadStartedWindow(string activeSchemeName, ControllerType controllerType = ControllerType.Xbox)
    {
        Title = "TALNORIX NOW Pad — Virtual Pad Controls";
        Width = 540; Height = 310;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        // WPF allows AllowsTransparency only when WindowStyle is None, and both must be set before
        // the window is shown. Together they remove the frame so only the rounded border is drawn.
        WindowStyle = WindowStyle.None;
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        // Stays above other windows, including the game, until it is dismissed.
        Topmost = true;
        TextElement.SetForeground(this, Brushes.White);

        // The 10-pixel margin leaves transparent space around the rounded corners.
        var border = new Border
        {
            Margin = new Thickness(10),
            Background = new LinearGradientBrush(Color.FromRgb(59, 29, 71), Color.FromRgb(30, 14, 38), 65),
            BorderBrush = new SolidColorBrush(Color.FromRgb(61, 220, 151)),
            BorderThickness = new Thickness(2),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(24, 20, 24, 20)
        };

        var controllerLabel = controllerType == ControllerType.PlayStation ? "PlayStation (DualShock 4)" : "Xbox 360";

        var stack = new StackPanel();
        stack.Children.Add(new TextBlock
        {
            Text = $"🎮   VIRTUAL PAD READY  ·  {controllerLabel.ToUpper()}",
            FontSize = 13, FontWeight = FontWeights.ExtraBold,
            Foreground = new SolidColorBrush(Color.FromRgb(61, 220, 151))
        });
        stack.Children.Add(new TextBlock
        {
            Text = $"Active Preset: {activeSchemeName} ({controllerLabel})",
            FontSize = 17, FontWeight = FontWeights.ExtraBold,
            Foreground = Brushes.White, Margin = new Thickness(0, 4, 0, 14)
        });
        // Each call returns a separate bordered card, and they stack with an 8-pixel gap below
        // each one.
        stack.Children.Add(MakeHotkeyRow("WINDOWS KEY", "Pause & Play Virtual Pad Controls",
            "Unlocks/locks mouse & keyboard without opening the Windows Start Menu."));
        stack.Children.Add(MakeHotkeyRow("CTRL + ALT + DELETE", "Stop Virtual Pad Completely",
            "Immediately stops and disconnects the virtual controller."));

        var okRow = new DockPanel { Margin = new Thickness(0, 14, 0, 0) };
        var okBtn = new Button
        {
            Content = "GOT IT — START & LOCK",
            Padding = new Thickness(20, 8, 20, 8),
            FontWeight = FontWeights.ExtraBold,
            Background = Brushes.White,
            Foreground = new SolidColorBrush(Color.FromRgb(26, 12, 36)),
            BorderBrush = Brushes.White
        };
        // No path closes with false: the button and the keys below all report true.
        okBtn.Click += (_, __) => { DialogResult = true; Close(); };
        DockPanel.SetDock(okBtn, Dock.Right);
        okRow.Children.Add(okBtn);
        okRow.Children.Add(new TextBlock
        {
            Text = "Click 'Got It' (or press Enter / Space) to lock controls.",
            FontSize = 11.5,
            Foreground = new SolidColorBrush(Color.FromRgb(214, 196, 222)),
            VerticalAlignment = VerticalAlignment.Center
        });
        stack.Children.Add(okRow);

        border.Child = stack;
        Content = border;

        // Escape is treated the same as Enter and Space, so the caller cannot tell dismissing
        // apart from confirming.
        KeyDown += (_, e) =>
        {
            if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Space || e.Key == System.Windows.Input.Key.Escape)
            {
                DialogResult = true; Close();
            }
        };
    }

    /// <summary>
    /// Builds one hotkey card: a white key badge docked to the left and, in the rest of the width,
    /// a bold title above a muted explanation line.
    /// </summary>
    private static Border MakeHotkeyRow(string keyLabel, string title, string sub)
    {
        var card = new Border
        {
            Background = new SolidColorBrush(Color.FromArgb(130, 22, 10, 29)),
            BorderBrush = new SolidColorBrush(Color.FromArgb(100, 255, 255, 255)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(12, 8, 12, 8),
            Margin = new Thickness(0, 0, 0, 8)
        };
        var row = new DockPanel();
        var keyBadge = new Border
        {
            Background = Brushes.White,
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(10, 5, 10, 5),
            Margin = new Thickness(0, 0, 12, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Child = new TextBlock
            {
                Text = keyLabel,
                FontSize = 11.5, FontWeight = FontWeights.ExtraBold,
                Foreground = new SolidColorBrush(Color.FromRgb(26, 12, 36))
            }
        };
        // Docked left before the text stack is added, so the text takes the remaining width as the
        // last child.
        DockPanel.SetDock(keyBadge, Dock.Left);
        row.Children.Add(keyBadge);

        var textStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        textStack.Children.Add(new TextBlock
        {
            Text = title,
            FontSize = 13, FontWeight = FontWeights.ExtraBold, Foreground = Brushes.White
        });
        textStack.Children.Add(new TextBlock
        {
            Text = sub,
            FontSize = 11,
            Foreground = new SolidColorBrush(Color.FromRgb(214, 196, 222))
        });
        row.Children.Add(textStack);

        card.Child = row;
        // The caller adds the returned card to its own panel. The bottom margin set on it spaces
        // consecutive rows apart.
        return card;
    }
}
