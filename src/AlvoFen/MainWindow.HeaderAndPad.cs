/*
 * Builds the main window's header and its controller diagram, and keeps them in step with the
 * current profile. The header shows the scheme name and position, taken from the entry in
 * `Profile.GtaLayouts` that matches the current profile's `LayoutId`. It also shows a ViGEmBus
 * driver badge and a GitHub update check, which stores a found release in `_pendingUpdate` so
 * later clicks reopen it instead of checking again. `BuildPad` empties the `Pad` canvas and the
 * shared `_shapes`, `_spotTexts` and `_calloutRows` collections. It then redraws the background,
 * the controller body, one clickable marker per entry in `Spots` and 18 callout rows, nine per
 * side. Callout rows hold no fixed target: each click or recolour looks up the current layout's
 * callout for that side and slot index, so a layout change is picked up without rebuilding.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;

namespace AlvoFen;

public partial class MainWindow : Window
{
    // ================= Header controls =================
    private void UpdateSchemeHeader()
    {
        // A missing current profile counts as `Custom`; when no layout has the id, the else branch
        // shows the profile's own name instead of a scheme.
        GtaLayoutId curId = _cur?.LayoutId ?? GtaLayoutId.Custom;
        var layout = Profile.GtaLayouts.FirstOrDefault(x => x.Id == curId);
        if (layout != null)
        {
            SchemeNameText.Text = layout.SchemeName;
            // Shows the layout's own `Index` property, not its array position, over the layout
            // count, e.g. `Index` 3 of 8 layouts gives "3  /  8".
            SchemeIndexText.Text = $"{layout.Index}  /  {Profile.GtaLayouts.Length}";
        }
        else
        {
            // With no profile at all, both texts read "Custom".
            SchemeNameText.Text = _cur?.Name ?? "Custom";
            SchemeIndexText.Text = "Custom";
        }
    }
    private void RefreshDriverBadge()
    {
        // The driver check is re-run on every refresh, so the badge turns green once installed and
        // amber otherwise.
        bool ok = DriverHelper.IsViGEmInstalled();
        DriverBtn.Content = ok ? "✓ ViGEmBus Ready" : "⚠ Install ViGEmBus Driver";
        DriverBtn.Foreground = ok
            ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(61, 220, 151))
            : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 200, 87));
    }
    private void DriverBtn_Click(object sender, RoutedEventArgs e)
    {
        // `ShowDialog` blocks until the setup window closes, so the refresh below sees any driver
        // install done inside the dialog.
        new SystemSetupWindow(driverMissing: !DriverHelper.IsViGEmInstalled()) { Owner = this }.ShowDialog();
        RefreshDriverBadge();
    }

    // ================= Updates (GitHub) =================
    private async void UpdateBtn_Click(object sender, RoutedEventArgs e)
    {
        // Once a check has found a release, the button reopens that release's window and does not
        // query GitHub again.
        if (_pendingUpdate != null)
        {
            new UpdateWindow(_pendingUpdate) { Owner = this }.ShowDialog();
            return;
        }
        await CheckForUpdatesAsync(silentIfUpToDate: false);
    }

    private async Task CheckForUpdatesAsync(bool silentIfUpToDate)
    {
        // The button is disabled for the await so a second click cannot start an overlapping
        // check.
        UpdateBtn.IsEnabled = false;
        UpdateStatusText.Text = "Checking GitHub for updates...";
        // A non-null `error` means the check failed; `release` and `available` are only read when
        // it is null.
        var (release, available, error) = await Updater.CheckForUpdateAsync();
        UpdateBtn.IsEnabled = true;

        if (error != null)
        {
            // In silent mode an error only clears the status line; otherwise it is shown in the
            // status line and in a message box.
            UpdateStatusText.Text = silentIfUpToDate ? "" : "Update check: " + error;
            if (!silentIfUpToDate)
                System.Windows.MessageBox.Show("Could not check for updates from " + AppSettings.Instance.GitHubRepo + ":\n\n" + error,
                    "TALNORIX NOW Pad Update Check", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // Both the flag and a non-null release are needed; anything else is treated as up to date.
        if (available && release != null)
        {
            // Stored so later clicks take the shortcut at the top of `UpdateBtn_Click`.
            _pendingUpdate = release;
            UpdateBtn.Content = "⬇ Update to " + release.TagName;
            UpdateBtn.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 138, 90));
            UpdateBtn.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(61, 220, 151));
            UpdateStatusText.Text = "New release " + release.TagName + " available on GitHub!";
            // Opens even when `silentIfUpToDate` is true; silent mode only hides the error and
            // up-to-date messages.
            new UpdateWindow(release) { Owner = this }.ShowDialog();
        }
        else
        {
            UpdateStatusText.Text = "";
            // `release` may be null here, so the message falls back to the running version string.
            if (!silentIfUpToDate)
                System.Windows.MessageBox.Show("You are running the latest version of TALNORIX NOW Pad (" + Updater.CurrentVersionString + ").\n\n" +
                    "Latest GitHub release: " + (release?.TagName ?? Updater.CurrentVersionString),
                    "TALNORIX NOW Pad is Up to Date", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    // ============================================================
    // Diagram construction: matches the DualSense-style controller silhouette photo.
    // ============================================================
    private void BuildPad()
    {
        // All three are cleared before rebuilding so repeated calls don't stack duplicate elements
        // or stale lookups; `_spotTexts` is cleared just before the markers are built.
        Pad.Children.Clear();
        _shapes.Clear();
        _calloutRows.Clear();

        // 1. Draw three hand silhouette psd-like shadows in the background layer
        try
        {
            // Draws one quadratic curve from the base point up to a tip that is `height` higher
            // and `tiltX` to the side, then fans six finger strokes out of the tip. The
            // surrounding try discards any exception here, so the rest of the diagram is still
            // built.
            void DrawPalmSilhouette(double baseX, double baseY, double height, double tiltX)
            {
                var palmFill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(48, 16, 5, 24)); // #100518 core ultraviolet shadow

                // A smooth flowing palm shadow
                double tipX = baseX + tiltX;
                // Worked example for the left palm (720, 555, 360, -18): tip (702, 195), control
                // point (712.8, 375).
                double tipY = baseY - height;

                double cp1X = baseX + tiltX * 0.4;
                double cp1Y = baseY - height * 0.5;

                // `Invariant` keeps '.' as the decimal mark; a culture that used ',' would clash
                // with the coordinate separator `Geometry.Parse` expects. "0.#" rounds each value
                // to one decimal.
                string palmPath = System.FormattableString.Invariant($"M {baseX:0.#},{baseY:0.#} Q {cp1X:0.#},{cp1Y:0.#} {tipX:0.#},{tipY:0.#}");
                var palmMain = new System.Windows.Shapes.Path
                {
                    Stroke = palmFill,
                    StrokeThickness = 11,
                    Data = System.Windows.Media.Geometry.Parse(palmPath)
                };
                // Silhouettes go into `Pad` before everything else, so later elements draw over
                // them.
                Pad.Children.Add(palmMain);

                // Add parallel finger strokes on top at the fingertip node
                var fingerStrokes = new[]
                {
                    System.FormattableString.Invariant($"M {tipX:0.#},{tipY:0.#} Q {tipX - 65:0.#},{tipY - 30:0.#}  {tipX - 115:0.#},{tipY + 25:0.#}"),
                    System.FormattableString.Invariant($"M {tipX:0.#},{tipY:0.#} Q {tipX - 55:0.#},{tipY - 5:0.#}  {tipX - 95:0.#},{tipY + 60:0.#}"),
                    System.FormattableString.Invariant($"M {tipX:0.#},{tipY:0.#} Q {tipX - 35:0.#},{tipY - 55:0.#}  {tipX - 75:0.#},{tipY - 25:0.#}"),
                    System.FormattableString.Invariant($"M {tipX:0.#},{tipY:0.#} Q {tipX + 45:0.#},{tipY - 50:0.#}  {tipX + 90:0.#},{tipY - 15:0.#}"),
                    System.FormattableString.Invariant($"M {tipX:0.#},{tipY:0.#} Q {tipX + 65:0.#},{tipY - 20:0.#}  {tipX + 115:0.#},{tipY + 30:0.#}"),
                    System.FormattableString.Invariant($"M {tipX:0.#},{tipY:0.#} Q {tipX + 50:0.#},{tipY + 5:0.#}  {tipX + 85:0.#},{tipY + 65:0.#}")
                };

                // Each finger stroke starts at the palm tip and ends at a fixed offset from it,
                // with round end caps.
                foreach (var fStroke in fingerStrokes)
                {
                    var fp = new System.Windows.Shapes.Path
                    {
                        Stroke = palmFill,
                        StrokeThickness = 7,
                        StrokeEndLineCap = System.Windows.Media.PenLineCap.Round,
                        Data = System.Windows.Media.Geometry.Parse(fStroke)
                    };
                    Pad.Children.Add(fp);
                }
            }

            // Back silhouettes supporting the controller from left, center, and right
            DrawPalmSilhouette(720, 555, 360, -18); // Left palm
            // Only the three calls differ; all three share the brush and stroke shapes set inside
            // `DrawPalmSilhouette`.
            DrawPalmSilhouette(855, 560, 310, 8);  // Center support palm
            DrawPalmSilhouette(975, 560, 345, -10);  // Right palm
        }
        catch { }

        // 2. SCHEMATIC layout text header at the top center
        _schematicHeaderText = new System.Windows.Controls.TextBlock
        {
            Text = "ON FOOT",
            FontSize = 22,
            FontWeight = System.Windows.FontWeights.ExtraBold,
            Foreground = System.Windows.Media.Brushes.White
        };
        // `Measure` fills `DesiredSize`, which the centring on x = 540 below depends on; without
        // it the width would read as 0.
        _schematicHeaderText.Measure(new System.Windows.Size(300, 50));
        System.Windows.Controls.Canvas.SetLeft(_schematicHeaderText, 540 - _schematicHeaderText.DesiredSize.Width / 2);
        System.Windows.Controls.Canvas.SetTop(_schematicHeaderText, 18);
        Pad.Children.Add(_schematicHeaderText);

        // 3. Schematic vertical connection line from header down to controller equator
        Pad.Children.Add(new System.Windows.Shapes.Line
        {
            X1 = 540, Y1 = 54, X2 = 540, Y2 = 165,
            Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(106, 131, 183)), StrokeThickness = 1.6
        });

        // 4. Flowing silhouette layers (triggers overlap under main shoulder shell with soft shadow depth)
        var shadow = new System.Windows.Shapes.Path
        {
            Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(65, 0, 0, 0)), // Soft ultraviolet/black drop shadow
            Data = System.Windows.Media.Geometry.Parse(
          "M 470,185 L 610,185 C 655,185 685,205 698,255 C 715,320 728,395 704,424 C 685,445 658,425 636,388 C 622,366 605,358 580,358 L 500,358 C 475,358 458,366 444,388 C 422,425 395,445 376,424 C 352,395 365,320 382,255 C 395,205 425,185 470,185 Z")
        };
        // Uses the same outline as the body, shifted 8 px down, and is added first so the body
        // covers all but the lower edge.
        Canvas.SetTop(shadow, 8);
        Pad.Children.Add(shadow);

        // The outline string must stay identical to the shadow's above, or the shadow stops lining
        // up.
        var bodyPath = new System.Windows.Shapes.Path
        {
            // Remarkably pale, clean white gradient body of the controller
            Fill = new System.Windows.Media.LinearGradientBrush(
                System.Windows.Media.Color.FromRgb(251, 249, 255),
                System.Windows.Media.Color.FromRgb(233, 223, 253),
                90),
            Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(21, 16, 32)),
            StrokeThickness = 2.5,
            // Tapered streamlined trigger housings fused with ergonomic grip cones
            Data = System.Windows.Media.Geometry.Parse(
               "M 470,185 L 610,185 C 655,185 685,205 698,255 C 715,320 728,395 704,424 C 685,445 658,425 636,388 C 622,366 605,358 580,358 L 500,358 C 475,358 458,366 444,388 C 422,425 395,445 376,424 C 352,395 365,320 382,255 C 395,205 425,185 470,185 Z")
        };
        Pad.Children.Add(bodyPath);

        // Dark circular touchpad element
        var tp = new System.Windows.Shapes.Ellipse
        {
            Width = 58,
            Height = 58,
            Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(40, 40, 50)),
            Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(69, 69, 85)),
            StrokeThickness = 1.5
        };
        // Places the 58 px touchpad with its centre at (502, 312).
        Canvas.SetLeft(tp, 473);
        Canvas.SetTop(tp, 283);
        Pad.Children.Add(tp);

        // 5. Build interactive target button markers on the schematic grid
        _spotTexts.Clear();
        // Each spot gives a centre (`X`, `Y`), a size `R`, a shape flag `Rect` and a target `T`.
        foreach (var s in Spots)
        {
            System.Windows.Shapes.Shape shape;
            // A circle is 2R across; a rectangle is 2.5R by 1.2R, e.g. R = 10 gives 25 × 12.
            if (s.Rect == false)
            {
                shape = new System.Windows.Shapes.Ellipse { Width = s.R * 2, Height = s.R * 2 };
            }
            else
            {
                shape = new System.Windows.Shapes.Rectangle { Width = s.R * 2.5, Height = s.R * 1.2, RadiusX = 5, RadiusY = 5 };
            }

            shape.Fill = DarkBtnFill; // dark stealth default
            shape.Stroke = DefStroke;
            shape.StrokeThickness = 1.5;
            shape.Cursor = System.Windows.Input.Cursors.Hand;
            // The target is kept in `Tag` so the shape can be traced back to its button.
            shape.Tag = s.T;
            // Offsets by half the size so that (`X`, `Y`) is the marker's centre.
            System.Windows.Controls.Canvas.SetLeft(shape, s.X - shape.Width / 2);
            System.Windows.Controls.Canvas.SetTop(shape, s.Y - shape.Height / 2);
            // A double click also fires this handler on its first click, so `Select` runs before
            // `BeginAddKeyForSelected`.
            shape.MouseLeftButtonDown += (_, e) =>
            {
                Select(s.T);
                if (e.ClickCount == 2) BeginAddKeyForSelected();
            };
            Pad.Children.Add(shape);
            // Keyed by target, so a second spot with the same `T` replaces the dictionary entry
            // while both shapes stay on the canvas.
            _shapes[s.T] = shape;

            var glyph = new System.Windows.Controls.TextBlock
            {
                Text = ControllerNames.Glyph(s.T, _controllerType),
                FontSize = s.R >= 13 ? 11 : 8.5,
                FontWeight = System.Windows.FontWeights.ExtraBold,
                Foreground = System.Windows.Media.Brushes.White,
                IsHitTestVisible = false
            };
            // Measured so the glyph can be centred on the marker; with hit testing off, clicks
            // reach the shape underneath.
            glyph.Measure(new System.Windows.Size(100, 100));
            System.Windows.Controls.Canvas.SetLeft(glyph, s.X - glyph.DesiredSize.Width / 2);
            System.Windows.Controls.Canvas.SetTop(glyph, s.Y - glyph.DesiredSize.Height / 2);
            Pad.Children.Add(glyph);
            _spotTexts[s.T] = glyph;
        }

        // Small LED dots for the stick caps
        _padLsDot = new System.Windows.Shapes.Ellipse
        {
            Width = 8,
            Height = 8,
            Fill = OnFill,
            IsHitTestVisible = false
        };
        // Both stick dots ignore hit testing, so they never take clicks meant for the markers
        // beneath them.
        _padRsDot = new System.Windows.Shapes.Ellipse
        {
            Width = 8,
            Height = 8,
            Fill = PinkFill,
            IsHitTestVisible = false
        };
        Pad.Children.Add(_padLsDot);
        Pad.Children.Add(_padRsDot);

        // 6. Build callouts (9 slots per side, cleanly separated and wide enough to fit text without truncation)
        for (int i = 0; i < 9; i++)
        {
            // Slot i starts at y = 74 + 48i, from 74 for slot 0 to 458 for slot 8; rows are 38 px
            // high, leaving a 10 px gap.
            double ry = 74 + i * 48; // spaced out vertically
            // The left column spans x 4–349 and the right 731–1076, mirror images around the
            // diagram's centre line at x = 540.
            BuildCalloutSlot(slotIdx: i, isLeft: true, x: 4, y: ry, width: 345);
            BuildCalloutSlot(slotIdx: i, isLeft: false, x: 731, y: ry, width: 345);
        }
    }

    /// <summary>
    /// Creates one fixed 345 × 38 row and registers it in `Pad` and `_calloutRows`. The row's
    /// content sits in a `Viewbox` with `DownOnly`, so long text shrinks to fit but short text is
    /// never enlarged.
    /// </summary>
    private void BuildCalloutSlot(int slotIdx, bool isLeft, double x, double y, double width)
    {
        var actionTxt = new System.Windows.Controls.TextBlock
        {
            FontSize = 14.5,
            FontWeight = System.Windows.FontWeights.ExtraBold,
            Foreground = System.Windows.Media.Brushes.White,
            VerticalAlignment = VerticalAlignment.Center
        };
        var holdTxt = new System.Windows.Controls.TextBlock
        {
            FontSize = 11,
            FontWeight = System.Windows.FontWeights.Bold,
            Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(61, 220, 151)),
            VerticalAlignment = VerticalAlignment.Center
        };
        // The pill wraps the hold text and carries the green border.
        var pillBorder = new System.Windows.Controls.Border
        {
            Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(145, 26, 12, 36)), // semi-transparent dark background
            BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(150, 61, 220, 151)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 2, 6, 2),
            Margin = new Thickness(6, 0, 6, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Child = holdTxt
        };


        // Slot icon: dark ring with bold white glyph centered
        var slotGrid = new System.Windows.Controls.Grid
        {
            Width = 32,
            Height = 32,
            VerticalAlignment = VerticalAlignment.Center
        };

        // Outer hairline stroke ring (translucent white border stroke, dark fill)
        var ring = new System.Windows.Shapes.Ellipse
        {
            Width = 26,
            Height = 26,
            Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 22, 38)),
            Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(200, 255, 255, 255)),
            StrokeThickness = 1.3
        };

        // Dashed white hold progress ring (no fill)
        var holdRing = new System.Windows.Shapes.Ellipse
        {
            Width = 32,
            Height = 32,
            Stroke = System.Windows.Media.Brushes.White,
            StrokeThickness = 2.2,
            StrokeDashArray = new System.Windows.Media.DoubleCollection { 4, 1.5 },
            Visibility = Visibility.Collapsed
        };

        // Bold button glyph centered
        var glyph = new System.Windows.Controls.TextBlock
        {
            FontSize = 10.5,
            FontWeight = System.Windows.FontWeights.ExtraBold,
            Foreground = System.Windows.Media.Brushes.White,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };

        // Child order sets stacking: fill ring at the bottom, dashed hold ring over it, glyph on
        // top.
        slotGrid.Children.Add(ring);
        slotGrid.Children.Add(holdRing);
        slotGrid.Children.Add(glyph);

        var innerStack = new System.Windows.Controls.StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            HorizontalAlignment = isLeft ? HorizontalAlignment.Right : HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center
        };
        // Hold pill on the outer edge, action text next, button toward the center of the diagram
        if (isLeft)
        {
            // On the left the stack is right-aligned and the button comes last, so the button sits
            // nearest the controller; the right side mirrors this.
            innerStack.Children.Add(pillBorder); // Hold pill first (outer edge)
            innerStack.Children.Add(actionTxt);  // Action text next
            slotGrid.Margin = new Thickness(10, 0, 0, 0);
            innerStack.Children.Add(slotGrid);       // Fixed-size Button Input strictly at boundary edge
        }
        else
        {
            // The 10 px margin sits between the button and the text on each side.
            slotGrid.Margin = new Thickness(0, 0, 10, 0); // Symmetric margin
            innerStack.Children.Add(slotGrid);           // Fixed-size Button Input strictly at boundary edge
            innerStack.Children.Add(actionTxt);          // Action next
            innerStack.Children.Add(pillBorder); // Hold pill last (outer edge)
        }

        // Auto-scales cleanly when long phrases are applied via Viewbox stretch scaling
        var autoScaleHost = new System.Windows.Controls.Viewbox
        {
            Stretch = System.Windows.Media.Stretch.Uniform,
            StretchDirection = System.Windows.Controls.StretchDirection.DownOnly,
            HorizontalAlignment = isLeft ? HorizontalAlignment.Right : HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Child = innerStack
        };

        // Slots keep a fixed size regardless of text length
        var border = new System.Windows.Controls.Border
        {
            Width = width,
            Height = 38,
            Background = System.Windows.Media.Brushes.Transparent,
            BorderBrush = System.Windows.Media.Brushes.Transparent,
            BorderThickness = new Thickness(1.5),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(6, 2, 6, 2),
            Cursor = System.Windows.Input.Cursors.Hand,
            Child = autoScaleHost
        };

        System.Windows.Controls.Canvas.SetLeft(border, x);
        System.Windows.Controls.Canvas.SetTop(border, y);

        // The row's texts start empty here; `ui` bundles them with the border and hold ring for
        // whatever fills them.
        var ui = new CalloutRowUI(slotIdx, isLeft, border, actionTxt, holdTxt, glyph, holdRing);

        // Both events call the same method, which reads `IsMouseOver` itself, so one method covers
        // entering and leaving.
        border.MouseEnter += (_, _) => ApplyCalloutRowColors(ui);
        border.MouseLeave += (_, _) => ApplyCalloutRowColors(ui);
        border.MouseLeftButtonDown += (_, e) =>
        {
            // The target is looked up at click time from the current layout; a slot past the end
            // of that side's callouts gives null and the click does nothing.
            var spec = GetCalloutSpec(ui);
            if (spec != null)
            {
                Select(spec.Target);
                if (e.ClickCount == 2) BeginAddKeyForSelected();
            }
        };

        Pad.Children.Add(border);
        _calloutRows.Add(ui);
    }
    private void ApplyCalloutRowColors(CalloutRowUI ui)
    {
        var spec = GetCalloutSpec(ui);
        // A row counts as selected only when its resolved callout targets the current `_sel`.
        bool sel = spec != null && spec.Target == _sel;
        bool isHover = ui.RowBorder.IsMouseOver;

        // Hover/Active = white row with dark ink text and ring
        if (isHover || sel)
        {
            // Hover and selection get the same white style; only the border, the action text and
            // the hold ring change, while the glyph and hold pill keep their colours.
            ui.RowBorder.Background = WhiteGrad;
            ui.RowBorder.BorderBrush = System.Windows.Media.Brushes.White;
            ui.ActionText.Foreground = DarkInk;
            ui.HoldRing.Stroke = DarkInk;
            return;
        }

        // Resets to the transparent default so a row that lost hover or selection doesn't keep the
        // white style.
        ui.RowBorder.Background = System.Windows.Media.Brushes.Transparent;
        ui.RowBorder.BorderBrush = System.Windows.Media.Brushes.Transparent;
        ui.ActionText.Foreground = System.Windows.Media.Brushes.White;
        ui.HoldRing.Stroke = System.Windows.Media.Brushes.White;
    }

    private CalloutSpec? GetCalloutSpec(CalloutRowUI ui)
    {
        // Unlike the header, a missing profile here falls back to `Default` rather than `Custom`.
        GtaLayoutId curId = _cur?.LayoutId ?? GtaLayoutId.Default;
        // An unmatched id uses the first layout, so `GtaLayouts` must hold at least one entry or
        // the index throws.
        var layout = Profile.GtaLayouts.FirstOrDefault(x => x.Id == curId) ?? Profile.GtaLayouts[0];
        // Filtering keeps the callouts' order, so left slot i maps to the i-th left callout; with
        // 5 left callouts, slots 5–8 return null.
        var list = layout.Callouts.Where(c => c.IsLeft == ui.IsLeft).ToArray();
        if (ui.SlotIndex >= list.Length) return null;
        return list[ui.SlotIndex];
    }
}
