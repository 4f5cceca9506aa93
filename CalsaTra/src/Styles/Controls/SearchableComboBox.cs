/*
 * A WPF ComboBox whose dropdown holds a search box: the box's text flows through the two-way
 * SearchText property, and each change re-applies the Items filter. The filter always keeps the
 * selected item in the view, and HideSelectedItem collapses and disables that item's container
 * when it does not match the search. While the dropdown is open, OnPreviewKeyDown sends keys to
 * helpers that move focus between the search box and enabled containers, commit with Return, close
 * with Escape and leave with Tab. Virtualized containers are created on demand through the items
 * host panel, which is found in the visual tree and cached per template. The automation peers
 * report only listed items, treat null items as separators, and count set size and position over
 * listed items only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace CalsaTra.Styles.Controls
{
    public class SearchableComboBox : ComboBox
    {
        public static readonly DependencyProperty IsSearchableProperty = DependencyProperty.Register(
            nameof(IsSearchable), typeof(bool), typeof(SearchableComboBox), new PropertyMetadata(true)
        );
        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register(
            nameof(SearchText), typeof(string), typeof(SearchableComboBox),
            new FrameworkPropertyMetadata(string.Empty, OnSearchChanged) { BindsTwoWayByDefault = true }
        );
        public static readonly DependencyProperty SearchFilterProperty = DependencyProperty.Register(
            nameof(SearchFilter), typeof(Func<object, string, bool>), typeof(SearchableComboBox), new PropertyMetadata(null, OnSearchChanged)
        );
        public static readonly DependencyProperty ArrowIconSizeProperty = DependencyProperty.Register(
            nameof(ArrowIconSize), typeof(double), typeof(SearchableComboBox), new PropertyMetadata(12.0)
        );
        public static readonly DependencyProperty DropDownWidthProperty = DependencyProperty.Register(
            nameof(DropDownWidth), typeof(double), typeof(SearchableComboBox), new PropertyMetadata(double.NaN)
        );

        /// <summary>
        /// Set in OnApplyTemplate; the other two are filled lazily by ItemsHost and
        /// ItemsScrollViewer and cleared whenever the template is applied again.
        /// </summary>
        private TextBox? _searchTextBox;
        private Panel? _itemsHost;
        private ScrollViewer? _itemsScrollViewer;

        public bool IsSearchable
        {
            get => (bool)GetValue(IsSearchableProperty);
            set => SetValue(IsSearchableProperty, value);
        }
        public string SearchText
        {
            get => (string)GetValue(SearchTextProperty);
            set => SetValue(SearchTextProperty, value);
        }
        public Func<object, string, bool> SearchFilter
        {
            get => (Func<object, string, bool>)GetValue(SearchFilterProperty);
            set => SetValue(SearchFilterProperty, value);
        }
        public double ArrowIconSize
        {
            get => (double)GetValue(ArrowIconSizeProperty);
            set => SetValue(ArrowIconSizeProperty, value);
        }
        public double DropDownWidth
        {
            get => (double)GetValue(DropDownWidthProperty);
            set => SetValue(DropDownWidthProperty, value);
        }

        static SearchableComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SearchableComboBox), new FrameworkPropertyMetadata(typeof(SearchableComboBox))
            );
        }

        public SearchableComboBox()
        {
            // Clearing the text refreshes the filter, so the next opening starts with the full
            // list.
            DropDownClosed += (o, args) => SearchText = string.Empty;
            // HideSelectedItem returns early while the selected item has no container, so it runs
            // again once the generator has produced containers.
            ItemContainerGenerator.StatusChanged += (sender, e) =>
                {
                    if (ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                    {
                        HideSelectedItem();
                    }
                };
            // Installs the filter at construction, before any search text exists, so the
            // collection is filtered from the start.
            RefreshFilter();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new SearchableComboBoxAutomationPeer(this);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Every container is a SearchableComboBoxItem so that its automation peer can hide
            // unlisted items.
            return new SearchableComboBoxItem();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Unsubscribing first keeps repeated template applications from attaching the handler
            // twice. When the template has no PART_SearchTextBox, the handler is not attached at
            // all.
            DropDownOpened -= OnDropDownOpened;
            _itemsHost = null;
            _itemsScrollViewer = null;
            _searchTextBox = GetTemplateChild("PART_SearchTextBox") as TextBox;
            if (_searchTextBox == null)
            {
                return;
            }
            // PropertyChanged pushes every keystroke into SearchText, so the list filters while
            // typing rather than when the box loses focus.
            var searchTextBoxBinding = new Binding(nameof(SearchText)) { Source = this, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            BindingOperations.SetBinding(_searchTextBox, TextBox.TextProperty, searchTextBoxBinding);
            DropDownOpened += OnDropDownOpened;
        }
        private void OnDropDownOpened(object? sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => // after the popup is rendered, change focus
                {
                    // The selected item is scrolled into view before focus moves to the search
                    // box, and the first Down key enters the list from that box.
                    BringSelectedItemIntoView();
                    _searchTextBox?.Focus();
                }));
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // The helpers short-circuit, so at most one of them handles a key. Each returns false
            // for keys it does not own, and those keys, or every key while closed, go to the base
            // ComboBox.
            if (IsDropDownOpen && (Navigate(e.Key) || CommitFocusedItem(e.Key) || CloseOnEscape(e.Key) || LeaveOnTab(e.Key))) // for any involved key
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }

        private bool Navigate(Key key)
        {
            if (Items.Count == 0)
            {
                return false;
            }
            int focusedIndex = FocusedIndex();
            if (focusedIndex < 0) // the keyboard focus is not on an item, but it may be on the search box
            {
                // From the search box, only an unmodified Down enters the list. For example, with
                // no search and item 3 selected, FocusNearest(3, 1) focuses item 3 or the next
                // navigable item below it.
                return Keyboard.Modifiers == ModifierKeys.None && key == Key.Down && FocusNearest(EntryIndex(), 1);
            }
            switch (key)
            {
                case Key.Down: FocusNearest(focusedIndex + 1, 1); break;
                case Key.Up: PreviousOrSearchBox(focusedIndex); break;
                case Key.Home: FocusNearest(0, 1); break;
                case Key.End: FocusNearest(Items.Count - 1, -1); break;
                // PageSize is the viewport height truncated to an int and is never less than 1.
                case Key.PageDown: FocusNearest(focusedIndex + PageSize(), 1); break;
                case Key.PageUp: FocusNearest(focusedIndex - PageSize(), -1); break;
                default: return false;
            }
            return true;
        }
        private bool PreviousOrSearchBox(int current)
        {
            int previous = Seek(current - 1, -1);
            // Up from the first navigable item goes back to the search box. If the box is hidden
            // or refuses focus, the current item is focused again.
            return previous >= 0 ? FocusIndex(previous) : (FocusSearchBox() || FocusIndex(current));
        }

        private bool CommitFocusedItem(Key key)
        {
            if (key != Key.Return)
            {
                return false;
            }
            ComboBoxItem? item = FocusedContainer();
            if (item == null || !item.IsEnabled) // an unavailable item (e.g. a separator) can not be committed and can not dismiss the popup
            {
                // Returning false lets Return fall through to the remaining helpers and then to
                // the base handler.
                return false;
            }
            item.IsSelected = true;
            CloseDropDown();
            return true;
        }

        private bool LeaveOnTab(Key key)
        {
            if (key != Key.Tab)
            {
                return false;
            }
            // Any modifier state other than exactly Shift, such as Ctrl+Shift, counts as forward.
            bool forward = Keyboard.Modifiers != ModifierKeys.Shift;
            // The control is left only from the outer edges: Tab from an item, or Shift+Tab from
            // the search box. Other Tab presses return false and take the default route between
            // the box and the items.
            if (forward != FocusedIndex() >= 0)
            {
                return false;
            }
            CloseDropDown();
            // The traversal request is made on the combo box itself, so the next or previous
            // element is found relative to the control.
            return MoveFocus(new TraversalRequest(forward ? FocusNavigationDirection.Next : FocusNavigationDirection.Previous));
        }

        private bool CloseOnEscape(Key key)
        {
            if (key != Key.Escape)
            {
                return false;
            }
            CloseDropDown();
            return true;
        }
        private void CloseDropDown()
        {
            IsDropDownOpen = false;
            // Focus is pulled back to the combo box only when it is not already inside it, so
            // keyboard users stay on the control after closing.
            if (!IsKeyboardFocusWithin)
            {
                Focus();
            }
        }

        private bool IsNavigable(int index)
        {
            // A realized container is judged by whether it is enabled and focusable. An unrealized
            // one is judged by IsListed on its data, so a hidden selected item is skipped without
            // creating its container.
            return ItemContainerGenerator.ContainerFromIndex(index) is ComboBoxItem item ? (item.IsEnabled && item.Focusable) : IsListed(Items[index]);
        }

        private int Seek(int start, int step) // hidden items never take part in either position counting or navigation
        {
            // Returns -1 once the walk passes either end, for example Seek(2, -1) when items 2, 1
            // and 0 are all unusable.
            for (int index = start; (index >= 0) && (index < Items.Count); index += step)
            {
                if (IsNavigable(index))
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// IndexOf searches the filtered view; the result is -1 when nothing is selected.
        /// </summary>
        private int SelectedItemIndex => SelectedItem != null ? Items.IndexOf(SelectedItem) : -1;
        private int EntryIndex()
        {
            // While a search is active the selected item may be collapsed, so entry starts from
            // the top.
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                return 0;
            }
            int selected = SelectedItemIndex;
            if (selected >= 0)
            {
                return selected;
            }
            return 0;
        }

        private ComboBoxItem? FocusedContainer()
        {
            // ContainerFromElement maps an element nested inside an item to its container; focus
            // outside the items, such as on the search box, yields null.
            return (Keyboard.FocusedElement as DependencyObject) is { } focused ? (ContainerFromElement(focused) as ComboBoxItem) : null;
        }
        private int FocusedIndex()
        {
            ComboBoxItem? item = FocusedContainer();
            return item != null ? ItemContainerGenerator.IndexFromContainer(item) : -1;
        }

        private bool FocusNearest(int target, int step)
        {
            // Example: with 10 items, focus on 8 and a page size of 5, the target 13 is clamped to
            // 9. If Seek(9, 1) fails, Seek(9, -1) walks back to the nearest navigable item.
            int locus = Math.Max(0, Math.Min(target, Items.Count - 1));// clamp past the first or last item
            int found = Seek(locus, step);
            if (found < 0)
            {
                found = Seek(locus, -step); // at the last position, retreat to the closest item back
            }
            return found >= 0 && FocusIndex(found);
        }

        private bool FocusIndex(int index)
        {
            ComboBoxItem? item = BringIndexIntoView(index);
            // Focus can refuse, so the result reports whether focus actually moved.
            return item != null && item.Focus();
        }
        private ComboBoxItem? BringIndexIntoView(int index)
        {
            ComboBoxItem? item = Realize(index);
            // Disabled containers include the collapsed selected item and unavailable entries, so
            // they are never scrolled to or focused.
            if (item == null || !item.IsEnabled)
            {
                return null;
            }
            item.BringIntoView();
            return item;
        }
        private ComboBoxItem? Realize(int index) // VirtualizingStackPanel never materializes an item it is not handed, so hand it
        {
            if (ItemContainerGenerator.ContainerFromIndex(index) is ComboBoxItem realized)
            {
                return realized;
            }
            if (ItemsHost is VirtualizingStackPanel virtualizing)
            {
                // The public method makes the panel generate the container, and UpdateLayout
                // forces that now so the lookup on the next line can find it.
                virtualizing.BringIndexIntoViewPublic(index);
                virtualizing.UpdateLayout();
            }
            return ItemContainerGenerator.ContainerFromIndex(index) as ComboBoxItem;
        }

        private bool FocusSearchBox()
        {
            // Only a visible search box may take focus; otherwise the caller keeps focus on an
            // item.
            return (_searchTextBox is { IsVisible: true } box) && box.Focus();
        }
        private int PageSize()
        {
            // When no scroll viewer is found, the height is taken as 0, so paging moves one item.
            return Math.Max(1, (int)(ItemsScrollViewer?.ViewportHeight ?? 0));
        }
        private void BringSelectedItemIntoView()
        {
            int index = SelectedItemIndex;
            if (index >= 0)
            {
                BringIndexIntoView(index);
            }
        }

        private void RefreshFilter()
        {
            // Assigning Filter on each change makes the view evaluate every item against the
            // current search text.
            Items.Filter = KeepInView;
            HideSelectedItem();
            ItemsScrollViewer?.ScrollToTop(); // the position captured for a larger filter may be past the end of the smaller one
        }
        private bool KeepInView(object o)
        {
            // The selected item stays in the view whatever the search; whether it is shown is
            // decided by HideSelectedItem.
            return Equals(o, SelectedItem) || Matches(o);
        }
        internal bool IsListed(object? item)
        {
            // Items other than the selected one need no Matches check here, because the Items
            // filter has already removed those that do not match. Null items are never listed.
            return item != null && (!Equals(item, SelectedItem) || Matches(item));
        }
        internal static bool IsListed(DependencyObject owner, object? item)
        {
            // Under any other owner, every non-null item counts as listed.
            return owner is SearchableComboBox combo ? combo.IsListed(item) : (item != null);
        }
        private bool Matches(object o)
        {
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                return true;
            }
            if (SearchFilter != null)
            {
                return SearchFilter(o, SearchText);
            }
            // The comparison ignores case and diacritics, so the search "cafe" matches the item
            // text "Café". A null item is compared as an empty string.
            return CultureInfo.CurrentCulture.CompareInfo.IndexOf(o?.ToString() ?? "", SearchText, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0;
        }

        private void HideSelectedItem()
        {
            if (SelectedItem == null || ItemContainerGenerator.ContainerFromItem(SelectedItem) is not FrameworkElement selectedItem)
            {
                return;
            }
            bool hasValue = Matches(SelectedItem);
            // A height of 0 collapses the container without removing it from the view, and NaN
            // restores automatic height. Disabling it keeps navigation, Return and scrolling from
            // landing on it.
            selectedItem.Height = hasValue ? double.NaN : 0;
            selectedItem.IsEnabled = hasValue;
        }

        private static void OnSearchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SearchableComboBox)d).RefreshFilter();
        }

        /// <summary>
        /// A null result is not cached, so the search runs again on the next access, for instance
        /// once the popup's content exists.
        /// </summary>
        private Panel? ItemsHost => _itemsHost ?? (_itemsHost = FindItemsHost(this));
        private ScrollViewer? ItemsScrollViewer => _itemsScrollViewer ?? (_itemsScrollViewer = FindParentScrollViewer(ItemsHost));
        private static Panel? FindItemsHost(DependencyObject o)
        {
            if (o is Panel panel && panel.IsItemsHost)
            {
                return panel;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                Panel? foundPanel = FindItemsHost(VisualTreeHelper.GetChild(o, i));
                if (foundPanel != null)
                {
                    return foundPanel;
                }
            }
            // A Popup's content is not one of its visual children, so the search descends into
            // popup.Child explicitly after the visual children.
            return (o is Popup popup && popup.Child != null) ? FindItemsHost(popup.Child) : null;
        }
        private static ScrollViewer? FindParentScrollViewer(DependencyObject? o)
        {
            while (o != null)
            {
                // The walk starts at the parent, so the element passed in is never returned
                // itself.
                o = VisualTreeHelper.GetParent(o);
                if (o is ScrollViewer scrollViewer)
                {
                    return scrollViewer;
                }
            }
            return null;
        }
    }
    /// <summary>
    /// A combo box container whose only change is creating the filtering automation peer.
    /// </summary>
    public sealed class SearchableComboBoxItem : ComboBoxItem
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new SearchableComboBoxItemContainerAutomationPeer(this);
        }
    }

    /// <summary>
    /// A container peer that reports null content as a separator, and makes unlisted items neither
    /// control nor content elements with no children.
    /// </summary>
    internal sealed class SearchableComboBoxItemContainerAutomationPeer : ListBoxItemWrapperAutomationPeer
    {
        public SearchableComboBoxItemContainerAutomationPeer(ComboBoxItem owner) : base(owner) { }

        private object? Item => ((ContentControl)Owner).Content;
        private bool IsSeparator => Item == null;
        private bool IsListed => SearchableComboBox.IsListed(ItemsControl.ItemsControlFromItemContainer(Owner), Item);

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return IsSeparator ? AutomationControlType.Separator : base.GetAutomationControlTypeCore();
        }
        protected override bool IsControlElementCore() => IsListed && base.IsControlElementCore();
        protected override bool IsContentElementCore() => IsListed && base.IsContentElementCore();
        protected override List<AutomationPeer>? GetChildrenCore() => IsListed ? base.GetChildrenCore() : null;

        protected override string GetClassNameCore()
        {
            return IsSeparator ? "Separator" : base.GetClassNameCore();
        }
    }

    internal sealed class SearchableComboBoxAutomationPeer : ComboBoxAutomationPeer
    {
        public SearchableComboBoxAutomationPeer(ComboBox owner) : base(owner) { }
        protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
            // Null items become separator peers; all others get the peer that counts only listed
            // items.
            return item != null ? new SearchableComboBoxItemAutomationPeer(item, this) : new SeparatorItemAutomationPeer(item, this);
        }

        protected override List<AutomationPeer>? GetChildrenCore()
        {
            // Item peers whose data is not listed are dropped; peers of other kinds are kept.
            return base.GetChildrenCore()?.FindAll(peer => peer is not ItemAutomationPeer itemPeer || SearchableComboBox.IsListed(Owner, itemPeer.Item));
        }
    }

    internal sealed class SeparatorItemAutomationPeer : ListBoxItemAutomationPeer
    {
        public SeparatorItemAutomationPeer(object item, SelectorAutomationPeer selectorAutomationPeer) : base(item, selectorAutomationPeer) { }

        protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Separator;
        /// <summary>
        /// Separators are left out of both the control view and the content view.
        /// </summary>
        protected override bool IsControlElementCore() => false;
        protected override bool IsContentElementCore() => false;
        protected override string GetClassNameCore() => "Separator";
    }

    internal sealed class SearchableComboBoxItemAutomationPeer : ListBoxItemAutomationPeer
    {
        public SearchableComboBoxItemAutomationPeer(object item, SelectorAutomationPeer selectorAutomationPeer) : base(item, selectorAutomationPeer) { }

        protected override int GetSizeOfSetCore()
        {
            int count = CountListed(null);
            // A count of 0 falls back to the base size.
            return count > 0 ? count : base.GetSizeOfSetCore();
        }
        protected override int GetPositionInSetCore()
        {
            // The position is 1-based: the number of listed items up to and including this one.
            // With A listed, B hidden as the selected item and C listed, C is at position 2.
            int position = CountListed(Item);
            return position >= 0 ? position : base.GetPositionInSetCore();
        }

        private int CountListed(object? stopAt)
        {
            int listed = 0;
            foreach (object? item in GetItems())
            {
                if (IsListed(item))
                {
                    listed++;
                }
                // The item is matched by reference identity, not Equals. If it is never reached,
                // the method returns -1 and the base position is used.
                if ((stopAt != null) && ReferenceEquals(item, stopAt))
                {
                    return listed;
                }
            }
            return stopAt == null ? listed : -1;
        }

        private bool IsListed(object? item)
        {
            return SearchableComboBox.IsListed(((UIElementAutomationPeer?)ItemsControlAutomationPeer)?.Owner, item);
        }
        private IEnumerable GetItems()
        {
            // Without an ItemsControl owner, the sequence is empty, so size and position fall back
            // to the base results.
            return ((UIElementAutomationPeer?)ItemsControlAutomationPeer)?.Owner is ItemsControl owner ? owner.Items : Array.Empty<object>();
        }
    }
}
