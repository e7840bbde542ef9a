/*
 * Builds and drives the main window. The constructor fills the language combo, the scenario list,
 * the pad, the keyboard/mouse view and the grid, and routes engine state changes to the UI thread.
 * It then loads the profiles, selects the last one used, and starts a 33 ms timer that calls Live
 * and a 400 ms timer that calls SyncProfile. Once the window has loaded, it plays a splash
 * animation and runs first-launch dialogs in a fixed order: language picker, driver setup if ViGEm
 * is absent, then layout picker. Choices of language, scenario, hold view, controller type and GTA
 * layout are written to AppSettings, the current profile and the Engine, and the affected visuals
 * are redrawn afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace AlvoFen
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Receives the controller type and current scenario from this window, and its Running flag
        /// decides whether a controller-type change restarts it.
        /// </summary>
        private readonly Engine _engine = new();
        private List<Profile> _profiles = null!;
        /// <summary>
        /// Declared non-null, but every use in this class still checks it with ?. or != null, so
        /// new code must not assume a profile is selected.
        /// </summary>
        private Profile _cur = null!;
        private PadTarget _sel = PadTarget.DUp;
        private string? _selKeyInput;
        private string _lastJson = "";
        private bool _saveFailed;
        private readonly Dictionary<PadTarget, Shape> _shapes = new();
        private readonly Dictionary<PadTarget, TextBlock> _spotTexts = new();
        private readonly List<CalloutRowUI> _calloutRows = new();
        private readonly List<KbCap> _kbCaps = new();

        private ReleaseInfo? _pendingUpdate;

        private SchematicHoldView _holdView;
        private ControllerType _controllerType;
        private Ellipse? _padLsDot;
        private Ellipse? _padRsDot;
        private TextBlock? _schematicHeaderText;
        private System.Windows.Forms.NotifyIcon? _tray;

        /// <summary>
        /// The upper-case form of _activeScenarioName, used as the first part of the schematic
        /// header text.
        /// </summary>
        private string _previewCategory = "ON FOOT";
        private readonly List<(string scenario, Ellipse dot, TextBlock name)> _previewRows = new();

        /// <summary>
        /// The hover handlers compare against this so the selected row keeps its style. The default
        /// matches the row that BuildPreviewCategories marks as selected at start.
        /// </summary>
        private string _activeScenarioName = "On Foot";

        public MainWindow()
        {
            // Must run first, because every named element used below is created here.
            InitializeComponent();
            VersionText.Text = Updater.CurrentVersionString;

            UpdateBtn.Visibility = Visibility.Collapsed;

            // Set before InitLanguageCombo so the combo can preselect the saved language.
            Localization.CurrentLanguage = AppSettings.Instance.Language;
            InitLanguageCombo();

            BuildPreviewCategories();
            BuildPad();
            BuildKeyboardAndMouse();
            BuildGrid();

            // BeginInvoke queues UpdateStatus on the window's dispatcher, so it runs on the UI
            // thread whichever thread raises StateChanged.
            _engine.StateChanged += () => Dispatcher.BeginInvoke(new Action(UpdateStatus));

            _profiles = Profile.LoadAll();
            ProfileList.ItemsSource = _profiles;
            // Fallback order: the last selected profile by name, then the AlvoFen layout, then
            // index 0. Math.Max turns a -1 from both searches into 0.
            int idx = _profiles.FindIndex(p => p.Name == AppSettings.Instance.LastSelectedProfile);
            if (idx < 0) idx = _profiles.FindIndex(p => p.LayoutId == GtaLayoutId.AlvoFen);
            ProfileList.SelectedIndex = Math.Max(0, idx);

            // A selected profile's controller type wins over the global setting, which is used
            // only when no profile is selected.
            _controllerType = _cur?.ControllerType ?? AppSettings.Instance.ControllerType;
            _engine.ControllerType = _controllerType;
            UpdateControllerTypeButtons();

            // A 33 ms interval gives about 30 calls to Live per second.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(33) };
            timer.Tick += (_, _) => Live();
            timer.Start();

            var persistTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(400) };
            persistTimer.Tick += (_, _) => SyncProfile();
            persistTimer.Start();

            SetupTray();
            RefreshDriverBadge();

            UpdateHoldViewButtons();
            ApplyLanguage();
            UpdateStatus();

            // The steps are awaited and shown modally one after another, so the splash finishes
            // before any first-run dialog opens and each dialog waits for the one before it.
            Loaded += async (_, _) =>
            {
                await RunLaunchAnimationAsync();

                if (!AppSettings.Instance.HasCompletedLanguageSetup) ShowLanguagePickerDialog();

                // ViGEm is required for every controller type.
                if (!DriverHelper.IsViGEmInstalled())
                {
                    // ShowDialog blocks until the setup window closes, so the badge refresh sees
                    // the result of the setup.
                    new SystemSetupWindow(true) { Owner = this }.ShowDialog();
                    RefreshDriverBadge();
                }

                if (!AppSettings.Instance.HasCompletedInitialSetup)
                {
                    ShowLayoutPickerDialog();
                    // The flag is set whatever the layout dialog returned, so the picker appears
                    // at most once on its own.
                    AppSettings.Instance.HasCompletedInitialSetup = true;
                    AppSettings.Instance.Save();
                }
            };
        }

        /// <summary>
        /// Set while the combo is refilled in code, so LanguageCombo_SelectionChanged does not
        /// treat those changes as user choices and save them.
        /// </summary>
        private bool _updatingLangCombo;

        private void InitLanguageCombo()
        {
            _updatingLangCombo = true;
            LanguageCombo.Items.Clear();

            int selectedIndex = 0;

            for (int i = 0; i < Localization.SupportedLanguages.Length; i++)
            {
                var lang = Localization.SupportedLanguages[i];

                // Items are added in the same order as SupportedLanguages, so a combo index maps
                // straight back to a language in the selection handler.
                LanguageCombo.Items.Add("🌐 " + lang.Code.ToUpperInvariant() + " · " + lang.NativeName);

                // The comparison ignores case. If no code matches, the first language (index 0)
                // stays selected.
                if (lang.Code.Equals(Localization.CurrentLanguage, StringComparison.OrdinalIgnoreCase))
                    selectedIndex = i;
            }

            LanguageCombo.SelectedIndex = selectedIndex;
            _updatingLangCombo = false;
        }
        private void LanguageCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_updatingLangCombo) return;

            // SelectedIndex is -1 when nothing is selected, so this guard also stops an
            // out-of-range lookup.
            if (LanguageCombo.SelectedIndex < 0 || LanguageCombo.SelectedIndex >= Localization.SupportedLanguages.Length)
                return;

            string code = Localization.SupportedLanguages[LanguageCombo.SelectedIndex].Code;

            Localization.CurrentLanguage = code;
            AppSettings.Instance.Language = code;
            // Choosing from the combo also counts as finishing language setup, so the picker
            // dialog is not shown at a later launch.
            AppSettings.Instance.HasCompletedLanguageSetup = true;
            AppSettings.Instance.Save();

            ApplyLanguage();
            UpdateStatus();
        }
        private void ShowLanguagePickerDialog()
        {
            try
            {
                var win = new LanguageWindow(AppSettings.Instance.Language)
                {
                    Owner = this
                };

                // ShowDialog returns bool?, and only an explicit true applies the choice. A cancel
                // keeps the current language but still marks setup as done.
                if (win.ShowDialog() == true)
                {
                    Localization.CurrentLanguage = win.SelectedLanguage;
                    AppSettings.Instance.Language = win.SelectedLanguage;
                }

                AppSettings.Instance.HasCompletedLanguageSetup = true;
                AppSettings.Instance.Save();

                // The combo is rebuilt under the _updatingLangCombo guard so it shows the language
                // just chosen without firing a save.
                InitLanguageCombo();
                ApplyLanguage();
                UpdateStatus();
            }
            catch
            {
            }
        }
        private void ScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (sender is ScrollViewer sv && !e.Handled)
            {
                // Scrolls 0.65 px per unit of wheel delta. For example, a delta of +120 moves the
                // offset up by 78 px, and a negative delta scrolls down. Marking the event handled
                // stops the default scroll amount from also being applied.
                sv.ScrollToVerticalOffset(sv.VerticalOffset - (e.Delta * 0.65));
                e.Handled = true;
            }
        }

        private void ApplyLanguage()
        {
            try
            {
                Title = Localization.T("AppTitle");
                // Each element is checked for null before use.
                if (SettingsHeaderTitle != null) SettingsHeaderTitle.Text = Localization.T("Settings");
                if (UpdateBtn != null) UpdateBtn.Content = Localization.T("CheckUpdates");
                if (Footer != null) Footer.Text = Localization.T("HotkeysFooter");
                RefreshDriverBadge();
            }
            catch { }
        }

        private void PlayIntroSound()
        {
        }

        /// <summary>
        /// The waits add up to 1100 + 1200 + 1150 + 430 = 3880 ms before the overlay is removed.
        /// The scale animations run at the same time, and the 3300 ms bar fill ends before the
        /// first status text is replaced.
        /// </summary>
        private async Task RunLaunchAnimationAsync()
        {
            try
            {
                var ease = new CubicEase { EasingMode = EasingMode.EaseOut };
                SplashCardScale.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(0.84, 1.0, TimeSpan.FromMilliseconds(1400)) { EasingFunction = ease });
                SplashCardScale.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(0.84, 1.0, TimeSpan.FromMilliseconds(1400)) { EasingFunction = ease });
                Ring1Scale.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(0.75, 1.30, TimeSpan.FromMilliseconds(3400)) { EasingFunction = ease });
                Ring1Scale.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(0.75, 1.30, TimeSpan.FromMilliseconds(3400)) { EasingFunction = ease });
                Ring2Scale.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(0.65, 1.42, TimeSpan.FromMilliseconds(3600)) { EasingFunction = ease });
                Ring2Scale.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(0.65, 1.42, TimeSpan.FromMilliseconds(3600)) { EasingFunction = ease });
                SplashBarFill.BeginAnimation(WidthProperty, new DoubleAnimation(12, 376, TimeSpan.FromMilliseconds(3300)) { EasingFunction = ease });

                await System.Threading.Tasks.Task.Delay(1100);
                SplashStatusText.Text = "LOADING TALNORIX NOW Pad GTA 6 CONTROL SCHEMES...";
                await System.Threading.Tasks.Task.Delay(1200);
                // Shows the current profile's name, or the fixed text when no profile is selected,
                // in upper case.
                SplashStatusText.Text = "READY  ·  ACTIVE PRESET: " + (_cur?.Name ?? "★ TALNORIX NOW Pad").ToUpper();
                await System.Threading.Tasks.Task.Delay(1150);

                var fade = new DoubleAnimation(1.0, 0.0, TimeSpan.FromMilliseconds(420)) { EasingFunction = ease };
                LaunchOverlay.BeginAnimation(OpacityProperty, fade);
                // Waits 430 ms, a little longer than the 420 ms fade, so the overlay is collapsed
                // only after it is fully transparent.
                await System.Threading.Tasks.Task.Delay(430);
                LaunchOverlay.Visibility = Visibility.Collapsed;
            }
            catch
            {
                // If any step throws, the overlay is still hidden so it cannot keep covering the
                // window.
                LaunchOverlay.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Each category becomes a Border row holding a DockPanel, with a radio-style pair of
        /// ellipses docked right and a label. Clicking a row selects that scenario.
        /// </summary>
        private void BuildPreviewCategories()
        {
            PreviewList.Children.Clear();
            _previewRows.Clear();

            foreach (var cat in PreviewCategories)
            {
                var row = new Border
                {
                    BorderBrush = new SolidColorBrush(Color.FromArgb(55, 255, 255, 255)),
                    BorderThickness = new Thickness(0, 0, 0, 1),
                    Padding = new Thickness(4, 9, 8, 9),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Background = Brushes.Transparent
                };

                var dock = new DockPanel();
                var outerEllipse = new Ellipse
                {
                    Stroke = new SolidColorBrush(Color.FromArgb(140, 255, 255, 255)),
                    StrokeThickness = 1.5
                };
                var innerDot = new Ellipse
                {
                    Width = 10,
                    Height = 10,
                    Fill = PinkFill,
                    Visibility = cat == "On Foot" ? Visibility.Visible : Visibility.Collapsed
                };
                var rbGrid = new Grid { Width = 18, Height = 18 };
                rbGrid.Children.Add(outerEllipse);
                rbGrid.Children.Add(innerDot);
                DockPanel.SetDock(rbGrid, Dock.Right);
                dock.Children.Add(rbGrid);

                var label = new TextBlock
                {
                    Text = cat,
                    FontSize = 14,
                    FontWeight = cat == "On Foot" ? FontWeights.Bold : FontWeights.Normal,
                    Foreground = cat == "On Foot" ? Brushes.White : (Brush)FindResource("Dim"),
                    VerticalAlignment = VerticalAlignment.Center
                };
                dock.Children.Add(label);
                row.Child = dock;

                // The lambdas capture this iteration's row, outerEllipse and cat. The hover
                // highlight is applied only to rows that are not the active scenario.
                row.MouseEnter += (_, _) =>
                {
                    if (_activeScenarioName != cat)
                    {
                        row.Background = new SolidColorBrush(Color.FromArgb(26, 255, 255, 255));
                        outerEllipse.Stroke = (Brush)FindResource("Accent");
                    }
                };
                row.MouseLeave += (_, _) =>
                {
                    if (_activeScenarioName != cat)
                    {
                        row.Background = Brushes.Transparent;
                        outerEllipse.Stroke = new SolidColorBrush(Color.FromArgb(140, 255, 255, 255));
                    }
                };

                row.MouseLeftButtonDown += (_, _) => SelectScenario(cat);

                PreviewList.Children.Add(row);
                // Saved so SelectScenario can restyle the dot and label of every row later.
                _previewRows.Add((cat, innerDot, label));
            }
        }
        private void SelectScenario(string scenarioName)
        {
            // A null or blank name falls back to "On Foot".
            if (string.IsNullOrWhiteSpace(scenarioName))
                scenarioName = "On Foot";

            _activeScenarioName = scenarioName;
            // "On Foot" becomes "ON FOOT", which is used in the header.
            _previewCategory = scenarioName.ToUpperInvariant();
            _engine.CurrentScenario = scenarioName;

            if (_cur != null)
                _cur.ActiveScenario = scenarioName;

            if (_schematicHeaderText != null)
                _schematicHeaderText.Text = _previewCategory + (_controllerType == ControllerType.PlayStation ? "  ·  PLAYSTATION" : "  ·  XBOX");

            foreach (var row in _previewRows)
            {
                // Case-insensitive, so exactly one row whose name matches is drawn as selected and
                // all others are reset.
                bool selected = row.scenario.Equals(scenarioName, StringComparison.OrdinalIgnoreCase);
                row.dot.Visibility = selected ? Visibility.Visible : Visibility.Collapsed;
                row.name.FontWeight = selected ? FontWeights.Bold : FontWeights.Normal;
                row.name.Foreground = selected ? Brushes.White : (Brush)FindResource("Dim");
            }

            // Keep the hidden filter combo in sync.
            if (ScenarioFilterCombo != null && ScenarioFilterCombo.Items.Contains(scenarioName))
                ScenarioFilterCombo.SelectedItem = scenarioName;

            ApplyBindingsFilter();
            Changed();
        }

        private void PrevScheme_Click(object sender, RoutedEventArgs e)
        {
            // Marked handled so the click does not bubble on to handlers on parent elements.
            e.Handled = true;
            CycleScheme(-1);
        }

        private void NextScheme_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            CycleScheme(1);
        }

        private void SchemeBox_Click(object sender, MouseButtonEventArgs e)
        {
            CycleScheme(1);
        }

        private void CycleScheme(int delta)
        {
            int count = Profile.GtaLayouts.Length;
            // Layout ids are treated as 1 through count. A missing profile or one with no layout
            // counts as layout 1.
            int current = _cur != null && _cur.LayoutId != GtaLayoutId.None ? (int)_cur.LayoutId : 1;
            // Shifts to zero-based, steps, and wraps. Adding count keeps the left side
            // non-negative when stepping back. With count 4: current 4 and +1 gives
            // ((4-1+1+4)%4)+1 = 1, and current 1 and -1 gives ((1-1-1+4)%4)+1 = 4.
            int next = ((current - 1 + delta + count) % count) + 1;
            SelectOrCreateGtaLayout((GtaLayoutId)next, false);
        }

        private void HoldView_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must parse as an integer, which is cast straight to a
            // SchematicHoldView. Buttons whose Tag does not parse are ignored.
            if (sender is Button btn && int.TryParse(btn.Tag?.ToString(), out int n))
            {
                _holdView = (SchematicHoldView)n;
                UpdateHoldViewButtons();
                RefreshPadLabels();
            }
        }

        private void CycleHoldView_Click(object sender, RoutedEventArgs e)
        {
            // Steps through the values 0, 1 and 2 in turn, wrapping from 2 back to 0.
            _holdView = (SchematicHoldView)(((int)_holdView + 1) % 3);
            UpdateHoldViewButtons();
            RefreshPadLabels();
        }

        private void UpdateHoldViewButtons()
        {
            // Pairs each button with its view, so exactly the one matching _holdView gets the
            // white, selected style.
            foreach (var (btn, view) in new[] { (ViewBothBtn, SchematicHoldView.TapAndHold), (ViewTapBtn, SchematicHoldView.TapOnly), (ViewHoldBtn, SchematicHoldView.HoldOnly) })
            {
                bool selected = _holdView == view;
                btn.Background = selected ? Brushes.White : new SolidColorBrush(Color.FromRgb(61, 31, 76));
                btn.Foreground = selected ? new SolidColorBrush(Color.FromRgb(43, 22, 56)) : Brushes.White;
                btn.BorderBrush = selected ? Brushes.White : new SolidColorBrush(Color.FromRgb(117, 74, 132));
            }
        }

        private void XboxToggle_Click(object sender, RoutedEventArgs e) => SetControllerType(ControllerType.Xbox);

        private void PsToggle_Click(object sender, RoutedEventArgs e) => SetControllerType(ControllerType.PlayStation);

        private void SetControllerType(ControllerType type)
        {
            // The new type goes to the profile, the global settings and the engine, so the next
            // launch and any profile reload agree with it.
            _controllerType = type;
            if (_cur != null)
            {
                _cur.ControllerType = type;
                try { _cur.Save(); } catch { }
            }
            AppSettings.Instance.ControllerType = type;
            AppSettings.Instance.Save();
            _engine.ControllerType = type;
            // Stopping and starting again means a running engine is restarted after its
            // ControllerType changes. A stopped engine is left stopped.
            if (_engine.Running)
            {
                _engine.Stop();
                _engine.Start();
            }
            UpdateControllerTypeButtons();
            RefreshPadLabels();
        }

        private void UpdateControllerTypeButtons()
        {
            bool xbox = _controllerType == ControllerType.Xbox;
            var clear = Brushes.Transparent;
            var subtle = new SolidColorBrush(Color.FromRgb(200, 162, 200));

            // Both buttons in a pair are checked for null before either is styled.
            if (XboxToggleBtn != null && PsToggleBtn != null)
            {
                XboxToggleBtn.Background = xbox ? new SolidColorBrush(Color.FromRgb(16, 124, 16)) : clear;
                XboxToggleBtn.BorderBrush = xbox ? new SolidColorBrush(Color.FromRgb(61, 220, 151)) : clear;
                XboxToggleBtn.Foreground = xbox ? Brushes.White : subtle;
                PsToggleBtn.Background = !xbox ? new SolidColorBrush(Color.FromRgb(0, 55, 145)) : clear;
                PsToggleBtn.BorderBrush = !xbox ? new SolidColorBrush(Color.FromRgb(86, 156, 214)) : clear;
                PsToggleBtn.Foreground = !xbox ? Brushes.White : subtle;
            }

            if (SchemeXboxBtn != null && SchemePsBtn != null)
            {
                SchemeXboxBtn.Background = xbox ? new SolidColorBrush(Color.FromRgb(16, 124, 16)) : new SolidColorBrush(Color.FromRgb(43, 22, 56));
                SchemeXboxBtn.BorderBrush = xbox ? new SolidColorBrush(Color.FromRgb(61, 220, 151)) : new SolidColorBrush(Color.FromRgb(90, 51, 102));
                SchemeXboxBtn.Foreground = xbox ? Brushes.White : subtle;
                SchemePsBtn.Background = !xbox ? new SolidColorBrush(Color.FromRgb(0, 55, 145)) : new SolidColorBrush(Color.FromRgb(43, 22, 56));
                SchemePsBtn.BorderBrush = !xbox ? new SolidColorBrush(Color.FromRgb(86, 156, 214)) : new SolidColorBrush(Color.FromRgb(90, 51, 102));
                SchemePsBtn.Foreground = !xbox ? Brushes.White : subtle;
            }
        }

        private void OpenLayoutPicker_Click(object sender, RoutedEventArgs e) => ShowLayoutPickerDialog();

        private void ShowLayoutPickerDialog()
        {
            // Opens on the current profile's layout, or on AlvoFen when no profile is selected.
            var win = new GtaLayoutWindow(_cur?.LayoutId ?? GtaLayoutId.AlvoFen) { Owner = this };
            if (win.ShowDialog() == true)
                SelectOrCreateGtaLayout(win.SelectedLayout, win.ResetRequested);
        }

        private void SelectOrCreateGtaLayout(GtaLayoutId id, bool resetToDefault)
        {
            // GtaLayoutId.None never selects or creates a profile.
            if (id == GtaLayoutId.None) return;
            // An id not found in GtaLayouts falls back to the first entry, whose ProfileName is
            // then used for the name match below.
            var info = Profile.GtaLayouts.FirstOrDefault(x => x.Id == id) ?? Profile.GtaLayouts[0];
            // A profile matches by layout id, or by name ignoring case, so a saved profile that
            // carries the preset's name is reused instead of duplicated.
            var existing = _profiles.FirstOrDefault(p =>
                p.LayoutId == id ||
                string.Equals(p.Name, info.ProfileName, StringComparison.OrdinalIgnoreCase));
            // A reset deletes the saved file, then saves a fresh preset and puts it at the same
            // list index so the order is kept. If the delete fails, a message is shown and nothing
            // else changes.
            if (existing != null && resetToDefault)
            {
                try { System.IO.File.Delete(existing.FilePath); } catch (Exception ex) { MessageBox.Show("Delete failed: " + ex.Message, "TALNORIX NOW Pad"); return; }
                int idx = _profiles.IndexOf(existing);
                var fresh = Profile.CreateGta6Preset(id);
                fresh.Save();
                _profiles[idx] = fresh;
                existing = fresh;
            }
            else if (existing == null)
            {
                existing = Profile.CreateGta6Preset(id);
                existing.Save();
                _profiles.Add(existing);
            }

            // _profiles is a plain List, which sends no change notifications, so the ListBox is
            // refreshed before the replaced or added profile is selected.
            ProfileList.Items.Refresh();
            ProfileList.SelectedItem = existing;
            UpdateSchemeHeader();
        }
    }
}
