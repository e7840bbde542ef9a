/*
 * Drives the binding editor. It redraws the controller schematic, which covers the header, button
 * glyphs, callout rows and outlines, and the side list of keys bound to the selected button. It
 * also builds and filters the bindings table. Both the side panel and the table edit
 * `_cur.Bindings` directly and then call `Changed()`. Key capture assigns a callback to
 * `_engine.Capture`, and that callback queues its work on the window's dispatcher before adding or
 * updating a binding. `RefreshPadLabels` reads `_sel`, `_controllerType`, `_holdView` and the
 * current layout, so it has to be re-run after any of these change. `ApplyBindingsFilter` hands
 * the grid a fresh list each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Microsoft.Win32;

namespace AlvoFen;

public partial class MainWindow : Window
{
    // ── Helpers ──────────────────────────────────────────────────────────────
    private void RefreshPadLabels()
    {
        UpdateSchemeHeader();

        if (_schematicHeaderText != null)
        {
            // The header combines the preview category with the controller family. It is then
            // measured so that `DesiredSize` is valid for centring on x = 540. For example, a
            // width of 200 puts its left edge at 440.
            _schematicHeaderText.Text = _previewCategory + (_controllerType == ControllerType.PlayStation ? "  ·  PLAYSTATION" : "  ·  XBOX");
            _schematicHeaderText.Measure(new Size(400, 50));
            Canvas.SetLeft(_schematicHeaderText, 540 - (_schematicHeaderText.DesiredSize.Width / 2));
        }

        // Refreshes glyphs & locations inside the spheroid anatomy
        foreach ((PadTarget target, TextBlock txt) in _spotTexts)
        {
            // Glyph text changes width between controller types, so it is re-measured and
            // re-centred on the spot's X. A target with no matching spot keeps its previous left
            // position.
            txt.Text = ControllerNames.Glyph(target, _controllerType);
            txt.Measure(new Size(100, 100));
            
            var spot = Spots.FirstOrDefault(x => x.T == target);
            if (spot != null)
            {
                Canvas.SetLeft(txt, spot.X - (txt.DesiredSize.Width / 2));
            }
        }

        // Refreshes the Front View Schematic Rows
        foreach (CalloutRowUI row in _calloutRows)
        {
            CalloutSpec? spec = GetCalloutSpec(row);
            if (spec == null) continue;

            row.GlyphText.Text = ControllerNames.Glyph(spec.Target, _controllerType);

            // Only rows with a hold label honour `_holdView`; a tap-only row always shows its tap
            // label. With tap "Jump", hold "Dive" and the default view, the text becomes "Jump  /
            // ◎ Dive".
            bool hasHold = spec.HoldLabel != null;
            string combinedAction;
            if (!hasHold) combinedAction = spec.TapLabel;
            else
            {
                switch (_holdView)
                {
                    case SchematicHoldView.TapOnly: combinedAction = spec.TapLabel; break;
                    // The null-forgiving operator is backed by `hasHold` being true on this
                    // branch.
                    case SchematicHoldView.HoldOnly: combinedAction = spec.HoldLabel!; break;
                    default: combinedAction = spec.TapLabel + "  /  ◎ " + spec.HoldLabel; break;
                }
            }
            row.ActionText.Text = ControllerNames.FormatLabel(combinedAction, _controllerType);

            // The hold ring appears only when a hold label exists and the view is not tap-only.
            row.HoldRing.Visibility = (hasHold && _holdView != SchematicHoldView.TapOnly) ? Visibility.Visible : Visibility.Collapsed;
            row.KeyBadgeText.Text = GetKeysSummaryForTarget(spec.Target);
            ApplyCalloutRowColors(row);
        }

        // Reset Schematic Shape Outlines
        foreach ((PadTarget target, Shape shape) in _shapes)
        {
            // The selected target gets the highlight stroke and a thicker outline, and all other
            // shapes are reset to the default.
            shape.Stroke = (target == _sel) ? SelStroke : DefStroke;
            shape.StrokeThickness = (target == _sel) ? 2.8 : 1.5;
        }
        RefreshKeyboardCaps();

        // Assigned Bindings List Panel
        SelKeys.Items.Clear();
        // Binding a key needs both a selected button and a current profile.
        AddKeyBtn.IsEnabled = _sel != PadTarget.None && _cur != null;

        // The list was already cleared above, so returning here leaves the panel empty.
        if (_sel == PadTarget.None || _cur == null) return;

        // A layout id of `None` is treated as `Default`. If no layout has the id, the first entry
        // of `GtaLayouts` is used.
        var curId = _cur.LayoutId == GtaLayoutId.None ? GtaLayoutId.Default : _cur.LayoutId;
        var curLayout = Profile.GtaLayouts.FirstOrDefault(x => x.Id == curId) ?? Profile.GtaLayouts[0];
        CalloutSpec? selSpec = curLayout.Callouts.FirstOrDefault(c => c.Target == _sel);
        string bt = ControllerNames.Glyph(_sel, _controllerType);

        SelName.Text = selSpec != null
            ? ControllerNames.FormatLabel(selSpec.HoldLabel != null ? $"{selSpec.TapLabel}  /  ◎ {selSpec.HoldLabel}  [{bt}]" : $"{selSpec.TapLabel}  [{bt}]", _controllerType)
            : "Controller: " + ControllerNames.ButtonName(_sel, _controllerType);

        // This is a snapshot of the bindings for the selected button. Removing one through its
        // pill calls `Changed()` rather than editing this list.
        List<Binding> list = _cur.Bindings.Where(b => b.Target == _sel).ToList();
        SelSub.Text = selSpec?.HoldLabel != null
            ? ControllerNames.FormatLabel($"Tap key = {selSpec.TapLabel}  ·  Hold key = {selSpec.HoldLabel} (or bind a dedicated Double-Tap / Long-Hold key below):", _controllerType)
            : $"{list.Count} keyboard/mouse binding(s) assigned:";

        foreach (Binding b in list)
        {
            var pill = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(30, 14, 38)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(90, 51, 102)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 3, 6, 3),
                Margin = new Thickness(0, 0, 0, 4)
            };

            var dock = new DockPanel();
            var rm = new Button { Content = "✕", Padding = new Thickness(6, 1, 6, 1), FontSize = 10.5 };
            // The lambda captures this particular `Binding`, so each pill's ✕ removes only its own
            // entry.
            rm.Click += (_, _) => { _cur.Bindings.Remove(b); Changed(); };
            DockPanel.SetDock(rm, Dock.Right);
            dock.Children.Add(rm);

            var cbAct = new ComboBox
            {
                ItemsSource = Enum.GetValues(typeof(KeyActivator)),
                SelectedItem = b.Activator,
                Width = 92,
                FontSize = 11,
                Margin = new Thickness(4, 0, 4, 0)
            };
            cbAct.SelectionChanged += (_, _) =>
            {
                if (cbAct.SelectedItem is KeyActivator act)
                {
                    b.Activator = act;
                    // Choosing `DoubleTap` turns a plain `Hold` output into `HoldPulse`. Any other
                    // mode is left as it is.
                    if (act == KeyActivator.DoubleTap && b.Mode == BindMode.Hold) b.Mode = BindMode.HoldPulse;
                    Changed();
                }
            };
            DockPanel.SetDock(cbAct, Dock.Right);
            dock.Children.Add(cbAct);

            dock.Children.Add(new TextBlock
            {
                Text = InputNames.Pretty(b.Input) + (b.Mode == BindMode.HoldPulse ? " [◎ 650ms]" : ""),
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = FontWeights.Bold,
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromRgb(61, 220, 151))
            });

            pill.Child = dock;
            SelKeys.Items.Add(pill);
        }
    }

    private void Select(PadTarget t) { _sel = t; RefreshPadLabels(); }

    private void AddKey_Click(object sender, RoutedEventArgs e) => BeginAddKeyForSelected();

    private void BeginAddKeyForSelected()
    {
        if (_sel == PadTarget.None || _cur == null) return;
        // The target is copied so that a selection change before the key press cannot redirect the
        // new binding.
        PadTarget target = _sel;
        AddKeyBtn.Content = "PRESS ANY KEY OR MOUSE…";

        int sel = NewBindActCombo.SelectedIndex;
        // The combo index maps to an activator: 1 gives `SingleTap`, 2 gives `LongHold` and 3
        // gives `DoubleTap`. Any other index, including 0 or -1, gives `Regular`.
        KeyActivator act = sel == 1 ? KeyActivator.SingleTap : (sel == 2 ? KeyActivator.LongHold : (sel == 3 ? KeyActivator.DoubleTap : KeyActivator.Regular));
        // The output mode follows the activator: `SingleTap` gives `TapPulse`, `LongHold` and
        // `DoubleTap` give `HoldPulse`, and `Regular` gives `Hold`.
        BindMode mode = act == KeyActivator.SingleTap ? BindMode.TapPulse : (act == KeyActivator.LongHold ? BindMode.HoldPulse : (act == KeyActivator.DoubleTap ? BindMode.HoldPulse : BindMode.Hold));

        // Assigning `Capture` replaces any earlier pending callback. `BeginInvoke` queues the list
        // change and the button reset on the window's dispatcher.
        _engine.Capture = name =>
            Dispatcher.BeginInvoke(() =>
            {
                _cur.Bindings.Add(new Binding { Input = name, Target = target, Activator = act, Mode = mode });
                AddKeyBtn.Content = "＋ BIND KEY / MOUSE";
                Changed();
            });
    }

    // ── Table ────────────────────────────────────────────────────────────────
    private void BuildGrid()
    {
        // Populate Scenario filter
        if (ScenarioFilterCombo != null)
        {
            // The list is rebuilt with "All Scenarios" at index 0. That exact string is the
            // sentinel that `ApplyBindingsFilter` and `AddBinding_Click` treat as "no filter".
            ScenarioFilterCombo.Items.Clear();
            ScenarioFilterCombo.Items.Add("All Scenarios");
            foreach (string sc in AllScenarioOptions) ScenarioFilterCombo.Items.Add(sc);
            ScenarioFilterCombo.SelectedIndex = 0;
        }

        // The input column is a template of buttons, so clicking a cell starts key capture for
        // that row. `PrettyConv` formats the raw `Input` for display.
        var inputColTpl = new DataGridTemplateColumn { Header = "Key / Mouse Input", Width = 155 };
        var fInput = new FrameworkElementFactory(typeof(Button));
        fInput.SetBinding(ContentControl.ContentProperty, new System.Windows.Data.Binding("Input") { Converter = new PrettyConv() });
        fInput.SetValue(PaddingProperty, new Thickness(8, 3, 8, 3));
        fInput.SetValue(MarginProperty, new Thickness(4, 2, 4, 2));
        fInput.SetValue(FontWeightProperty, FontWeights.Bold);
        fInput.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(CaptureCell_Click));
        inputColTpl.CellTemplate = new DataTemplate { VisualTree = fInput };
        Grid.Columns.Add(inputColTpl);

        // `PropertyChanged` triggers write each combo choice into the row's binding as soon as it
        // is picked, instead of waiting for the cell edit to commit.
        Grid.Columns.Add(new DataGridComboBoxColumn
        {
            Header = "Scenario",
            Width = 160,
            ItemsSource = AllScenarioOptions,
            SelectedItemBinding = new System.Windows.Data.Binding("Scenario") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged }
        });

        Grid.Columns.Add(new DataGridComboBoxColumn
        {
            Header = "Controller Button",
            Width = 145,
            ItemsSource = Enum.GetValues(typeof(PadTarget)),
            SelectedItemBinding = new System.Windows.Data.Binding("Target") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged }
        });

        Grid.Columns.Add(new DataGridComboBoxColumn
        {
            Header = "Key Activator (Tap / Hold / 2x)",
            Width = 195,
            ItemsSource = Enum.GetValues(typeof(KeyActivator)),
            SelectedItemBinding = new System.Windows.Data.Binding("Activator") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged }
        });

        Grid.Columns.Add(new DataGridComboBoxColumn
        {
            Header = "Output Mode",
            Width = 130,
            ItemsSource = Enum.GetValues(typeof(BindMode)),
            SelectedItemBinding = new System.Windows.Data.Binding("Mode") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged }
        });

        // These two text columns use the default update trigger, so `Amount` and `Note` are
        // written when the cell edit commits.
        Grid.Columns.Add(new DataGridTextColumn { Header = "Amount %", Width = 80, Binding = new System.Windows.Data.Binding("Amount") });
        Grid.Columns.Add(new DataGridTextColumn { Header = "GTA 6 Action / Note", Width = new DataGridLength(1, DataGridLengthUnitType.Star), Binding = new System.Windows.Data.Binding("Note") });

        var headerStyle = new Style(typeof(DataGridColumnHeader));
        headerStyle.Setters.Add(new Setter(BackgroundProperty, new SolidColorBrush(Color.FromRgb(53, 27, 66))));
        headerStyle.Setters.Add(new Setter(ForegroundProperty, FindResource("Accent")));
        headerStyle.Setters.Add(new Setter(FontWeightProperty, FontWeights.Bold));
        headerStyle.Setters.Add(new Setter(PaddingProperty, new Thickness(8, 6, 8, 6)));
        Grid.ColumnHeaderStyle = headerStyle;
    }

    private void ScenarioFilterCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) => ApplyBindingsFilter();

    private void FilterBox_TextChanged(object sender, TextChangedEventArgs e) => ApplyBindingsFilter();

    private void ApplyBindingsFilter()
    {
        if (_cur == null) return;
        // A missing filter box counts as an empty query, so no text filter is applied.
        string q = FilterBox?.Text.Trim() ?? "";
        string scFilter = ScenarioFilterCombo?.SelectedItem as string ?? "All Scenarios";

        IEnumerable<Binding> filtered = _cur.Bindings;

        // Both "All Scenarios" and "All" disable the scenario filter. Otherwise, bindings with an
        // empty or "All" scenario still pass, alongside those matching the choice, ignoring case.
        if (scFilter != "All Scenarios" && scFilter != "All")
        {
            filtered = filtered.Where(b => string.IsNullOrEmpty(b.Scenario) ||
                                           b.Scenario.Equals("All", StringComparison.OrdinalIgnoreCase) ||
                                           b.Scenario.Equals(scFilter, StringComparison.OrdinalIgnoreCase));
        }

        if (!string.IsNullOrEmpty(q))
        {
            // The query is matched case-insensitively against the pretty and raw input, target,
            // activator, scenario and note. For example, "tap" matches the activators `SingleTap`
            // and `DoubleTap`.
            filtered = filtered.Where(b =>
                InputNames.Pretty(b.Input).Contains(q, StringComparison.OrdinalIgnoreCase) ||
                b.Input.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                b.Target.ToString().Contains(q, StringComparison.OrdinalIgnoreCase) ||
                b.Activator.ToString().Contains(q, StringComparison.OrdinalIgnoreCase) ||
                (b.Scenario ?? "").Contains(q, StringComparison.OrdinalIgnoreCase) ||
                (b.Note ?? "").Contains(q, StringComparison.OrdinalIgnoreCase));
        }

        // The grid gets a new list, so later changes to `_cur.Bindings` only show up after this
        // method runs again.
        Grid.ItemsSource = filtered.ToList();
    }

    private void CaptureCell_Click(object sender, RoutedEventArgs e)
    {
        // Each input cell's `DataContext` is its row's `Binding`, so capture writes straight into
        // that object.
        if (sender is not Button btn || btn.DataContext is not Binding b) return;
        btn.Content = "Press key…";
        _engine.Capture = name => Dispatcher.BeginInvoke(() => { b.Input = name; Changed(); });
    }

    private void AddBinding_Click(object s, RoutedEventArgs e)
    {
        if (_cur == null) return;
        // The text filter is cleared so the new row, whose input is empty, is not hidden by the
        // query.
        FilterBox.Text = "";
        
        // The new binding takes the scenario shown in the filter. If none is shown, or it is "All
        // Scenarios", it falls back to `_activeScenarioName`.
        string selectedScenario = ScenarioFilterCombo?.SelectedItem as string ?? _activeScenarioName;
        if (selectedScenario == "All Scenarios") selectedScenario = _activeScenarioName;

        var b = new Binding { Input = "", Target = PadTarget.A, Scenario = selectedScenario };
        _cur.Bindings.Add(b);
        ApplyBindingsFilter();
        Changed();
        // Selecting and scrolling happen after `ApplyBindingsFilter`, because that call replaces
        // `ItemsSource`.
        Grid.SelectedItem = b;
        Grid.ScrollIntoView(b);
    }

    private void RemoveBinding_Click(object s, RoutedEventArgs e)
    {
        // The selection is copied into a list before any rows are removed from the profile. The
        // filter is then re-run so the grid drops them.
        foreach (Binding b in Grid.SelectedItems.OfType<Binding>().ToList()) _cur.Bindings.Remove(b);
        ApplyBindingsFilter();
        Changed();
    }
}
