/*
 * Modal yes/no message box. The constructor sets the window title and the bound Message text, and
 * the window plays the system exclamation sound once it loads. The two button handlers return true
 * or false through DialogResult.
 */
using System.Media;
using System.Windows;

namespace ZENRERO.Revit.Views;

public partial class MessageWindow : Window
{
    public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(MessageWindow));
    public string Message
    {
        get => (string)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        SystemSounds.Exclamation.Play();
    }//Window_Loaded

    private void Yes_Click(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult ends the ShowDialog call with this value.
        DialogResult = true;
        Close();
    }//Yes_Click

    private void No_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }//No_Click

    public MessageWindow(string _title, string _msg)
    {
        InitializeComponent();
        Title = _title;
        Message = _msg;
        DataContext = this;
    }//New
}
