/*
 * Builds a language picker window entirely in code, with one clickable card per entry of
 * Localization.SupportedLanguages laid out in a two-column grid. Clicking a card stores its code
 * in SelectedLanguage, restyles every card through UpdateCardSelection, switches
 * Localization.CurrentLanguage at once and relabels the confirm button in the new language. The
 * confirm button sets DialogResult to true, so the window must be opened with ShowDialog, and the
 * caller then reads SelectedLanguage.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace AlvoFen
{
    public class LanguageWindow : Window
    {
        /// <summary>
        /// Brushes shared by all cards; selection swaps each card between PlumCard and ActiveCard,
        /// with NeonCyan marking the selected border.
        /// </summary>
        static readonly Brush DarkInk = new SolidColorBrush(Color.FromRgb(0x1A, 0x0C, 0x24));
        static readonly Brush PlumCard = new SolidColorBrush(Color.FromArgb(0xDC, 0x2E, 0x16, 0x3A));
        static readonly Brush ActiveCard = new SolidColorBrush(Color.FromArgb(0xF5, 0x56, 0x24, 0x60));
        static readonly Brush NeonCyan = new SolidColorBrush(Color.FromRgb(0x00, 0xE5, 0xFF));
        static readonly Brush NeonGreen = new SolidColorBrush(Color.FromRgb(0x3D, 0xDC, 0x97));

        /// <summary>
        /// Read by the caller after the dialog closes; it holds the code of the last clicked card,
        /// or the starting value if none was clicked.
        /// </summary>
        public string SelectedLanguage { get; private set; } = "en";

        public LanguageWindow(string currentLanguage)
        {
            // A null, empty or whitespace-only value falls back to "en"; any other value is kept
            // exactly as passed, including its casing.
            SelectedLanguage = string.IsNullOrWhiteSpace(currentLanguage) ? "en" : currentLanguage;

            Title = "TALNORIX NOW Pad — Select Language";
            Width = 860;
            // Width is fixed while height follows the content, so the window grows by one card row
            // for every two languages.
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ResizeMode = ResizeMode.NoResize;
            Background = new LinearGradientBrush(Color.FromRgb(0x72, 0x38, 0x6C), Color.FromRgb(0x22, 0x10, 0x2C), 65);
            Foreground = Brushes.White;
            TextElement.SetForeground(this, Brushes.White);

            var outer = new Border
            {
                Margin = new Thickness(16),
                Background = new SolidColorBrush(Color.FromArgb(0xE1, 0x1E, 0x0C, 0x28)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(0x8C, 0xFF, 0xFF, 0xFF)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(24)
            };

            // Header is docked top and footer bottom before the grid is added, so the grid, as the
            // last child, fills the space between them.
            var stack = new DockPanel();

            var header = new StackPanel { Margin = new Thickness(0, 0, 0, 18) };
            DockPanel.SetDock(header, Dock.Top);
            header.Children.Add(new TextBlock
            {
                Text = "WELCOME TO TALNORIX NOW Pad   ·   SELECT LANGUAGE",
                FontSize = 13,
                FontWeight = FontWeights.ExtraBold,
                Foreground = NeonCyan
            });
            header.Children.Add(new TextBlock
            {
                Text = "Choose Your Language / Επιλέξτε τη γλώσσα σας",
                FontSize = 24,
                FontWeight = FontWeights.ExtraBold,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 4, 0, 4)
            });
            header.Children.Add(new TextBlock
            {
                Text = "You can change your language anytime from the top bar dropdown in the main application.",
                FontSize = 12.5,
                Foreground = new SolidColorBrush(Color.FromRgb(0xDF, 0xCE, 0xE8))
            });

            stack.Children.Add(header);

            var footer = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 18, 0, 0)
            };
            DockPanel.SetDock(footer, Dock.Bottom);

            var continueBtn = new Button
            {
                Content = "CONFIRM & CONTINUE  ▶",
                FontSize = 14,
                FontWeight = FontWeights.ExtraBold,
                Padding = new Thickness(24, 10, 24, 10)
            };
            continueBtn.Background = NeonGreen;
            continueBtn.Foreground = DarkInk;
            continueBtn.BorderBrush = Brushes.White;
            continueBtn.BorderThickness = new Thickness(1.5);
            continueBtn.Cursor = System.Windows.Input.Cursors.Hand;
            // Assigning DialogResult on a window shown with ShowDialog ends the dialog and makes
            // ShowDialog return true.
            continueBtn.Click += (_, _) => { DialogResult = true; Close(); };
            footer.Children.Add(continueBtn);
            stack.Children.Add(footer);

            // Two fixed columns give ceil(n/2) rows; for example, 5 languages make 3 rows with the
            // last cell left empty.
            var grid = new System.Windows.Controls.Primitives.UniformGrid
            {
                Columns = 2,
                Margin = new Thickness(0, 6, 0, 6)
            };

            // Filled by the loop below and read by UpdateCardSelection, so every card built can be
            // restyled when another one is clicked.
            var cards = new List<(Border Card, string Code)>();

            // Applies the selected or unselected look to every card. The check mark is found by
            // its exact text, so the "✓ SELECTED" literal here and in the card builder must stay
            // identical.
            void UpdateCardSelection(string code)
            {
                foreach (var (card, cardCode) in cards)
                {
                    bool selected = cardCode == code;

                    card.Background = selected ? ActiveCard : PlumCard;
                    card.BorderBrush = selected ? NeonCyan : new SolidColorBrush(Color.FromArgb(0x5A, 0xFF, 0xFF, 0xFF));
                    card.BorderThickness = new Thickness(selected ? 2 : 1);

                    // Only the card's DockPanel row is searched, and only its direct children,
                    // which is where the check TextBlock is placed.
                    if (card.Child is DockPanel cardRow)
                    {
                        foreach (var child in cardRow.Children)
                        {
                            if (child is TextBlock check && check.Text == "✓ SELECTED")
                                check.Visibility = selected ? Visibility.Visible : Visibility.Collapsed;
                        }
                    }
                }
            }

            foreach (var lang in Localization.SupportedLanguages)
            {
                // Initial highlight ignores case, so a starting value of "EN" still marks the "en"
                // card as active.
                bool active = lang.Code.Equals(SelectedLanguage, StringComparison.OrdinalIgnoreCase);

                var card = new Border
                {
                    Background = active ? ActiveCard : PlumCard,
                    BorderBrush = active ? NeonCyan : new SolidColorBrush(Color.FromArgb(0x5A, 0xFF, 0xFF, 0xFF)),
                    BorderThickness = new Thickness(active ? 2 : 1),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(14, 10, 14, 10),
                    Margin = new Thickness(6),
                    MinHeight = 66,
                    Cursor = System.Windows.Input.Cursors.Hand
                };

                var row = new DockPanel { LastChildFill = true };

                var codeBadge = new Border
                {
                    Background = new SolidColorBrush(Color.FromRgb(0x3D, 0x1E, 0x4E)),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(0x78, 0x00, 0xE5, 0xFF)),
                    BorderThickness = new Thickness(1),
                    Width = 44,
                    Height = 36,
                    CornerRadius = new CornerRadius(6),
                    Margin = new Thickness(0, 0, 14, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = new TextBlock
                    {
                        Text = lang.Code.ToUpperInvariant(),
                        FontSize = 14,
                        FontWeight = FontWeights.ExtraBold,
                        Foreground = NeonCyan,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    }
                };
                // Badge docks left and the check docks right, so the name stack added last fills
                // the middle of the row.
                DockPanel.SetDock(codeBadge, Dock.Left);
                row.Children.Add(codeBadge);

                // Starts visible only on the card that matches the starting language; later clicks
                // toggle it in UpdateCardSelection.
                var check = new TextBlock
                {
                    Text = "✓ SELECTED",
                    FontSize = 11,
                    FontWeight = FontWeights.Bold,
                    Foreground = NeonCyan,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(8, 0, 0, 0),
                    Visibility = active ? Visibility.Visible : Visibility.Collapsed
                };
                DockPanel.SetDock(check, Dock.Right);
                row.Children.Add(check);

                var textStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                textStack.Children.Add(new TextBlock
                {
                    Text = lang.NativeName,
                    FontSize = 15.5,
                    FontWeight = FontWeights.Bold,
                    Foreground = Brushes.White,
                    Margin = new Thickness(0, 0, 0, 2)
                });
                textStack.Children.Add(new TextBlock
                {
                    Text = lang.EnglishName,
                    FontSize = 12,
                    Foreground = new SolidColorBrush(Color.FromRgb(0xC8, 0xAF, 0xD4))
                });
                row.Children.Add(textStack);

                card.Child = row;

                // Copies the code into a local that each card's handlers capture, so every card
                // acts on its own language.
                string langCode = lang.Code;
                card.MouseLeftButtonDown += (_, _) =>
                {
                    // Order matters: SelectedLanguage is set before restyling, and the hover
                    // handlers compare against it to leave the selected card alone.
                    SelectedLanguage = langCode;
                    UpdateCardSelection(langCode);
                    // The global language changes on click, before confirmation, so it stays
                    // changed even if the window is closed another way.
                    Localization.CurrentLanguage = langCode;
                    // Replaces the fixed English label with the translation of the "StartPad" key
                    // in the language just chosen.
                    continueBtn.Content = $"{Localization.T("StartPad")}  ▶";
                };
                // Hover tint is applied only to unselected cards so the selected card keeps its
                // ActiveCard background.
                card.MouseEnter += (_, _) =>
                {
                    if (SelectedLanguage != langCode)
                        card.Background = new SolidColorBrush(Color.FromArgb(0xF0, 0x3E, 0x1E, 0x4C));
                };
                card.MouseLeave += (_, _) =>
                {
                    // Restores the unselected background; the selected card is skipped so leaving
                    // it does not undo its highlight.
                    if (SelectedLanguage != langCode)
                        card.Background = PlumCard;
                };

                // Registering the pair lets UpdateCardSelection reach this card when any other
                // card is clicked.
                cards.Add((card, langCode));
                grid.Children.Add(card);
            }

            stack.Children.Add(grid);
            outer.Child = stack;
            // The outer bordered panel becomes the window's only content, holding header, grid and
            // footer.
            Content = outer;
        }
    }
}
