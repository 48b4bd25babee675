/*
 * Lets a test harness read the state of WPF controls and drive them (click, select, type, scroll,
 * hover) by looking each control up in the visual trees of the application's visible windows. The
 * public methods take an identifier and an integration type, pick a private helper by type, and
 * turn both "not found" and thrown exceptions into Result codes instead of letting errors escape.
 * Every helper goes through FindItemByName, FindItemBy or FindItemByContent, which walk each
 * window with FindVisualChildren and match on Tag, Name or TextBlock text. Calls must run on the
 * UI thread, because reading dependency properties from another thread throws, and the catch
 * blocks would then report only an error code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Tobii.EyeTracking.Integration.Framework.IntegrationId;
using Tobii.EyeTracking.Integration.Framework.IntegrationId.Extensions;
using Tobii.Interaction.Model;
using CheckBox = System.Windows.Controls.CheckBox;
using RadioButton = System.Windows.Controls.RadioButton;
using TextBox = System.Windows.Controls.TextBox;

namespace Tobii.EyeTracking.Integration.Framework.Wpf
{
    public static class WpfTestModuleUtils
    {
        /// <summary>
        /// Reports only Button state, with the caller choosing whether the lookup matches Tag,
        /// Name, TextBlock text or all of them; every other type gives NotAvailable and leaves
        /// state empty.
        /// </summary>
        public static Result GetItemStateFindBy(string integrationId,IntegrationId.IntegrationType type,out string state, FindBy findBy)
        {
            // State is assigned before the try so the out parameter is always set, even when a
            // lookup throws and ItemStateError is returned.
            state = string.Empty;
            try
            {
                switch (type)
                {
                    case IntegrationType.Unknown:
                        return Result.NotAvailable;
                    case IntegrationType.Button:
                        state = GetButtonStateFindBy(integrationId.GetIntegrationId(), findBy);
                        return Result.Success;
                    default:
                        return Result.NotAvailable;
                }
            }
            catch
            {
                return Result.ItemStateError;
            }
        }

        /// <summary>
        /// Maps each supported type to its state helper, which returns one of the state constants;
        /// Unknown and unlisted types give NotAvailable, and any exception gives ItemStateError
        /// with state still empty.
        /// </summary>
        public static Result GetItemState(string integrationId, IntegrationId.IntegrationType type, out string state)
        {
            state = string.Empty;
            try
            {
                switch (type)
                {
                    case IntegrationType.Unknown:
                        return Result.NotAvailable;
                    case IntegrationType.Window:
                        state = GetWindowState(integrationId.GetIntegrationId());
                        return Result.Success;
                    case IntegrationType.Button:
                        state = GetButtonState(integrationId.GetIntegrationId());
                        return Result.Success;
                    case IntegrationType.ToggleButton:
                        state = GetToggleButtonState(integrationId.GetIntegrationId());
                        return Result.Success;
                    case IntegrationType.TabItem:
                        state = GetTabItemState(integrationId.GetIntegrationId());
                        return Result.Success;
                    case IntegrationType.RadioButton:
                        state = GetRadioButtonState(integrationId.GetIntegrationId());
                        return Result.Success;
                    case IntegrationType.TextBox:
                        state = GetTextBoxState(integrationId.GetIntegrationId());
                        return Result.Success;
                    case IntegrationType.CheckBox:
                        state = GetCheckBoxState(integrationId.GetIntegrationId());
                        return Result.Success;
                    default:
                        return Result.NotAvailable;
                }
            }
            catch
            {
                return Result.ItemStateError;
            }
        }

        /// <summary>
        /// A failed lookup inside a helper gives NotAvailable, an unsupported type gives Error, and
        /// only a thrown exception gives ClickItemError.
        /// </summary>
        public static Result ClickItem(string integrationId, IntegrationId.IntegrationType type)
        {
            try
            {
                switch (type)
                {
                    case IntegrationType.Button:
                        // The Button case looks up any ButtonBase, so T has no IsChecked property
                        // here and ClickButton does no check-state correction, even when the
                        // control it finds is a toggle.
                        return ClickButton<ButtonBase>(integrationId.GetIntegrationId());
                    case IntegrationType.RadioButton:
                        return ClickButton<RadioButton>(integrationId.GetIntegrationId());
                    case IntegrationType.ToggleButton:
                        return ClickToggleButton(integrationId.GetIntegrationId());
                    case IntegrationType.TabItem:
                        return SelectTabItem(integrationId.GetIntegrationId());
                    case IntegrationType.Unknown:
                    default:
                        return Result.Error;
                }
            }
            catch
            {
                return Result.ClickItemError;
            }
        }

       /// <summary>
       /// Only TextBlock is supported, and the identifier is passed on as given rather than through
       /// GetIntegrationId, because MatchText uses it as a regular expression pattern.
       /// </summary>
       public static Result MatchItemText(string integrationId, IntegrationId.IntegrationType type)
        {
            try
            {
                switch (type)
                {
                   case IntegrationType.TextBlock:
                        return MatchText(integrationId);
                    default:
                        return Result.Error;
                }
            }
            catch
            {
                return Result.MatchTextError;
            }
        }

        /// <summary>
        /// Button, ToggleButton and RadioButton all search by ButtonBase, so a hidden or disabled
        /// control still receives the event as long as it is found; exceptions are reported as
        /// ItemStateError.
        /// </summary>
        public static Result MouseEnterEvent(string integrationId, IntegrationId.IntegrationType type)
        {
            try
            {
                switch (type)
                {
                    case IntegrationType.Unknown:
                    case IntegrationType.Window:
                    case IntegrationType.TabItem:
                        return Result.NotAvailable;
                    case IntegrationType.Button:
                    case IntegrationType.ToggleButton:
                    case IntegrationType.RadioButton:
                        return MouseEnterItem<ButtonBase>(integrationId.GetIntegrationId());
                    default:
                        return Result.NotAvailable;
                }
            }
            catch
            {
                return Result.ItemStateError;
            }
        }

        /// <summary>
        /// The identifier is passed on as given; for a ScrollViewer the value must parse as an
        /// integer, so "120" scrolls to vertical offset 120, while "abc" throws in int.Parse and
        /// returns SetItemTextError.
        /// </summary>
        public static Result SetItemValue(string integrationId, IntegrationId.IntegrationType type, string value)
        {
            try
            {
                switch (type)
                {
                    case IntegrationType.TextBox:
                        return SetText(integrationId, value);
                    case IntegrationType.ScrollViewer:
                        return SetScrollViewerValue(integrationId, int.Parse(value));
                    default:
                        return Result.Error;
                }
            }
            catch
            {
                return Result.SetItemTextError;
            }
        }
        /// <summary>
        /// A control that is missing or not visible counts as NotAvailable before its enabled flag
        /// is looked at, so a hidden disabled button reads as NotAvailable, not Disabled.
        /// </summary>
        private static string GetButtonState(string id)
        {
            var item = FindItemByName<ButtonBase>(id);
            if (item == null || item.IsVisible == false)
            {
                return ButtonState.NotAvailable;
            }
            if (!item.IsEnabled)
            {
                return ButtonState.Disabled;
            }
            return ButtonState.Enabled;
        }

        /// <summary>
        /// Same checks as GetButtonState, but the lookup honours the FindBy mode instead of the
        /// fixed Tag, Name, text order.
        /// </summary>
        private static string GetButtonStateFindBy(string id, FindBy findBy)
        {
            var item = FindItemBy<ButtonBase>(id, findBy);
            if (item == null || item.IsVisible == false)
            {
                return ButtonState.NotAvailable;
            }
            if (!item.IsEnabled)
            {
                return ButtonState.Disabled;
            }
            return ButtonState.Enabled;
        }
        /// <summary>
        /// Searching by TextBoxBase accepts any text box derived from it, not only TextBox.
        /// </summary>
        private static string GetTextBoxState(string id)
        {
            var item = FindItemByName<TextBoxBase>(id);
            if (item == null || item.IsVisible == false)
            {
                return TextBoxState.NotAvailable;
            }
            if (!item.IsEnabled)
            {
                return TextBoxState.Disabled;
            }
            return TextBoxState.Enabled;
        }

        /// <summary>
        /// A null IsChecked, the indeterminate state of a three-state toggle, returns Unknown
        /// before the casts below, which would throw on null.
        /// </summary>
        private static string GetToggleButtonState(string id)
        {
            var item = FindItemByName<ToggleButton>(id);
            if (item == null || item.IsVisible == false)
            {
                return ToggleButtonState.NotAvailable;
            }
            if (item.IsChecked == null)
            {
                return ToggleButtonState.Unknown;
            }
            // The non-short-circuit & is harmless here because both operands are plain bools; for
            // example, enabled and unchecked fails this test and passes the next.
            if (item.IsEnabled & (bool) item.IsChecked)
            {
                return ToggleButtonState.CheckedEnabled;
            }
            if (item.IsEnabled & !(bool) item.IsChecked)
            {
                return ToggleButtonState.UnCheckedEnabled;
            }
            if (!item.IsEnabled & (bool) item.IsChecked)
            {
                return ToggleButtonState.CheckedDisabled;
            }
            // Reached only when the control is disabled and unchecked, since the three branches
            // above cover the other combinations.
            return ToggleButtonState.UnCheckedDisabled;
        }

        /// <summary>
        /// Same decision order as GetToggleButtonState: NotAvailable, then Unknown for a null
        /// IsChecked, then the enabled/checked combinations.
        /// </summary>
        private static string GetCheckBoxState(string id)
        {
            var item = FindItemByName<CheckBox>(id);
            if (item == null || item.IsVisible == false)
            {
                return CheckBoxState.NotAvailable;
            }
            if (item.IsChecked == null)
            {
                return CheckBoxState.Unknown;
            }
            if (item.IsEnabled & (bool)item.IsChecked)
            {
                return CheckBoxState.CheckedEnabled;
            }
            if (item.IsEnabled & !(bool)item.IsChecked)
            {
                return CheckBoxState.UnCheckedEnabled;
            }
            if (!item.IsEnabled & (bool)item.IsChecked)
            {
                return CheckBoxState.CheckedDisabled;
            }
            return CheckBoxState.UnCheckedDisabled;
        }
        /// <summary>
        /// Same decision order as the toggle and check box helpers, reported with the combined
        /// button state constants.
        /// </summary>
        private static string GetRadioButtonState(string id)
        {
            var item = FindItemByName<RadioButton>(id);
            if (item == null || item.IsVisible == false)
            {
                return IntegrationId.CombineButtonState.NotAvailable;
            }
            if (item.IsChecked == null)
            {
                return IntegrationId.CombineButtonState.Unknown;
            }
            if (item.IsEnabled & (bool)item.IsChecked)
            {
                return IntegrationId.CombineButtonState.CheckedEnabled;
            }
            if (item.IsEnabled & !(bool)item.IsChecked)
            {
                return IntegrationId.CombineButtonState.UnCheckedEnabled;
            }
            if (!item.IsEnabled & (bool)item.IsChecked)
            {
                return IntegrationId.CombineButtonState.CheckedDisabled;
            }
            return IntegrationId.CombineButtonState.UnCheckedDisabled;
        }
        /// <summary>
        /// A visible tab reports only its selection; its enabled flag is not checked here.
        /// </summary>
        private static string GetTabItemState(string id)
        {
            var item = FindItemByName<TabItem>(id);
            if (item == null || item.IsVisible == false)
            {
                return TabItemState.NotAvailable;
            }
            if (!item.IsSelected)
            {
                return TabItemState.NotSelected;
            }
            return TabItemState.Selected;
        }

        /// <summary>
        /// Looks at every window of the application, visible or not, and reads visibility only
        /// after one is found.
        /// </summary>
        private static string GetWindowState(string id)
        {
            var windows = Application.Current.Windows.Cast<Window>().ToList();
            // Name is tried across all windows before Tag, so a window whose Name equals the id
            // wins over an earlier window whose Tag matches.
            var currentWindow = windows.FirstOrDefault(x => x.Name == id) ??
                              windows.FirstOrDefault(x => x.Tag as string == id);
            if (currentWindow == null)
            {
                return IntegrationId.WindowState.NotAvailable;
            }
            if (currentWindow.IsVisible == false)
            {
                return IntegrationId.WindowState.NotAvailable;
            }
            return IntegrationId.WindowState.Visible;
        }

        /// <summary>
        /// Fires the control's protected OnClick through reflection, which raises Click and runs
        /// any attached command, but only when the button is found, visible and enabled.
        /// </summary>
        private static Result ClickButton(string itemName)
        {
            var item = FindItemByName<ButtonBase>(itemName);
            if (!IsItemAvailableAndEnabled(item))
            {
                return Result.NotAvailable;
            }
            typeof(ButtonBase).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(item, new object[0]);
            return Result.Success;
        }

        /// <summary>
        /// T selects the type to search for and decides through reflection whether check state is
        /// tracked; dynamic lets IsChecked be read and written without a cast to a concrete type.
        /// </summary>
        private static Result ClickButton<T>(string itemName) where T : ButtonBase
        {
            bool isButtonChecked = false;
            dynamic item = FindItemByName<T>(itemName);
            if (!IsItemAvailableAndEnabled(item))
            {
                return Result.NotAvailable;
            }
            // The state before the click is recorded so the code can tell afterwards whether
            // OnClick actually toggled the control.
            if (typeof(T).GetProperty("IsChecked") != null && item.IsChecked == true)
            {
                isButtonChecked = true;
            }
            // Invoke dispatches virtually, so a subclass override of OnClick runs, just as it
            // would for a real click.
            typeof(T).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(item, new object[0]);

            if (typeof(T).GetProperty("IsChecked") != null)
            {
                // If the click left the state unchanged, it is flipped by hand: an unchecked
                // button becomes checked, and a checked one becomes unchecked unless it is a
                // RadioButton, which keeps its checked state as a real click would.
                if (item.IsChecked == isButtonChecked && isButtonChecked && !(item is RadioButton))
                {
                    item.IsChecked = false;
                }
                else if (item.IsChecked == isButtonChecked && !isButtonChecked)
                {
                    item.IsChecked = true;
                }
            }
            return Result.Success;
        }

        /// <summary>
        /// Same click-then-correct steps as ClickButton, but typed to ToggleButton so IsChecked is
        /// always present and a checked toggle is always unchecked.
        /// </summary>
        private static Result ClickToggleButton(string itemName)
        {
            bool isButtonChecked = false;

            var item = FindItemByName<ToggleButton>(itemName);
            if (!IsItemAvailableAndEnabled(item))
            {
                return Result.NotAvailable;
            }
            if (item.IsChecked == true)
            {
                isButtonChecked = true;
            }
            // When OnClick already toggled the control, the two checks below fail and the state is
            // left alone; for example, checked before and unchecked after needs no correction.
            typeof(ToggleButton).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(item, new object[0]);

            if (item.IsChecked == isButtonChecked && isButtonChecked)
            {
                item.IsChecked = false;
            }
            else if (item.IsChecked == isButtonChecked && !isButtonChecked)
            {
                item.IsChecked = true;
            }

            return Result.Success;
        }

      /// <summary>
      /// No visibility or enabled check is made; any control that is found gets the event.
      /// </summary>
      private static Result MouseEnterItem<T>(string id) where T:UIElement
        {
            var item = FindItemByName<T>(id);
            if (item == null)
            {
                return Result.NotAvailable;
            }
            RaiseMouseEnterEvent(item);
            return Result.Success;

        }

        /// <summary>
        /// Selects the tab by setting IsSelected directly, which updates the TabControl's selection
        /// without a mouse event.
        /// </summary>
        private static Result SelectTabItem(string item)
        {
           var tabItem = FindItemByName<TabItem>(item);
            if (!IsItemAvailableAndEnabled(tabItem))
            {
                return Result.NotAvailable;
            }
            tabItem.IsSelected = true;
            return Result.Success;
        }
        /// <summary>
        /// Success means at least one visible TextBlock matched the pattern in some visible window;
        /// nothing is changed.
        /// </summary>
        private static Result MatchText(string text)
        {

            var item = FindItemByContent(text);
            if (item == null)
            {
                return Result.NotAvailable;
            }
            return Result.Success;

        }
        /// <summary>
        /// The text is assigned through the Text property, which replaces the whole content, so
        /// earlier text does not survive.
        /// </summary>
        private static Result SetText(string itemName, string text)
        {

            var item = FindItemByName<TextBox>(itemName);
            if (!IsItemAvailableAndEnabled(item))
            {
                return Result.NotAvailable;
            }
            typeof(TextBox).GetMethod("Clear", BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(item, new object[0]);
            typeof(TextBox).GetMethod("Text", BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(item, new object[]{text});
            item.Text = text;
            return Result.Success;

        }

        /// <summary>
        /// The position is used as a vertical offset in device-independent units; WPF clamps
        /// offsets outside the scrollable range.
        /// </summary>
        private static Result SetScrollViewerValue(string itemName, int position)
        {
            var item = FindItemByName<ScrollViewer>(itemName);
            if (!IsItemAvailableAndEnabled(item))
            {
                return Result.NotAvailable;
            }
            typeof(ScrollViewer).GetMethod("ScrollToVerticalOffset", BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(item, new object[]{position});
            item.ScrollToVerticalOffset(position);
            return Result.Success;

        }

        /// <summary>
        /// Null is handled first, so the helpers can pass a failed lookup straight in and get false
        /// back.
        /// </summary>
        private static bool IsItemAvailableAndEnabled(UIElement item)
        {
            return item != null && item.IsVisible && item.IsEnabled;

        }

        /// <summary>
        /// Priority depends on findBy: Tag, Name and Text return their first hit at once, while All
        /// returns a Tag match at once and otherwise prefers a Name match over a text match.
        /// </summary>
        private static T FindItemBy<T>(string itemName, FindBy findBy) where T : DependencyObject
        {
            try
            {
                T currentType = null;
                T tem = null;
                foreach (Window window in Application.Current.Windows)
                {

                    if (window.IsVisible)
                    {
                        var descendants = FindVisualChildren<T>(window).ToList();
                        // A Tag counts only when it holds a string equal to the id; other Tag
                        // objects never match.
                        if (findBy.Equals(FindBy.Tag) || findBy.Equals(FindBy.All))
                        {
                            var tag = descendants.FirstOrDefault(b => (b as FrameworkElement)?.Tag as string == itemName);
                            if (tag != null)
                            {
                                return tag;
                            }
                        }
                        if (findBy.Equals(FindBy.Name) || findBy.Equals(FindBy.All))
                        {
                            var name = descendants.FirstOrDefault(b => (b as FrameworkElement)?.Name == itemName);
                            if (name != null)
                            {
                                if (findBy.Equals(FindBy.Name))
                                {
                                    return name;
                                }
                                // In All mode a name hit is kept and the rest of this window is
                                // skipped, so a later window's name hit replaces it and text is
                                // not searched in this window.
                                currentType = name;
                                continue;
                            }
                        }
                        if (findBy.Equals(FindBy.Text) || findBy.Equals(FindBy.All))
                        {
                            // Matches the first control of type T whose visual subtree holds a
                            // TextBlock with exactly this text; because the walk lists parents
                            // first, an outer matching control wins over one nested inside it.
                            var text = descendants.FirstOrDefault(b => FindVisualChildren<TextBlock>(b).FirstOrDefault(t => t.Text == itemName) != null);
                            if (text != null)
                            {
                                if (findBy.Equals(FindBy.Text))
                                {
                                    return text;
                                }
                                tem = text;
                            }
                        }
                    }
                }
                // Any exception, including a cross-thread access, ends in the catch and gives
                // null, which callers report as NotAvailable.
                return currentType ?? tem;

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Fixed priority: a Tag match in any visible window returns at once, otherwise the last
        /// window with a Name match wins, otherwise the last text match, searched only in windows
        /// with no Name match.
        /// </summary>
        private static T FindItemByName<T>(string itemName) where T : DependencyObject
        {
            try
            {
                T currentType = null;
                T tem = null;
                foreach (Window window in Application.Current.Windows)
                {
                    
                    if (window.IsVisible)
                    {
                        // The descendants are collected once so the three searches below reuse one
                        // walk of this window's tree.
                        var descendants = FindVisualChildren<T>(window).ToList(); 
                        var tag = descendants.FirstOrDefault(b =>(b as FrameworkElement)?.Tag as string == itemName);
                        if (tag != null)
                        {
                            return tag;
                        }
                        var name = descendants.FirstOrDefault(b => (b as FrameworkElement)?.Name == itemName);
                        if (name != null)
                        {
                            // Overwritten on every window that has a name match, so with two
                            // windows both holding the name, the later window's control is
                            // returned.
                            currentType = name;
                        }
                        else
                        {
                            var text = descendants.FirstOrDefault(b => FindVisualChildren<TextBlock>(b).FirstOrDefault(t => t.Text == itemName)!=null);
                            if (text != null)
                            {
                               tem = text;
                            }
                        }
                    }
                }
                // A Name match from any window wins over a text match, whichever window each came
                // from.
                return currentType ?? tem;
               
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Checks only the top-level Runs and uses a literal, case-sensitive substring test, so
        /// text inside a Span or other nested inline is not seen.
        /// </summary>
        private static bool MatchTextInTextBlockInline(TextBlock block, string text)
        {
            try
            {
                foreach (var inline in block.Inlines)
                {
                    var run = inline as Run;
                    if (run != null && run.Text.Contains(text))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// Returns the first visible TextBlock in the first visible window whose text matches;
        /// windows are searched in application order.
        /// </summary>
        private static TextBlock FindItemByContent(string text)
        {
            try
            {
                TextBlock currentType = null;
                foreach (Window window in Application.Current.Windows)
                {

                    if (window.IsVisible)
                    {
                        var children = FindVisualChildren<TextBlock>(window).ToList();
                        // An invalid pattern throws here, which the catch turns into null and
                        // MatchText into NotAvailable; since the text is a pattern, "Save.*"
                        // matches "Save file".
                        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(text);
                        currentType = children.FirstOrDefault(t =>
                        {
                            var m = regex.Match(t.Text);
                            // Either test may match: the regex on the whole Text, or a literal
                            // substring in one Run, so inline content is found even when the regex
                            // fails.
                            if (m.Success || MatchTextInTextBlockInline(t, text))
                            {
                                if (t.IsVisible)
                                {
                                    return true;
                                }
                            }

                            return false;
                        });
                        if (currentType != null)
                        {
                            return currentType;
                        }
                    }
                   
                }
                return currentType;
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Lazy depth-first walk that yields each matching node before its own descendants and
        /// never yields depObj itself; a null root yields nothing.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T:DependencyObject
        {
            if (depObj != null)
            {
                // Children are re-counted on every pass, so the walk reflects the tree as it is
                // while being enumerated.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    var child = VisualTreeHelper.GetChild(depObj, i);
                    if (child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Builds mouse arguments with a zero timestamp and raises MouseEnter on the element; as a
        /// direct routed event it reaches only that element's handlers, and no real pointer moves.
        /// </summary>
        private static void RaiseMouseEnterEvent(UIElement item)
        {
            var arguments = new MouseEventArgs(Mouse.PrimaryDevice, 0)
            {
                RoutedEvent = Mouse.MouseEnterEvent
            };
            item.RaiseEvent(arguments);
        }
    }
}
