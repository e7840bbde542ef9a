/*
 * Draws a clickable keyboard and mouse on KbCanvas and lets the user edit, in KbInspectorPanel,
 * the controller bindings of whichever input is selected. BuildKeyboardAndMouse lays out every cap
 * through AddKeyCap, which records each one in _kbCaps. A click runs SelectKeyCap, which stores
 * _selKeyInput and then calls RefreshKeyboardCaps to recolour every cap from _cur.Bindings and
 * BuildKeyInspector to rebuild the editor rows. The inspector controls change the Binding objects
 * inside _cur.Bindings directly and then call Changed or SyncProfile. GetKeysSummaryForTarget
 * turns the same bindings into a short text listing the keys that drive one pad target.
 */
using System.Linq;

namespace AlvoFen {
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : System.Windows.Window {

        /// <summary>
        /// Clearing KbCanvas and _kbCaps first lets this run again without leaving duplicate caps
        /// behind, because AddKeyCap appends to both.
        /// </summary>
        private void BuildKeyboardAndMouse() {
            KbCanvas.Children.Clear();
            this._kbCaps.Clear();
            // Each entry pairs a row's top Y coordinate with its keys. A KeySpec width is in
            // standard key units, not pixels. The rows from 72 onward are 48 px apart: a 44 px cap
            // plus a 4 px gap.
            var rows = new System.Collections.Generic.List<(double Y, KeySpec[] Keys)>();
            rows.Add((18, new KeySpec[] {
                        new KeySpec("Esc", "Escape", 1.1),
                        new KeySpec("F1", "F1", 1.0),
                        new KeySpec("F2", "F2", 1.0),
                        new KeySpec("F3", "F3", 1.0),
                        new KeySpec("F4", "F4", 1.0),
                        new KeySpec("F5", "F5", 1.0),
                        new KeySpec("F6", "F6", 1.0),
                        new KeySpec("F7", "F7", 1.0),
                        new KeySpec("F8", "F8", 1.0),
                        new KeySpec("F9", "F9", 1.0),
                        new KeySpec("F10", "F10", 1.0),
                        new KeySpec("F11", "F11", 1.0),
                        new KeySpec("F12", "F12", 1.0),
                        new KeySpec("Del", "Delete", 1.1)}));
            rows.Add((72, new KeySpec[] {
                        new KeySpec("`", "Oemtilde", 1.0),
                        new KeySpec("1", "D1", 1.0),
                        new KeySpec("2", "D2", 1.0),
                        new KeySpec("3", "D3", 1.0),
                        new KeySpec("4", "D4", 1.0),
                        new KeySpec("5", "D5", 1.0),
                        new KeySpec("6", "D6", 1.0),
                        new KeySpec("7", "D7", 1.0),
                        new KeySpec("8", "D8", 1.0),
                        new KeySpec("9", "D9", 1.0),
                        new KeySpec("0", "D0", 1.0),
                        new KeySpec("-", "OemMinus", 1.0),
                        new KeySpec("=", "Oemplus", 1.0),
                        new KeySpec("Backspace", "Back", 1.9)}));
            rows.Add((120, new KeySpec[] {
                        new KeySpec("Tab", "Tab", 1.45),
                        new KeySpec("Q", "Q", 1.0),
                        new KeySpec("W", "W", 1.0),
                        new KeySpec("E", "E", 1.0),
                        new KeySpec("R", "R", 1.0),
                        new KeySpec("T", "T", 1.0),
                        new KeySpec("Y", "Y", 1.0),
                        new KeySpec("U", "U", 1.0),
                        new KeySpec("I", "I", 1.0),
                        new KeySpec("O", "O", 1.0),
                        new KeySpec("P", "P", 1.0),
                        new KeySpec("[", "OemOpenBrackets", 1.0),
                        new KeySpec("]", "OemCloseBrackets", 1.0),
                        new KeySpec("\\", "OemPipe", 1.45)}));
            rows.Add((168, new KeySpec[] {
                        new KeySpec("Caps", "Capital", 1.75),
                        new KeySpec("A", "A", 1.0),
                        new KeySpec("S", "S", 1.0),
                        new KeySpec("D", "D", 1.0),
                        new KeySpec("F", "F", 1.0),
                        new KeySpec("G", "G", 1.0),
                        new KeySpec("H", "H", 1.0),
                        new KeySpec("J", "J", 1.0),
                        new KeySpec("K", "K", 1.0),
                        new KeySpec("L", "L", 1.0),
                        new KeySpec(";", "OemSemicolon", 1.0),
                        new KeySpec("'", "OemQuotes", 1.0),
                        new KeySpec("Enter", "Return", 2.15)}));
            rows.Add((216, new KeySpec[] {
                        new KeySpec("L-Shift", "LShiftKey", 2.25),
                        new KeySpec("Z", "Z", 1.0),
                        new KeySpec("X", "X", 1.0),
                        new KeySpec("C", "C", 1.0),
                        new KeySpec("V", "V", 1.0),
                        new KeySpec("B", "B", 1.0),
                        new KeySpec("N", "N", 1.0),
                        new KeySpec("M", "M", 1.0),
                        new KeySpec(",", "Oemcomma", 1.0),
                        new KeySpec(".", "OemPeriod", 1.0),
                        new KeySpec("/", "OemQuestion", 1.0),
                        new KeySpec("R-Shift", "RShiftKey", 2.65)}));
            rows.Add((264, new KeySpec[] {
                        new KeySpec("L-Ctrl", "LControlKey", 1.4),
                        new KeySpec("Win", "LWin", 1.25),
                        new KeySpec("L-Alt", "LMenu", 1.4),
                        new KeySpec("Space", "Space", 6.3),
                        new KeySpec("R-Alt", "RMenu", 1.4),
                        new KeySpec("R-Ctrl", "RControlKey", 1.4)}));
            // Each row starts at x 14 and is laid out left to right. The X position builds up from
            // the widths of the caps before it.
            foreach (var (y, keys) in rows) {
                var x = 14.0;
                foreach (var k in keys) {
                    // A key W units wide also covers the W−1 gaps it spans. Backspace at 1.9 gives
                    // 83.6 + 3.6 = 87.2 px and a 1.0 key gives 44 px. With these widths the
                    // number, Tab, Caps and Shift rows all end at x 725.2.
                    var capW = (k.W * 44) + ((k.W - 1) * 4);
                    this.AddKeyCap(k.Label, k.Input, x, y, capW, 44);
                    // Moves past this cap and its 4 px gap. Thirteen 1.0 keys therefore take the
                    // number row from 14 to 638 before Backspace.
                    x += capW + 4;
                }
            }
            // The arrow cluster uses fixed coordinates below the bottom row, which ends at y 308
            // (264 + 44), rather than the row loop.
            this.AddKeyCap("▲", "Up", 590, 326, 46, 40);
            this.AddKeyCap("◀", "Left", 540, 370, 46, 40);
            this.AddKeyCap("▼", "Down", 590, 370, 46, 40);
            this.AddKeyCap("▶", "Right", 640, 370, 46, 40);
            // The hint sits at (16, 342), left of the arrows. FindResource throws if the "Dim"
            // resource is absent, so this method needs that resource defined.
            var hint = new System.Windows.Controls.TextBlock {
                Text = "Click any key or mouse button to configure Single Tap, Long Hold (◎), or " +
                    "Double-Tap actions.",
                FontSize = 12,
                Foreground = ((System.Windows.Media.Brush)(this.FindResource("Dim"))),
                    Width = 500,
                    TextWrapping = System.Windows.TextWrapping.Wrap,
            };
            System.Windows.Controls.Canvas.SetLeft(hint, 16);
            System.Windows.Controls.Canvas.SetTop(hint, 342);
            this.KbCanvas.Children.Add(hint);
            // The mouse body is added before its button caps. In a Canvas, children added later
            // draw on top at equal z-index, so the caps appear over the body.
            var mouseLeft = new System.Windows.Controls.Border {
                Width = 220,
                Height = 320,
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x2D, 0x16, 0x39)),
                    BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x6D, 0x43, 0x7A)),
                    BorderThickness = new System.Windows.Thickness(2),
                    CornerRadius = new System.Windows.CornerRadius(70, 70, 90, 90),
            };
            System.Windows.Controls.Canvas.SetLeft(mouseLeft, 720);
            System.Windows.Controls.Canvas.SetTop(mouseLeft, 24);
            this.KbCanvas.Children.Add(mouseLeft);
            // Mouse buttons and wheel directions go through the same AddKeyCap path as keys. Their
            // input strings ("Mouse1", "WheelUp", …) are matched against Binding.Input in the same
            // way.
            this.AddKeyCap("L-Click", "Mouse1", 732, 42, 88, 74);
            this.AddKeyCap("R-Click", "Mouse2", 840, 42, 88, 74);
            this.AddKeyCap("Whl ↑", "WheelUp", 804, 122, 52, 34);
            this.AddKeyCap("M-Click", "Mouse3", 804, 160, 52, 34);
            this.AddKeyCap("Whl ↓", "WheelDown", 804, 198, 52, 34);
            this.AddKeyCap("Mouse 5", "Mouse5", 730, 145, 64, 40);
            this.AddKeyCap("Mouse 4", "Mouse4", 730, 190, 64, 40);
            // This look-stick label is added straight to the canvas and never recorded in _kbCaps.
            // It is not clickable and RefreshKeyboardCaps does not update it.
            var lookHint = new System.Windows.Controls.Border {
                Width = 176,
                Height = 64,
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x3B, 0x1D, 0x47)),
                    BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xF6, 0x87, 0xB3)),
                    BorderThickness = new System.Windows.Thickness(1),
                    CornerRadius = new System.Windows.CornerRadius(18),
                    Padding = new System.Windows.Thickness(8),
            };
            var lhStack = new System.Windows.Controls.StackPanel {
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
            };
            lhStack.Children.Add(new System.Windows.Controls.TextBlock {
                    Text = "MOUSE LOOK",
                    FontSize = 10,
                    FontWeight = System.Windows.FontWeights.Bold,
                    Foreground = ((System.Windows.Media.Brush)(this.FindResource("Accent"))),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            });
            lhStack.Children.Add(new System.Windows.Controls.TextBlock {
                    Text = "→ Analog Look Stick",
                    FontSize = 12,
                    FontWeight = System.Windows.FontWeights.SemiBold,
                    Foreground = System.Windows.Media.Brushes.White,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    Margin = new System.Windows.Thickness(0, 2, 0, 0),
            });
            lookHint.Child = lhStack;
            System.Windows.Controls.Canvas.SetLeft(lookHint, 742);
            System.Windows.Controls.Canvas.SetTop(lookHint, 254);
            this.KbCanvas.Children.Add(lookHint);
        }

        /// <summary>
        /// Builds one cap: a Border holding the key label and a second text block for the mapped
        /// outputs, placed at (x, y) with size w × h. The map text starts empty and stays empty
        /// until RefreshKeyboardCaps fills it.
        /// </summary>
        private void AddKeyCap(string label, string input, double x, double y, double w, double h) {
            var labelText = new System.Windows.Controls.TextBlock {
                Text = label,
                FontSize = 11,
                FontWeight = System.Windows.FontWeights.SemiBold,
                Foreground = System.Windows.Media.Brushes.White,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            };
            // Character-ellipsis trimming keeps a long joined target list, such as several short
            // names joined with "+", from spilling past narrow caps.
            var mapText = new System.Windows.Controls.TextBlock {
                Text = "",
                FontSize = 10,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x3D, 0xDC, 0x97)),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    TextTrimming = System.Windows.TextTrimming.CharacterEllipsis,
            };
            var stack = new System.Windows.Controls.StackPanel {
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
            };
            stack.Children.Add(labelText);
            stack.Children.Add(mapText);
            var box = new System.Windows.Controls.Border {
                Width = w,
                Height = h,
                Background = UnmappedCapBg,
                BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x55, 0x33, 0x64)),
                    BorderThickness = new System.Windows.Thickness(1.5),
                    CornerRadius = new System.Windows.CornerRadius(5),
                    Padding = new System.Windows.Thickness(2),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Child = stack,
            };
            System.Windows.Controls.Canvas.SetLeft(box, x);
            System.Windows.Controls.Canvas.SetTop(box, y);
            // The lambda captures this cap's input string, so each click selects exactly the
            // string that RefreshKeyboardCaps and BuildKeyInspector later compare against
            // Binding.Input.
            box.MouseLeftButtonDown += (object _, System.Windows.Input.MouseButtonEventArgs _) => this.SelectKeyCap(input);
            this.KbCanvas.Children.Add(box);
            // KbCap keeps references to the Border and both text blocks. Refreshing can then
            // restyle existing elements instead of rebuilding the canvas. It also stores the value
            // of InputNames.ToCode for the input.
            this._kbCaps.Add(new KbCap(input, box, labelText, mapText, InputNames.ToCode(input)));
        }

        /// <summary>
        /// The selection must be stored first, because both the border highlight in
        /// RefreshKeyboardCaps and the whole of BuildKeyInspector read _selKeyInput.
        /// </summary>
        private void SelectKeyCap(string input) {
            this._selKeyInput = input;
            this.RefreshKeyboardCaps();
            this.BuildKeyInspector();
        }

        private void RefreshKeyboardCaps() {
            // With no current profile there are no bindings to show, so caps keep their last
            // appearance.
            if ((this._cur == null)) {
                return;
            }
            foreach (var cap in this._kbCaps) {
                // LWin, RWin and Oemtilde always show "LOCK" in amber, whatever bindings exist for
                // them. This branch never sets BorderThickness, so those caps keep the thickness
                // they already had.
                if (((cap.Input == "LWin")
                            || ((cap.Input == "RWin")
                            || (cap.Input == "Oemtilde")))) {
                    cap.MapText.Text = "LOCK";
                    cap.MapText.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xFF, 0xC8, 0x57));
                    cap.Box.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x45, 0x2A, 0x20));
                    cap.Box.BorderBrush = ((cap.Input == this._selKeyInput) ? SelStroke : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xC8, 0x92, 0x2A)));
                } else {
                    // Inputs match case-insensitively, and bindings whose Target is None are
                    // ignored. A binding left at None therefore shows the cap as unmapped here,
                    // although BuildKeyInspector still lists it.
                    var matching = this._cur.Bindings.Where(b => (string.Equals(b.Input, cap.Input, System.StringComparison.OrdinalIgnoreCase) && (b.Target != PadTarget.None))).ToList();
                    var has = (matching.Count > 0);
                    // Targets are joined with "+" in binding order, using short names that depend
                    // on _controllerType. A key bound once for tap and once for hold shows two
                    // names, and an unmapped key shows "—".
                    cap.MapText.Text = (has ? string.Join("+", matching.Select(b => InputNames.ShortTarget(b.Target, this._controllerType))) : "—");
                    cap.MapText.Foreground = (has ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x3D, 0xDC, 0x97)) : ((System.Windows.Media.Brush)(this.FindResource("Dim"))));
                    cap.Box.Background = (has ? MappedCapBg : UnmappedCapBg);
                    // The selected cap always gets SelStroke, whether mapped or not. Otherwise the
                    // border is green when mapped and plain purple when not.
                    cap.Box.BorderBrush = ((cap.Input == this._selKeyInput) ? SelStroke : new System.Windows.Media.SolidColorBrush((has ? System.Windows.Media.Color.FromRgb(0x3D, 0xDC, 0x97) : System.Windows.Media.Color.FromRgb(0x55, 0x33, 0x64))));
                    // The selected cap's border is 2.5 thick against 1.5 for the rest, matching
                    // the 1.5 set in AddKeyCap.
                    cap.Box.BorderThickness = new System.Windows.Thickness(((cap.Input == this._selKeyInput) ? 2.5 : 1.5));
                }
            }
        }

        private void BuildKeyInspector() {
            // The panel is rebuilt from scratch on every call, including after each add or delete,
            // so no block outlives the binding list it was built from.
            this.KbInspectorPanel.Children.Clear();
            // On this early return KbSelTitle and KbSelSub keep their previous text; only the
            // panel is emptied.
            if (((this._cur == null)
                        || string.IsNullOrEmpty(this._selKeyInput))) {
                return;
            }
            this.KbSelTitle.Text = InputNames.Pretty(this._selKeyInput);
            // Reserved lock keys get an explanation and no editor rows or add button, so they
            // cannot receive bindings from here.
            if (((this._selKeyInput == "LWin")
                        || ((this._selKeyInput == "RWin")
                        || (this._selKeyInput == "Oemtilde")))) {
                this.KbSelSub.Text = "Windows Key and Backtick (`) are reserved as the global Lock / Unlock " +
                    "toggle while the virtual controller is running.";
                return;
            }
            // Unlike RefreshKeyboardCaps, this keeps bindings whose Target is None, so the user
            // can still edit or delete them.
            var matching = this._cur.Bindings.Where(b => string.Equals(b.Input, this._selKeyInput, System.StringComparison.OrdinalIgnoreCase)).ToList();
            this.KbSelSub.Text = ((matching.Count == 0) ? ("No controller output assigned yet. Add one below (you can even bind one action on Single Tap " +
                "and a different action on Long Hold or Double Tap!):") : ($"{matching.Count} controller action(s) bound to {InputNames.Pretty(this._selKeyInput)}:"));
            // Each block edits the Binding instance b that is held in _cur.Bindings. Every handler
            // below changes the profile in place rather than a copy.
            foreach (var b in matching) {
                var block = new System.Windows.Controls.Border {
                    Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x1E, 0x0E, 0x26)),
                        BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x5A, 0x33, 0x66)),
                        BorderThickness = new System.Windows.Thickness(1),
                        CornerRadius = new System.Windows.CornerRadius(6),
                        Padding = new System.Windows.Thickness(10),
                        Margin = new System.Windows.Thickness(0, 0, 0, 8),
                };
                var recStack = new System.Windows.Controls.StackPanel();
                var targetRow = new System.Windows.Controls.DockPanel {
                    Margin = new System.Windows.Thickness(0, 0, 0, 6),
                };
                var delBtn = new System.Windows.Controls.Button {
                    Content = "✕",
                    Padding = new System.Windows.Thickness(8, 2, 8, 2),
                };
                // Deleting removes this binding from the list, signals the change and rebuilds the
                // panel, which throws away the block holding this button.
                delBtn.Click += (object _, System.Windows.RoutedEventArgs _) => {
                    this._cur.Bindings.Remove(b);
                    this.Changed();
                    this.BuildKeyInspector();
                };
                System.Windows.Controls.DockPanel.SetDock(delBtn, System.Windows.Controls.Dock.Right);
                targetRow.Children.Add(delBtn);
                // The list offers every PadTarget value, including None. SelectedItem is set
                // before the handler is attached, so showing the block does not itself call
                // Changed.
                var cbTarget = new System.Windows.Controls.ComboBox {
                    ItemsSource = System.Enum.GetValues<PadTarget>(),
                    SelectedItem = b.Target,
                    Width = 165,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                };
                cbTarget.SelectionChanged += (object _, System.Windows.Controls.SelectionChangedEventArgs _) => {
                    // The type pattern skips a null or non-PadTarget selection instead of
                    // assigning it.
                    if (cbTarget.SelectedItem is PadTarget t) {
                        b.Target = t;
                        this.Changed();
                    }
                };
                targetRow.Children.Add(cbTarget);
                recStack.Children.Add(targetRow);
                var rowAct = new System.Windows.Controls.StackPanel {
                    Orientation = System.Windows.Controls.Orientation.Horizontal,
                            Margin = new System.Windows.Thickness(0, 2, 0, 4),
                };
                rowAct.Children.Add(new System.Windows.Controls.TextBlock {
                    Text = "When Key: ",
                                Width = 72,
                                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                                Foreground = ((System.Windows.Media.Brush)(this.FindResource("Dim"))),
                                FontSize = 11.5,
                });
                // The activator chosen here decides which press pattern fires the binding.
                // GetKeysSummaryForTarget reads the same field to add "(Tap)", "(Hold)" or "(2x)".
                var cbAct = new System.Windows.Controls.ComboBox {
                    ItemsSource = System.Enum.GetValues<KeyActivator>(),
                            SelectedItem = b.Activator,
                            Width = 120,
                };
                // As with the target combo, the handler is attached after the initial selection,
                // and only a real KeyActivator value is written back.
                cbAct.SelectionChanged += (object _, System.Windows.Controls.SelectionChangedEventArgs _) => {
                    if (cbAct.SelectedItem is KeyActivator ka) {
                        b.Activator = ka;
                        this.Changed();
                    }
                };
                rowAct.Children.Add(cbAct);
                recStack.Children.Add(rowAct);
                var rowMode = new System.Windows.Controls.StackPanel {
                    Orientation = System.Windows.Controls.Orientation.Horizontal,
                            Margin = new System.Windows.Thickness(0, 2, 0, 4),
                };
                rowMode.Children.Add(new System.Windows.Controls.TextBlock {
                    Text = "Output: ",
                                Width = 72,
                                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                                Foreground = ((System.Windows.Media.Brush)(this.FindResource("Dim"))),
                                FontSize = 11.5,
                });
                // BindMode values come from the enum, so the list follows any values added to
                // BindMode.
                var cbMode = new System.Windows.Controls.ComboBox {
                    ItemsSource = System.Enum.GetValues<BindMode>(),
                            SelectedItem = b.Mode,
                            Width = 120,
                };
                cbMode.SelectionChanged += (object _, System.Windows.Controls.SelectionChangedEventArgs _) => {
                    if (cbMode.SelectedItem is BindMode m) {
                        b.Mode = m;
                        this.Changed();
                    }
                };
                rowMode.Children.Add(cbMode);
                recStack.Children.Add(rowMode);
                // A null note is shown as an empty box. Typing then writes a non-null string back
                // into b.Note.
                var noteBox = new System.Windows.Controls.TextBox {
                    Text = b.Note ?? "",
                            Margin = new System.Windows.Thickness(0, 4, 0, 0),
                };
                // Every keystroke stores the text and calls SyncProfile instead of Changed. The
                // handler is attached after Text is set, so the initial value does not fire it.
                noteBox.TextChanged += (object _, System.Windows.Controls.TextChangedEventArgs _) => {
                    b.Note = noteBox.Text;
                    this.SyncProfile();
                };
                recStack.Children.Add(noteBox);
                block.Child = recStack;
                this.KbInspectorPanel.Children.Add(block);
            }
            var addBtn = new System.Windows.Controls.Button {
                Content = "＋ Add Action to " + InputNames.Pretty(this._selKeyInput),
                    FontWeight = System.Windows.FontWeights.Bold,
                    Margin = new System.Windows.Thickness(0, 4, 0, 0),
            };
            // A new binding for the selected input starts with Target A. Because it is not None,
            // the cap counts as mapped once caps are refreshed. The rebuild shows its block at the
            // end of the list.
            addBtn.Click += (object _, System.Windows.RoutedEventArgs _) => {
                this._cur.Bindings.Add(new Binding {
                    Input = this._selKeyInput,
                        Target = PadTarget.A,
                });
                this.Changed();
                this.BuildKeyInspector();
            };
            this.KbInspectorPanel.Children.Add(addBtn);
        }

        /// <summary>
        /// The checks run in order, and the first match wins. Layout-driven stick targets are
        /// answered before any binding lookup.
        /// </summary>
        private string GetKeysSummaryForTarget(PadTarget t) {
            if ((this._cur == null)) {
                return "—";
            }
            // The movement stick reports "W A S D": LStickUp normally, RStickUp when the layout is
            // LeftHanded. These return before the mouse check, so LStickUp with Mouse.Stick Left
            // shows "W A S D" unless the layout is LeftHanded.
            if (((t == PadTarget.LStickUp)
                        && (this._cur.LayoutId != GtaLayoutId.LeftHanded))) {
                return "W A S D";
            }
            if (((t == PadTarget.RStickUp)
                        && (this._cur.LayoutId == GtaLayoutId.LeftHanded))) {
                return "W A S D";
            }
            // Reached only when the WASD rules did not apply. For example, with a LeftHanded
            // layout and Mouse.Stick Left, LStickUp returns "Mouse" here.
            if ((((t == PadTarget.RStickUp)
                        && (this._cur.Mouse.Stick == MouseStick.Right))
                        || ((t == PadTarget.LStickUp)
                        && (this._cur.Mouse.Stick == MouseStick.Left)))) {
                return "Mouse";
            }
            // Each binding for the target becomes its pretty input name with an activator suffix.
            // An activator other than the three listed shows the bare name.
            var matching = this._cur.Bindings.Where(b => (b.Target == t)).Select(b => {
                    var displayKey = InputNames.Pretty(b.Input);
                    return (b.Activator == KeyActivator.SingleTap) ? (displayKey + "(Tap)") : ((b.Activator == KeyActivator.LongHold) ? (displayKey + "(Hold)") : ((b.Activator == KeyActivator.DoubleTap) ? (displayKey + "(2x)") : displayKey));
                }).ToList();
            // At most the first three entries are shown, joined with " / ", for example a tap, a
            // hold and a double tap give three parts. No bindings gives "—".
            return ((matching.Count == 0) ? "—" : string.Join(" / ", matching.Take(3)));
        }
    }
}
