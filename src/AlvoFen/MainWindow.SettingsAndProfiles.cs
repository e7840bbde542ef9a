/*
 * Builds the settings and version panels of the main window for the current profile, and handles
 * profile selection, creation, duplication, deletion, reset, import and starting or stopping the
 * engine. Settings controls write into the profile object, and profile edits then call Changed,
 * which refreshes the grid and pad labels and then runs SyncProfile. SyncProfile serializes the
 * profile, pushes it to the engine only when the JSON differs from the last snapshot, and saves it
 * to disk. The monitor and auto-switch options write to the global AppSettings and save them at
 * once. They do not go into the profile. UpdateStatus derives the start button, status pill, tray
 * text and scenario preview from the engine's running, process and lock state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WF = System.Windows.Forms;

namespace AlvoFen
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Rebuilds every settings control from scratch each time, so handlers from a previous
        /// build never stay attached to live controls.
        /// </summary>
        void BuildSettings()
        {
            // Both panels are emptied before the null check, so with no current profile the
            // settings and version areas stay blank.
            var p = SettingsPanel; p.Children.Clear(); UpdatesPanel.Children.Clear();
            if (_cur == null) return;
            var prof = _cur;
            StackPanel card;
            // Adds a heading and returns, through the out parameter, a fresh stack placed just
            // under it to hold that section's controls.
            void Sec(Panel parent, string t, out StackPanel c) { parent.Children.Add(new TextBlock { Text = t, Style = (Style)FindResource("H") }); c = new StackPanel(); parent.Children.Add(c); }

            void AddCheck(StackPanel parent, string text, bool v, Action<bool> set)
            {
                var cb = new CheckBox { Content = text, IsChecked = v };
                // A null tri-state value is treated as unchecked.
                cb.Click += (_, __) => set(cb.IsChecked ?? false);
                parent.Children.Add(cb);
            }

            // Pairs a slider with a text box and keeps them in step: moving the slider rewrites
            // the box and calls set, while typed text is committed only on Enter or when focus
            // leaves.
            void AddSlider(StackPanel parent, string label, double min, double max, double v, Action<double> set)
            {
                var text = new TextBlock { Text = label, Foreground = Brushes.White, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Bottom, FontSize = 12.5 };
                var box = new TextBox { Text = Fmt(v), Width = 64, Margin = new Thickness(10, 0, 0, 0), HorizontalContentAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom, ToolTip = $"Type a value ({Fmt(min)}–{Fmt(max)}) and press Enter" };
                var row = new DockPanel { Width = 440, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 6, 0, 2), LastChildFill = true };
                DockPanel.SetDock(box, Dock.Right);
                row.Children.Add(box);
                row.Children.Add(text);
                var slider = new Slider { Minimum = min, Maximum = max, Value = v, Width = 440, HorizontalAlignment = HorizontalAlignment.Left };
                // Parses with the invariant culture and clamps into range. For example, "75" on a
                // 1–60 slider becomes 60. Text that fails to parse, such as "1,5" or "abc", is
                // replaced by the slider's current value.
                void Commit()
                {
                    if (double.TryParse(box.Text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
                        slider.Value = Math.Clamp(d, min, max);
                    box.Text = Fmt(slider.Value);
                }
                slider.ValueChanged += (_, e) => { box.Text = Fmt(e.NewValue); set(e.NewValue); };
                // Marking Enter as handled keeps the key from going any further once the value is
                // committed.
                box.KeyDown += (_, e) => { if (e.Key == System.Windows.Input.Key.Enter) { Commit(); e.Handled = true; } };
                box.LostKeyboardFocus += (_, __) => Commit();
                box.GotKeyboardFocus += (_, __) => box.SelectAll();
                parent.Children.Add(row);
                parent.Children.Add(slider);
            }

            // ---------- Mouse / look stick ----------
            Sec(p, "MOUSE → ANALOG LOOK STICK SETTINGS", out card);
            card.Children.Add(new TextBlock { Text = "Mouse Movement Drives Stick (Right Stick for Default/Classic, Left Stick for Left-Handed)", FontSize = 12, Foreground = (Brush)FindResource("Dim") });
            {
                var combo = new ComboBox { ItemsSource = Enum.GetValues<MouseStick>(), SelectedItem = prof.Mouse.Stick, Width = 180, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 4, 0, 8) };
                combo.SelectionChanged += (_, __) => {
                    // Ignores selections that are not MouseStick values, and reselecting the same
                    // stick does nothing.
                    if (combo.SelectedItem is not MouseStick newStick) return;
                    var oldStick = prof.Mouse.Stick;
                    if (oldStick == newStick) return;
                    prof.Mouse.Stick = newStick;
                    // The released call returns without changes, so only the call for the newly
                    // chosen stick moves any bindings.
                    this.ApplyMouseStickPresetFields(oldStick, true);
                    this.ApplyMouseStickPresetFields(newStick, false);
                    this.Changed();
                };
                card.Children.Add(combo);
            }
            AddSlider(card, "Horizontal Look Sensitivity (X)", 1, 60, prof.Mouse.SensitivityX, v => { prof.Mouse.SensitivityX = v; Changed(); });
            AddSlider(card, "Vertical Look Sensitivity (Y)", 1, 60, prof.Mouse.SensitivityY, v => { prof.Mouse.SensitivityY = v; Changed(); });
            AddSlider(card, "Anti-Deadzone % (Initial Stick Deflection — overcomes GTA 6 stick deadzone)", 0, 60, prof.Mouse.AntiDeadzone, v => { prof.Mouse.AntiDeadzone = v; Changed(); });
            AddSlider(card, "Aim Response Curve (1.0 = Linear, <1 = Faster Start, >1 = Precision Aim)", 0.3, 3, prof.Mouse.Curve, v => { prof.Mouse.Curve = v; Changed(); });
            AddSlider(card, "Mouse Smoothing Window (ms)", 0, 60, prof.Mouse.SmoothingMs, v => { prof.Mouse.SmoothingMs = v; Changed(); });
            AddCheck(card, "Invert Vertical Look (Y-Axis)", prof.Mouse.InvertY, v => { prof.Mouse.InvertY = v; Changed(); });

            // ---------- Keyboard / processes ----------
            Sec(p, "WINDOWS KEY LOCK & TARGET GAME PROCESSES", out card);
            card.Children.Add(new TextBlock { Text = "Windows Key Lock / Unlock Behavior", FontSize = 12, Foreground = (Brush)FindResource("Dim"), Margin = new Thickness(0, 0, 0, 4) });
            // The item order must match the UnlockMode values, because the index is cast straight
            // to the enum both here and in the handler.
            var unlockModeCombo = new ComboBox { ItemsSource = new[] { "Toggle Mode — Tap [Windows Key] or [`] to Lock / Unlock", "Hold Mode — Hold [Windows Key] or [`] to temporarily Unlock" }, SelectedIndex = (int)prof.UnlockMode, Width = 380, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 0, 0, 8) };
            unlockModeCombo.SelectionChanged += (_, __) =>
            {
                // SelectedIndex is -1 when nothing is selected, and that case is skipped.
                if (unlockModeCombo.SelectedIndex >= 0)
                {
                    prof.UnlockMode = (UnlockMode)unlockModeCombo.SelectedIndex;
                    Changed();
                }
            };
            card.Children.Add(unlockModeCombo);
            AddCheck(card, "Block unmapped keyboard keys from reaching the game while locked", prof.BlockUnmappedKeys, v => { prof.BlockUnmappedKeys = v; Changed(); });
            AddCheck(card, "Auto-pause remapping when none of the target processes below is focused", prof.OnlyWhenProcessFocused, v => { prof.OnlyWhenProcessFocused = v; Changed(); });

            // ---------- Mouse Monitor ----------
            card.Children.Add(new TextBlock { Text = "Mouse Lock Monitor (which display the hidden cursor locks onto)", FontSize = 12, Foreground = (Brush)FindResource("Dim"), Margin = new Thickness(0, 10, 0, 4) });
            {
                var monCombo = new ComboBox { Width = 380, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 0, 0, 8) };
                // Slot 0 is always Auto, so monitor i sits at combo index i + 1.
                var monOptions = new List<string> { "Auto — Active Monitor (wherever your game / cursor is)" };
                // If screen enumeration throws, the list keeps only the Auto entry.
                try { var screens = WF.Screen.AllScreens; for (int i = 0; i < screens.Length; i++) { var s = screens[i]; var tag = s.Primary ? " (Primary)" : ""; monOptions.Add($"Monitor {i + 1} — {s.Bounds.Width}×{s.Bounds.Height}{tag}"); } } catch { }
                monCombo.ItemsSource = monOptions;
                int savedIdx = AppSettings.Instance.LockMonitorIndex;
                // A saved index of -1 means Auto. A saved index that no longer fits the current
                // screen count also falls back to Auto. For example, a saved index of 1 selects
                // combo index 2, "Monitor 2", only when at least two screens exist.
                monCombo.SelectedIndex = (savedIdx >= 0 && savedIdx + 1 < monOptions.Count) ? savedIdx + 1 : 0;
                // The handler is attached after the initial selection, so building the panel does
                // not resave the setting.
                monCombo.SelectionChanged += (_, __) =>
                {
                    // Maps Auto (index 0) back to -1 and monitor entry n to n - 1, then saves
                    // globally, independent of the profile.
                    AppSettings.Instance.LockMonitorIndex = monCombo.SelectedIndex - 1;
                    AppSettings.Instance.Save();
                };
                card.Children.Add(monCombo);
            }

            // ---------- Scenario Switching ----------
            card.Children.Add(new TextBlock { Text = "Scenario Switching (F1 = On Foot · F2 = Vehicles · F3 = Melee · F4 = Aiming)", FontSize = 12, Foreground = (Brush)FindResource("Dim"), Margin = new Thickness(0, 6, 0, 4) });

            // Auto-Switch to Vehicles when F is pressed (Save to global settings instead of profile)
            AddCheck(card, "Auto-toggle On Foot ↔ Vehicles when pressing [F] (Enter / Exit Vehicle)", AppSettings.Instance.AutoSwitchVehicleOnF, v =>
            {
                AppSettings.Instance.AutoSwitchVehicleOnF = v;
                AppSettings.Instance.Save();
            });

            // Auto-Switch to Aim by Right-Click (On-Foot only) (Save to global settings instead of profile)
            AddCheck(card, "Auto-switch to Aiming scenario while holding Right-Click (On Foot only)", AppSettings.Instance.AutoSwitchAimOnRightClick, v =>
            {
                AppSettings.Instance.AutoSwitchAimOnRightClick = v;
                AppSettings.Instance.Save();
            });

            // --- Expandable Active Window Dropdown + Options ---
            DockPanel targetDockPanel = new DockPanel { Margin = new Thickness(0, 8, 0, 4) };

            // Dropdown Combobox on the right
            var runningCombo = new ComboBox { Width = 220, HorizontalAlignment = HorizontalAlignment.Right };
            // Lists processes that report a main window, without duplicates and sorted
            // case-insensitively, after a placeholder entry. Reading MainWindowHandle can throw
            // for some processes, and those are skipped.
            void RefreshRunning()
            {
                var names = new List<string> { Localization.T("ClickToPickGame") };
                try
                {
                    names.AddRange(Process.GetProcesses()
                        .Where(x => { try { return x.MainWindowHandle != IntPtr.Zero; } catch { return false; } })
                        .Select(x => x.ProcessName + ".exe")
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .OrderBy(x => x, StringComparer.OrdinalIgnoreCase));
                }
                catch { }
                runningCombo.ItemsSource = names;
                // Resetting to the placeholder means picking any real name afterwards raises
                // SelectionChanged, even when it is the name chosen last time.
                runningCombo.SelectedIndex = 0;
            }
            RefreshRunning();
            // The list is refreshed each time the dropdown opens, so processes started after the
            // panel was built appear.
            runningCombo.DropDownOpened += (_, __) => RefreshRunning();
            DockPanel.SetDock(runningCombo, Dock.Right);
            targetDockPanel.Children.Add(runningCombo);

            // Label on left
            targetDockPanel.Children.Add(new TextBlock { Text = "Target Game Processes (one .exe per line)", FontSize = 12, Foreground = (Brush)FindResource("Dim"), VerticalAlignment = VerticalAlignment.Center });
            card.Children.Add(targetDockPanel);

            // Target Process TextBox
            var procs = new TextBox { Text = string.Join(Environment.NewLine, prof.Processes), AcceptsReturn = true, Height = 85, Margin = new Thickness(0, 2, 0, 4), VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            procs.TextChanged += (_, __) =>
            {
                // Reparses the whole text on each edit: it splits on line breaks, commas and
                // semicolons, trims, and drops blanks. For example, "a.exe, b.exe;\r\n" becomes
                // ["a.exe", "b.exe"].
                prof.Processes = procs.Text.Split(new[] { '\r', '\n', ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
                Changed();
            };
            runningCombo.SelectionChanged += (_, __) =>
            {
                // The placeholder entry, including the reset made by RefreshRunning, is ignored
                // here.
                if (runningCombo.SelectedItem is string s && !string.IsNullOrEmpty(s) && s != Localization.T("ClickToPickGame"))
                {
                    var exists = prof.Processes.Any(x => x.Equals(s, StringComparison.OrdinalIgnoreCase));
                    // The duplicate check ignores case, so "Game.exe" is not added when "game.exe"
                    // is already listed.
                    if (!exists) prof.Processes.Add(s);
                    // Rewriting the text box goes through its TextChanged handler, which rebuilds
                    // the list from the text and calls Changed to store it.
                    procs.Text = string.Join(Environment.NewLine, prof.Processes);
                }
            };
            card.Children.Add(procs);

            // ---------- App Version & Driver Status ----------
            Sec(UpdatesPanel, "VERSION & VIGEMBUS DRIVER", out card);
            // The driver check runs only when the panel is built, so this line is refreshed only
            // by the next BuildSettings call.
            card.Children.Add(new TextBlock { Text = "Installed Version: " + Updater.CurrentVersionString + "   ·   ViGEmBus Driver: " + (DriverHelper.IsViGEmInstalled() ? "Installed ✓" : "Not Installed"), Foreground = Brushes.White, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 10) });

            {
                var presetSelectorBtn = new Button { Content = "🎮  Open 4-Preset Selector Wizard (1/4 ★ TALNORIX NOW Pad · 2/4 Default · 3/4 Classic · 4/4 Left-Handed)", HorizontalAlignment = HorizontalAlignment.Left, Padding = new Thickness(14, 7, 14, 7), Margin = new Thickness(0, 6, 0, 6) };
                presetSelectorBtn.Click += (_, __) => ShowLayoutPickerDialog();
                card.Children.Add(presetSelectorBtn);
            }

            card.Children.Add(new TextBlock { Text = Brand.PrivacyNote, FontSize = 11.5, Foreground = (Brush)FindResource("Dim"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 2) });

            StackPanel buttonsRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 12, 0, 0) };
            var driverBtn = new Button { Content = "🎮  Verify / Reinstall ViGEmBus Driver" };
            driverBtn.Click += DriverBtn_Click;
            buttonsRow.Children.Add(driverBtn);
            var licensesBtn = new Button { Content = "สัญญาอนุญาตโอเพนซอร์ส", Margin = new Thickness(8, 0, 0, 0) };
            licensesBtn.Click += (_, __) => ShowLicenses();
            buttonsRow.Children.Add(licensesBtn);
            card.Children.Add(buttonsRow);
        }

        /// <summary>
        /// Saves pending edits to the outgoing profile through SyncProfile before _cur is switched.
        /// After that it loads the new profile's controller type, bindings and panels.
        /// </summary>
        void ProfileList_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (ProfileList.SelectedItem is not Profile p) return;
            SyncProfile();
            _cur = p;
            _controllerType = p.ControllerType;
            _engine.ControllerType = _controllerType;
            UpdateControllerTypeButtons();
            AppSettings.Instance.LastSelectedProfile = p.Name; AppSettings.Instance.Save();
            // Clearing the snapshot forces the following Changed call to push the new profile to
            // the engine and save it, even if its JSON matches what was last synced.
            _lastJson = ""; FilterBox.Text = "";
            Grid.ItemsSource = _cur.Bindings;
            BuildSettings();
            BuildKeyInspector();
            UpdateSchemeHeader();
            Changed();
        }
        void Changed()
        {
            // Runs on every edit. The grid and labels refresh before syncing, and SyncProfile
            // refreshes the pad labels again after saving.
            Grid.Items.Refresh(); RefreshPadLabels();
            SyncProfile();
        }

        void SyncProfile()
        {
            if (_cur == null) return;
            string j = JsonSerializer.Serialize(_cur);
            // Nothing happens when the JSON is unchanged and the last save succeeded. A failed
            // save leaves _saveFailed set, so the next call retries writing even with no new
            // edits.
            if (j == _lastJson && !_saveFailed) return;
            // The engine receives the profile only when its content actually changed.
            if (j != _lastJson) { _lastJson = j; _engine.SetProfile(_cur); }
            // Any save exception is swallowed and only recorded in _saveFailed.
            try { _cur.Save(); _saveFailed = false; } catch { _saveFailed = true; } RefreshPadLabels();
        }

        /// <summary>
        /// Makes the name unique by appending " (2)" until no profile matches exactly. A second
        /// "Custom Profile" becomes "Custom Profile (2)", and a third becomes "Custom Profile (2)
        /// (2)".
        /// </summary>
        void AddProfile(Profile p)
        {
            while (_profiles.Any(x => x.Name == p.Name)) p.Name += " (2)";
            // Selecting the new item raises ProfileList_SelectionChanged, which makes it the
            // current profile.
            p.Save(); _profiles.Add(p); ProfileList.Items.Refresh(); ProfileList.SelectedItem = p;
        }
        void New_Click(object s, RoutedEventArgs e) => AddProfile(new Profile { Name = "Custom Profile" });
        /// <summary>
        /// The copy is marked Custom, so ResetGta_Click treats it as having no layout of its own.
        /// </summary>
        void Dup_Click(object s, RoutedEventArgs e) { if (_cur == null) return; var c = _cur.Clone(); c.LayoutId = GtaLayoutId.Custom; c.Name += " Copy"; AddProfile(c); }
        void Del_Click(object s, RoutedEventArgs e)
        {
            if (_cur == null || MessageBox.Show("Delete profile '" + _cur.Name + "'?", "TALNORIX NOW Pad", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
            // If the file cannot be deleted, the profile stays in the list and an error is shown.
            try { File.Delete(_cur.FilePath); } catch (Exception ex) { MessageBox.Show("Delete failed: " + ex.Message, "TALNORIX NOW Pad"); return; }
            // When the last profile is removed, a default one is created and saved, so the list is
            // never left empty.
            _profiles.Remove(_cur); _saveFailed = false; if (_profiles.Count == 0) { var d = Profile.Gta6Default(); d.Save(); _profiles.Add(d); }
            ProfileList.Items.Refresh(); ProfileList.SelectedIndex = 0;
        }
        void ResetGta_Click(object s, RoutedEventArgs e)
        {
            // Uses the current profile's layout unless it is Custom or there is no profile, and in
            // those cases uses AlvoFen.
            var id = _cur?.LayoutId is { } l && l != GtaLayoutId.Custom ? _cur.LayoutId : GtaLayoutId.AlvoFen;
            // An id missing from GtaLayouts falls back to the first layout.
            var li = Profile.GtaLayouts.FirstOrDefault(x => x.Id == id) ?? Profile.GtaLayouts[0];
            if (MessageBox.Show($"Restore Control Scheme '{li.SchemeName} ({li.Index}/{Profile.GtaLayouts.Length})' back to its default GTA 6 keybinds?", "Restore Default", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            // The dialog only confirms. The restore itself is done by SelectOrCreateGtaLayout.
            SelectOrCreateGtaLayout(id, true);
        }
        void Import_Click(object s, RoutedEventArgs e)
        {
            // Opens in a fixed public profiles folder when it exists, and otherwise in the user's
            // Documents folder.
            string d = @"C:\Users\Public\Documents\reWASD\Profiles"; if (!Directory.Exists(d)) d = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            var dlg = new Microsoft.Win32.OpenFileDialog { Filter = "reWASD config (*.rewasd)|*.rewasd", InitialDirectory = d }; if (dlg.ShowDialog() != true) return;
            // Import errors are shown to the user, and no profile is added.
            try { AddProfile(RewasdImporter.Import(dlg.FileName)); } catch (Exception ex) { MessageBox.Show("Import failed: " + ex.Message); }
        }
        void Folder_Click(object s, RoutedEventArgs e) => Process.Start("explorer.exe", Profile.Folder);

        /// <summary>
        /// Toggles the engine. Before starting, it syncs the profile so the engine runs the latest
        /// bindings, sets the controller type, and shows the modal popup. The popup blocks until
        /// closed, before Start is called.
        /// </summary>
        async void StartBtn_Click(object s, RoutedEventArgs e)
        {
            if (_engine.Running)
                _engine.Stop();
            else
            {
                SyncProfile();
                _engine.ControllerType = _controllerType;
                ShowVirtualPadStartedPopup();
                // Offers the driver install only when Start fails, and the engine's error text
                // leads the prompt.
                if (!_engine.Start() &&
                    MessageBox.Show(_engine.Error + "\n\nWould you like TALNORIX NOW Pad to install the ViGEmBus Virtual Controller Driver right now?",
                        "ViGEmBus Driver Required", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Install progress is written to the status text through the callback while
                    // awaiting.
                    var (ok, msg) = await DriverHelper.InstallViGEmAsync(st => StatusText.Text = st);
                    RefreshDriverBadge();
                    // After a successful install, Start is tried once more. UpdateStatus below
                    // then shows whether it worked.
                    if (ok) _engine.Start(); else MessageBox.Show(msg, "TALNORIX NOW Pad");
                }
            }
            UpdateStatus();
        }

        void ShowVirtualPadStartedPopup()
        {
            try
            {
                // Any failure in showing the popup is swallowed, so it never blocks starting the
                // engine.
                var win = new VirtualPadStartedWindow(_cur?.Name ?? "★ TALNORIX NOW Pad", _controllerType) { Owner = this };
                win.ShowDialog();
            }
            catch { }
        }

        void UpdateStatus()
        {
            // The label and colours of the start button follow only the running state.
            StartBtn.Content = _engine.Running ? Localization.T("StopPad") : Localization.T("StartPad");
            StartBtn.Background = _engine.Running ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x9a, 0x28, 0x42)) : new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x1e, 0x8a, 0x5a));
            StartBtn.BorderBrush = _engine.Running ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xff, 0x80, 0x9b)) : new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x3d, 0xdc, 0x97));

            // The preview is redrawn only when the engine's scenario name changes, compared
            // case-insensitively.
            if (!string.Equals(_activeScenarioName, _engine.CurrentScenario, StringComparison.OrdinalIgnoreCase))
            {
                _activeScenarioName = _engine.CurrentScenario;
                _previewCategory = _activeScenarioName.ToUpperInvariant();
                if (_schematicHeaderText != null)
                {
                    // The header shows the scenario in upper case followed by the controller
                    // family, for example "ON FOOT  ·  XBOX".
                    _schematicHeaderText.Text = _previewCategory + (_controllerType == ControllerType.PlayStation ? "  ·  PLAYSTATION" : "  ·  XBOX");
                }
                // Only the row matching the active scenario shows its dot and a bold white label.
                // All other rows are dimmed.
                foreach (var (scenarioName, dot, label) in _previewRows)
                {
                    bool isActive = scenarioName.Equals(_activeScenarioName, StringComparison.OrdinalIgnoreCase);
                    dot.Visibility = isActive ? Visibility.Visible : Visibility.Collapsed;
                    label.FontWeight = isActive ? FontWeights.Bold : FontWeights.Normal;
                    label.Foreground = isActive ? Brushes.White : (Brush)FindResource("Dim");
                }
            }

            // Chooses the status in priority order: stopped first, then waiting for the target
            // process, then running with the scenario when locked, and otherwise paused.
            var (text, color) = !_engine.Running ? (Localization.T("Stopped"), System.Windows.Media.Color.FromRgb(0x3b, 0x1d, 0x47)) :
                !_engine.ProcessOk ? (Localization.T("WaitingGame"), System.Windows.Media.Color.FromRgb(0x6b, 0x5a, 0x1e)) :
                _engine.Locked ? (Localization.T("Running") + " · " + _engine.CurrentScenario.ToUpperInvariant(), System.Windows.Media.Color.FromRgb(0x1e, 0x8a, 0x5a)) : (Localization.T("Paused"), System.Windows.Media.Color.FromRgb(0x8a, 0x3a, 0x2e));
            StatusText.Text = text;
            StatusPill.Background = new SolidColorBrush(color);
            // The tray text is cut to at most 63 characters. A longer status keeps only its first
            // 63.
            if (_tray != null) _tray.Text = ("TALNORIX NOW Pad – " + text).Substring(0, Math.Min(63, ("TALNORIX NOW Pad – " + text).Length));
        }

        void ShowLicenses() => new LicensesWindow { Owner = this }.ShowDialog();

        /// <summary>
        /// Keeps the presets' pairing of mouse and keyboard movement: when the mouse takes a stick (released = false),
        /// the bindings on that stick's four directions move to the same directions of the other stick.
        /// </summary>
        void ApplyMouseStickPresetFields(MouseStick stick, bool released)
        {
            // Only the stick the mouse takes on triggers a move. Releasing a stick, or choosing
            // None, leaves the bindings as they are.
            if (released || stick == MouseStick.None) return;
            var from = stick == MouseStick.Right ? PadTarget.RStickUp : PadTarget.LStickUp;
            var to = stick == MouseStick.Right ? PadTarget.LStickUp : PadTarget.RStickUp;
            // Relies on the four direction targets being consecutive enum values starting at Up. A
            // binding at offset k from the taken stick's Up target is moved to offset k from the
            // other stick's Up target.
            foreach (var b in _cur.Bindings)
                if (b.Target >= from && b.Target <= from + 3) b.Target = to + (b.Target - from);
        }
    }
}
