/*
 * A WPF control that edits one string, Text, as NumOfChars single-character boxes, with one
 * CharHolder item per box shown by TheItemsControl. Changing NumOfChars rebuilds the holder array.
 * Each holder reads and writes its own position in the parent's Text and pads any gap with
 * EmptyChar, which is shown as blank. Changing Text asks every holder to refresh, and clearing
 * Text moves focus back to the first box. Key and focus handlers move between the boxes and keep
 * each box's content selected, so typing overwrites it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DalnoTro.Utils;
using CalsaTra.Resources;

namespace CalsaTra.Styles.Controls
{
    /// <summary>
    /// Interakční logika pro SeparateCharsTextBox.xaml
    /// </summary>
    public partial class SeparateCharsTextBox : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Binds two-way by default and starts as an empty string, so the holders can read it
        /// before any binding sets it.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(SeparateCharsTextBox), new FrameworkPropertyMetadata("", OnTextChanged) { BindsTwoWayByDefault = true });

        /// <summary>
        /// Each change to this count replaces the whole SeparateChars array through
        /// OnNumOfCharsChanged.
        /// </summary>
        public static readonly DependencyProperty NumOfCharsProperty = DependencyProperty.Register(nameof(NumOfChars), typeof(int), typeof(SeparateCharsTextBox), new FrameworkPropertyMetadata(0, OnNumOfCharsChanged));

        /// <summary>
        /// Positions holding this character count as unfilled: TheChar shows them as "" and
        /// clearing a box writes this character back.
        /// </summary>
        public static readonly DependencyProperty EmptyCharProperty = DependencyProperty.Register(nameof(EmptyChar), typeof(char), typeof(SeparateCharsTextBox));

        private CharHolder[] _separateChars;

        public SeparateCharsTextBox()
        {
            InitializeComponent();
        }

        public string Text
        {
            // A null stored value reads as empty, so the holders can index and measure Text
            // without null checks.
            get => (string)GetValue(TextProperty) ?? string.Empty;
            set => SetValue(TextProperty, value);
        }

        public int NumOfChars
        {
            get => (int)GetValue(NumOfCharsProperty);
            set => SetValue(NumOfCharsProperty, value);
        }

        public char EmptyChar
        {
            get => (char)GetValue(EmptyCharProperty);
            set => SetValue(EmptyCharProperty, value);
        }

        public CharHolder[] SeparateChars
        {
            get => _separateChars;
            private set
            {
                // Raises PropertyChanged only when a different array instance is assigned.
                if (_separateChars != value)
                {
                    _separateChars = value;
                    OnPropertyChanged();
                }
            }
        }

        public void FocusFirstChar()
        {
            JumpToTextBoxIndex(0);
        }

        /// <summary>
        /// The container reports itself to UI automation as neither a control nor a content
        /// element.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new HiddenAutomationPeer(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void JumpToTextBoxIndex(int index)
        {
            // Indexes past the last box are clamped to NumOfChars - 1, and focus goes to the first
            // focusable element inside that item's container. Example: with 4 boxes, a request for
            // index 4 focuses box 3.
            GetFirstFocusableDescendant(TheItemsControl.ItemContainerGenerator.ContainerFromIndex(index < NumOfChars ? index : NumOfChars - 1))?.Focus();
        }

        private void TextBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Focuses the first box as soon as its TextBox loads.
            if (sender is TextBox textBox && (textBox.DataContext as CharHolder)?.CharIndex == 0)
                textBox.Focus();
        }

        private void TextBox_OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SelectAll(sender);
        }

        /// <summary>
        /// Re-selecting on every selection change keeps the caret from resting inside a box. The
        /// SelectionLength check in SelectAll stops the selection from being re-applied again and
        /// again.
        /// </summary>
        private void TextBox_OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            SelectAll(sender);
        }

        private void TextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!(sender is TextBox textBox))
                return;

            // Right moves to the next box unless this is the last one. Left moves to the previous
            // box, and so does Backspace when the box is already empty, but never from the first
            // box.
            if (!IsLast(textBox) && e.Key == Key.Right)
            {
                textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                return;
            }

            if (IsFirst(textBox))
                return;

            if (e.Key == Key.Left || (textBox.Text.Length == 0 && e.Key == Key.Back))
                textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
        }

        private bool IsLast(TextBox tb)
        {
            // A TextBox whose DataContext is not a CharHolder compares null to the index and
            // yields false.
            return (tb.DataContext as CharHolder)?.CharIndex == NumOfChars - 1;
        }

        private static bool IsFirst(TextBox tb)
        {
            return (tb.DataContext as CharHolder)?.CharIndex == 0;
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is SeparateCharsTextBox separateCharsTextBox))
                return;

            // Every holder re-reads its character, because any edit to Text can shift what each
            // position shows.
            separateCharsTextBox.SeparateChars?.Apply(c => c.OnPropertyChanged(nameof(CharHolder.TheChar)));
            if (string.IsNullOrEmpty((string)e.NewValue))
                separateCharsTextBox.JumpToTextBoxIndex(0);
        }

        private static void OnNumOfCharsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is SeparateCharsTextBox separateCharsTextBox) || !(e.NewValue is int numOfChars))
                return;

            // Holders are created with indexes 0 to numOfChars - 1, matching positions in Text.
            var separateChars = new CharHolder[numOfChars];
            for (int i = 0; i < numOfChars; i++)
                separateChars[i] = new CharHolder(i, separateCharsTextBox);

            separateCharsTextBox.SeparateChars = separateChars;
        }

        private static UIElement GetFirstFocusableDescendant(DependencyObject parent)
        {
            if (parent == null)
                return null;

            int count = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // The search is depth-first and returns the first focusable element it finds,
                // checking each child before that child's own descendants.
                if (child is UIElement element && element.Focusable)
                    return element;

                var focusable = GetFirstFocusableDescendant(child);
                if (focusable != null)
                    return focusable;
            }

            return null;
        }

        private static void SelectAll(object sender)
        {
            // Empty boxes and boxes that already have a selection are left as they are.
            if (sender is TextBox tb && tb.SelectionLength == 0 && tb.Text.Length > 0)
                tb.SelectAll();
        }

        /// <summary>
        /// Binding item for one box. It stores only its index and a reference to the parent, and it
        /// reads and writes the parent's Text directly.
        /// </summary>
        public class CharHolder : INotifyPropertyChanged
        {
            private readonly SeparateCharsTextBox _parent;

            public CharHolder(int charIndex, SeparateCharsTextBox parent)
            {
                CharIndex = charIndex;
                _parent = parent;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public int CharIndex { get; }

            public string AccessibleName
            {
                get
                {
                    // The format string receives the parent's automation name, the 1-based
                    // position and the total number of boxes, and the result is trimmed.
                    return string.Format(Texts.AccessibilityCodeCharacter, AutomationProperties.GetName(_parent), CharIndex + 1, _parent.NumOfChars).Trim();
                }
            }

            public string TheChar
            {
                get
                {
                    // Positions beyond the end of Text read as empty, just like positions holding
                    // EmptyChar.
                    if (_parent.Text.Length <= CharIndex)
                        return "";

                    var c = _parent.Text[CharIndex];
                    return c == _parent.EmptyChar ? "" : c.ToString();
                }
                set
                {
                    // The setter chooses between three ways of writing the value. Example with
                    // NumOfChars 4: Text "A" with "x" written at index 2 is appended with padding,
                    // giving "A", EmptyChar, "x". Text "ABCD" with "x" written at index 1 gives
                    // "AxCD". Text "AB" with "xy" written at index 1 gives "Axy". After writing,
                    // focus moves past the written characters, for example to box 3 in the last
                    // case.
                    value = FixValue(value);

                    if (CharIndex >= _parent.Text.Length)
                        AppendValue(value);
                    else if (CharIndex + value.Length < _parent.Text.Length)
                        ReplaceInTheMiddle(value);
                    else
                        ReplaceAtTheEnd(value);

                    // A cleared box reads back as "", so focus stays where it is.
                    if (HasValueSuccessfullyApplied(value))
                        _parent.JumpToTextBoxIndex(CharIndex + value.Length);
                }
            }

            public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            private string FixValue(string value)
            {
                if (string.IsNullOrEmpty(value))
                    return _parent.EmptyChar.ToString();

                // if resulting text is going to be longer than the maximal text length
                if (CharIndex + value.Length > _parent.NumOfChars)
                    return value.Substring(0, _parent.NumOfChars - CharIndex);

                return value;
            }

            private void AppendValue(string value)
            {
                // Fills each position between the current end of Text and this index with
                // EmptyChar, so the new value lands at its own index.
                var missingChars = new string(_parent.EmptyChar, CharIndex - _parent.Text.Length);
                _parent.Text += missingChars + value;
            }

            private void ReplaceInTheMiddle(string value)
            {
                _parent.Text = _parent.Text.Substring(0, CharIndex) + value + _parent.Text.Substring(CharIndex + value.Length);
            }

            private void ReplaceAtTheEnd(string value)
            {
                _parent.Text = _parent.Text.Substring(0, CharIndex) + value;
            }

            private bool HasValueSuccessfullyApplied(string value)
            {
                // The check passes only if this position now shows the first written character,
                // ignoring case.
                return TheChar.Length == 1 && char.ToUpper(TheChar[0]) == char.ToUpper(value[0]);
            }
        }

        private sealed class HiddenAutomationPeer : UserControlAutomationPeer
        {
            public HiddenAutomationPeer(UserControl owner) : base(owner) { }

            protected override bool IsControlElementCore() => false;

            protected override bool IsContentElementCore() => false;
        }
    }
}
