/*
 * Previews the elements of a solved option set in Revit, next to a tree of the document's views
 * grouped by view type. The constructor converts the product's element ids, fills the tree, hosts
 * a preview control with no specific view, and runs the view model's ResetCommand and then its
 * SelectCommand. Selecting a view swaps in a preview control for that view and re-applies
 * highlighting and isolation according to the view model's toggles. The view model's select,
 * isolate and reset actions are lambdas set here; they act on whichever view is current when they
 * run, or on no view when none is current.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ZENRERO.Pipeline.SharedLib;
using ZENRERO.Revit.DeltaComparison;
using ZENRERO.Revit.DeltaComparison.Models;
using ZENRERO.Revit.DeltaComparison.ViewModels;
using ZENRERO.Revit.Helpers;

namespace ZENRERO.Revit.Views;

/// <summary>
///     Interaction logic for PreviewSolvedOptionSet.xaml
/// </summary>
public partial class PreviewSolvedOptionSet
{
    private readonly PreviewControlServices services;
    /// <summary>
    /// Ids of the product's elements, converted once in the constructor and shared by every
    /// highlight and isolate call.
    /// </summary>
    private readonly List<ElementId> elementIds = [];

    public PreviewSolvedOptionSet(PreviewControlServices services, PreviewSolvedOptionSetViewModel viewModel)
    {
        InitializeComponent();

        this.services = services;
        viewModel?.Product.ElementIds.ForEach(e => elementIds.Add(BackwardCompatibleFactory.ConvertToElementId(e.Value)));
        InitializeViews(viewModel);
        ConfigureViewModelActions(viewModel);
        // The holder is emptied before the first control is added, which disposes any
        // PreviewControl already in it.
        ClearPreviewHolder();
        var previewControl = this.services.GetPreviewControl();
        previewControlHolder.Children.Add(previewControl);
        viewModel?.ResetCommand.Execute(null);
        viewModel?.SelectCommand.Execute(null);
        DataContext = viewModel;
    }

    private void tvViews_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        Logger.LogDebug("PreviewSolvedOptionSet.tvViews_SelectedItemChanged");
        // Selections that are not an IRevitView are ignored.
        if (tvViews.SelectedItem is IRevitView viewDto)
        {
            var viewModel = tvViews.DataContext as PreviewSolvedOptionSetViewModel;
            // The holder is cleared before every selection, so only one control is shown.
            ClearPreviewHolder();

            viewModel.CurrentView = viewDto;
            // The cast needs the item to be a RevitView, which is the type InitializeViews creates
            // for every entry.
            var view = ((RevitView)viewDto).GetRevitComponent();
            var previewControl = services.GetPreviewControl(view);
            previewControlHolder.Children.Add(previewControl);
            ConfigureViewModelActions(viewModel);
            // The toggles are re-applied to the new view: IsSelected highlights or else resets
            // graphics, and IsIsolated isolates or else clears isolation.
            if (viewModel.IsSelected)
                viewModel.selectAction();
            else
                services.ResetGraphicSettings(view);

            if (viewModel.IsIsolated)
                viewModel.isolateAction();
            else
                services.ResetIsolation(view);
        }
    }

    private void InitializeViews(PreviewSolvedOptionSetViewModel viewModel)
    {
        Logger.LogDebug("PreviewSolvedOptionSet.InitializeViews");
        // Views are grouped by ViewType in order of first appearance, so plan, section, plan gives
        // a plan group of two followed by a section group.
        var views = services.GetViews();
        var viewDtos = new List<IRevitViewCollection>();
        foreach (var view in views)
        {
            var tmpView = new RevitView(view) as IRevitView;
            var collection = viewDtos.Where(c => c.ViewType == tmpView.ViewType).FirstOrDefault();
            if (collection is null)
            {
                collection = new RevitViewCollection(tmpView.ViewType);
                viewDtos.Add(collection);
            }

            collection.Views.Add(tmpView);
        }

        viewDtos.ForEach(c => viewModel.Views.Add(c));
        // The first view of the first group becomes current, or null when the services return no
        // views.
        viewModel.CurrentView = viewModel.Views.FirstOrDefault()?.Views.FirstOrDefault();
    }

    private void ClearPreviewHolder()
    {
        Logger.LogDebug("PreviewSolvedOptionSet.ClearPreviewHolder");
        // Only the first child is disposed, and only if it is a PreviewControl. The holder never
        // holds more than one, because every add is preceded by this clear.
        if (previewControlHolder.Children.Count > 0)
        {
            (previewControlHolder.Children[0] as PreviewControl)?.Dispose();
            previewControlHolder.Children.Clear();
        }
    }

    private void Reset(View selectedView = null)
    {
        Logger.LogDebug("PreviewSolvedOptionSet.Reset");
        // A null view is passed straight through to the services, as the no-view fallback does.
        services.ResetIsolation(selectedView);
        services.ResetGraphicSettings(selectedView);
    }

    private void ConfigureViewModelActions(PreviewSolvedOptionSetViewModel viewModel)
    {
        Logger.LogDebug("PreviewSolvedOptionSet.ConfigureViewModelActions");
        // The lambdas read CurrentView when they run, not when they are assigned, so they follow
        // later view changes.
        viewModel.selectAction = () => ConfigureHighlightAction(viewModel.CurrentView);
        viewModel.isolateAction = () => ConfigureIsolateAction(viewModel.CurrentView);
        viewModel.resetAction = () => ConfigureReset(viewModel.CurrentView);
    }

    private void ExecuteWithView(IRevitView currentView, Action firstFoundViewAction, Action<View> viewSpecificAction)
    {
        Logger.LogDebug("PreviewSolvedOptionSet.ExecuteWithView");
        // With no current view the fallback runs without a view argument; otherwise the view must
        // be the concrete RevitView type for the cast to succeed.
        if (currentView == null)
            firstFoundViewAction?.Invoke();
        else
        {
            var view = (RevitView)currentView;
            viewSpecificAction?.Invoke(view.GetRevitComponent());
        }
    }

    private void ConfigureReset(IRevitView currentView)
    {
        ExecuteWithView(currentView, () => Reset(null), selectedView => Reset(selectedView));
    }

    private void ConfigureHighlightAction(IRevitView currentView)
    {
        // Graphics are reset before highlighting, so highlights from earlier calls do not build
        // up. Isolation is kept.
        ExecuteWithView(
            currentView,
            () => services.ResetGraphicSettings(null),
            selectedView => services.ResetGraphicSettings(selectedView)
        );
        ExecuteWithView(
            currentView,
            () => services.HiglightElements(elementIds),
            selectedView => services.HiglightElements(elementIds, selectedView)
        );
    }

    private void ConfigureIsolateAction(IRevitView currentView)
    {
        // Isolation uses the same element ids as highlighting, but unlike highlighting it does not
        // reset graphics first.
        ExecuteWithView(
            currentView,
            () => services.IsolateElements(elementIds),
            selectedView => services.IsolateElements(elementIds, selectedView)
        );
    }
}
