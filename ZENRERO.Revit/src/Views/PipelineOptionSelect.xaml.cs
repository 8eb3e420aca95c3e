/*
 * Shows a dialog that lists the named structural options, each wrapped in a
 * PipelineStructuralOptionModel, together with a message from the caller. Checking a box makes
 * that wrapper SelOptSel. OK and Cancel close the dialog with true or false, and SelOptSel then
 * holds the option checked last.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using ZENRERO.Pipeline.SharedLib;
using ZENRERO.Revit.PipelineAPI;
using ZENRERO.Revit.Views.Helpers;

namespace ZENRERO.Revit.Views;

/// <summary>
///     Interaction logic for PipelineOptionSelect.xaml
/// </summary>
public partial class PipelineOptionSelect
{
    public static readonly DependencyProperty OptionsProperty = DependencyProperty.Register("Options", typeof(ObservableCollection<PipelineStructuralOptionModel>), typeof(PipelineOptionSelect));
    public static readonly DependencyProperty SelOptSelProperty = DependencyProperty.Register("SelOptSel", typeof(PipelineStructuralOptionModel), typeof(PipelineOptionSelect));
    public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(PipelineOptionSelect));

    public PipelineOptionSelect(ObservableCollection<SharedStructuralOption> _options, string _message)
    {
        InitializeComponent();

        Options = [];
        // SelOptSel starts as an empty model rather than null, so it has a value even when nothing
        // is checked.
        SelOptSel = new PipelineStructuralOptionModel();
        // Options whose name is null, empty or whitespace are skipped, so names "A", "" and "B"
        // give two rows.
        foreach (var opt in _options)
            if (!string.IsNullOrWhiteSpace(opt.Name))
            {
                var pso = new PipelineStructuralOptionModel { PipelineOpt = opt, Name = opt.Name };
                Options.Add(pso);
            }

        Message = _message;
        DataContext = this;
    }

    public ObservableCollection<PipelineStructuralOptionModel> Options
    {
        get => (ObservableCollection<PipelineStructuralOptionModel>)GetValue(OptionsProperty);
        set => SetValue(OptionsProperty, value);
    }

    public PipelineStructuralOptionModel SelOptSel
    {
        get => (PipelineStructuralOptionModel)GetValue(SelOptSelProperty);
        set => SetValue(SelOptSelProperty, value);
    }


    public string Message
    {
        get => (string)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    private void CheckBox_Checked(object sender, RoutedEventArgs e)
    {
        Logger.LogDebug("PipelineOptionSelect.CheckBox_Checked");
        var checkBox = sender as FrameworkElement;
        // The option comes from the checkbox's DataContext, so it is that row's own wrapper. The
        // name comparison against each entry only reassigns that same wrapper, and the most
        // recently checked option wins.
        var checkedOption = checkBox.DataContext as PipelineStructuralOptionModel;
        foreach (var opt in Options)
            if (checkedOption.PipelineOpt.Name == opt.PipelineOpt.Name)
                SelOptSel = checkedOption;
    }

    #region Ok

    public ICommand OkCommand => new RelayCommand(OkCommand_Execute, OkCommand_CanExecute);

    private bool OkCommand_CanExecute(object obj)
    {
        return true;
    }

    private void OkCommand_Execute(object obj)
    {
        // Setting DialogResult closes a window opened with ShowDialog and hands the value back to
        // the caller.
        DialogResult = true;
        //Window requires boolean return value
    }

    #endregion

    #region Cancel

    public ICommand CancelCommand => new RelayCommand(CancelCommand_Execute, CancelCommand_CanExecute);

    private bool CancelCommand_CanExecute(object obj)
    {
        return true;
    }

    private void CancelCommand_Execute(object obj)
    {
        DialogResult = false; //Window requires boolean return value
    }

    #endregion
}
