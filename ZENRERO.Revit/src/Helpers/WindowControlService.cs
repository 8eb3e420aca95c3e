/*
 * Static WPF helpers for an editable ComboBox and for key filtering. Two methods reach the inner
 * TextBox through the template part PART_EditableTextBox to set its text, caret and alignment, and
 * they leave that TextBox alone when the part is not found. IsModifierOrSpecialKey classifies a
 * Key as non-printing, so typing handlers can ignore it.
 */
using System;
using System.Windows.Controls;
using Windows = System.Windows;

namespace ZENRERO.Revit.Helpers
{
    public static class WindowControlService
    {

        /// <summary>
        /// Restore text after innput
        /// </summary>
        /// <param name="cb"></param>
        /// <param name="inputText"></param>
        public static void RestoreComboBoxTextAndSelection(ComboBox cb, string inputText)
        {
            cb.Text = inputText;                 // Пишем вручную
            cb.IsDropDownOpen = true;            // Оставляем список открытым

            // Чтобы курсор оставался в конце и список не перехватывал ввод:
            if (cb.Template.FindName("PART_EditableTextBox", cb) is TextBox tb)
            {
                // For the input "abc" the caret lands at index 3 with nothing selected, so the
                // next keystroke appends to the text.
                tb.SelectionStart = inputText.Length;  // курсор в конец
                tb.SelectionLength = 0;
            }
        }

        /// <summary>
        /// Align text
        /// </summary>
        /// <param name="cb"></param>
        public static void AlignTextToLeft(ComboBox cb)
        {
            Logger.LogDebug($"WindowControlService.AlignTextToLeft");

            // A null cb makes the whole chain null, which fails the pattern match, so nothing
            // happens.
            if (cb?.Template.FindName("PART_EditableTextBox", cb) is TextBox tb)
            {
                tb.TextAlignment = System.Windows.TextAlignment.Left;
                // Hiding the scrollbar and scrolling home keep the start of long text in view.
                tb.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
                tb.ScrollToHome();
            }
        }

        /// <summary>
        /// Return True if typed key is not printable symbol
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static Boolean IsModifierOrSpecialKey(Windows.Input.Key key)
        {
            // Starts false, and each check below can only set it to true, so the order of the
            // checks does not matter; keys that match none, such as letters, digits, Space, Back
            // or Delete, return false.
            bool ret = false;

            switch (key)
            {
                case Windows.Input.Key.LeftCtrl:
                case Windows.Input.Key.RightCtrl:
                case Windows.Input.Key.LeftShift:
                case Windows.Input.Key.RightShift:
                case Windows.Input.Key.LeftAlt:
                case Windows.Input.Key.RightAlt:
                case Windows.Input.Key.LWin:    // Windows Key with letter
                case Windows.Input.Key.RWin:    // Windows Key with letter
                // Key.System is what WPF reports for keys pressed while Alt is held.
                case Windows.Input.Key.System:
                    ret=true; break;                
            }

            // The range test relies on F1 through F24 being consecutive Key values; F5 returns
            // true.
            if ((key >= Windows.Input.Key.F1) && (key <= Windows.Input.Key.F24))
                ret=true;

            switch (key)
            {
                case Windows.Input.Key.Home:
                case Windows.Input.Key.End:
                case Windows.Input.Key.Up:
                case Windows.Input.Key.Down:
                case Windows.Input.Key.Left:
                case Windows.Input.Key.Right:
                case Windows.Input.Key.PageUp:
                case Windows.Input.Key.PageDown:
                    ret=true; break;
            }

            switch (key)
            {
                case Windows.Input.Key.Tab:
                case Windows.Input.Key.Enter:
                case Windows.Input.Key.Insert:
                case Windows.Input.Key.Escape:
                    ret=true; break;
            }

            switch (key)
            {
                case Windows.Input.Key.CapsLock:
                case Windows.Input.Key.NumLock:
                case Windows.Input.Key.Scroll:
                    ret=true; break;
            }

            switch (key)
            {
                case Windows.Input.Key.PrintScreen:
                case Windows.Input.Key.Pause:
                    ret=true; break;
            }

            switch (key)
            {
                case Windows.Input.Key.Apps:
                case Windows.Input.Key.Clear:
                case Windows.Input.Key.Sleep:
                    ret=true; break;
            }

            switch (key)
            {
                // Keys taken by an input method editor or by dead-key composition.
                case Windows.Input.Key.ImeProcessed:
                case Windows.Input.Key.DeadCharProcessed:
                    ret=true; break;
            }

            // Covers every Key declared from BrowserBack through LaunchApplication2, the browser,
            // media and launch keys.
            if ((key >= Windows.Input.Key.BrowserBack) && (key <= Windows.Input.Key.LaunchApplication2))
                ret=true;

            return ret;

        }

    }
}
