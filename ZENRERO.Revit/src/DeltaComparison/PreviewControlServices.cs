/*
 * Wraps one Revit document to drive a preview: it lists the document's displayable views, creates
 * the preview control for one of them, and isolates, highlights or resets elements in a view.
 * ResetIsolation, IsolateElements, HiglightElements and GetPreviewControl fall back to the first
 * entry of GetViews when no view is given, and throw when there is none. Each change runs in its
 * own transaction. Any exception inside the transaction is logged as a warning and rolled back,
 * and the caller gets no error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ZENRERO.Revit.DeltaComparison
{
    public class PreviewControlServices
    {
        private readonly Document document;
        /// <summary>
        /// This field is static, so every instance shares it. Creating a preview control through
        /// any instance disposes the one made before, which leaves at most one control from this
        /// class alive at a time.
        /// </summary>
        private static PreviewControl previewControl;

        public PreviewControlServices(Document document)
        {
            this.document = document;
        }

        public void ResetIsolation(View selectedView = null)
        {
            Logger.LogDebug("PreviewControlServices.ResetIsolation");
            selectedView = selectedView ?? GetViews().FirstOrDefault();
            if (selectedView == null)
                throw new ArgumentNullException("No valid view found in the document.");

            using (var transaction = new Transaction(document, "Reset Isolation"))
            {
                transaction.Start();
                try
                {
                    // Turns off the temporary hide/isolate mode of the view, which undoes what
                    // IsolateElements set on it.
                    selectedView.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(ex);
                    transaction.RollBack();
                }
            }
        }

        public void IsolateElements(List<ElementId> elementIds, View selectedView = null)
        {
            Logger.LogDebug("PreviewControlServices.IsolateElements");
            selectedView = selectedView ?? GetViews().FirstOrDefault();
            if (selectedView == null)
                throw new ArgumentNullException("No valid view found in the document.");

            using (var transaction = new Transaction(document, "Isolate Elements"))
            {
                transaction.Start();
                try
                {
                    // Every element not in elementIds is temporarily hidden in this view until
                    // ResetIsolation turns the mode off.
                    selectedView.IsolateElementsTemporary(elementIds);
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(ex);
                    transaction.RollBack();
                }
            }
        }

        public void ResetGraphicSettings(View selectedView = null)
        {
            Logger.LogDebug("PreviewControlServices.ResetGraphicSettings");
            using (var transaction = new Transaction(document, "Reset Graphic Settings"))
            {
                transaction.Start();
                try
                {
                    var viewsToReset = new List<View>();
                    // With no view given, every view from GetViews is reset, not only the first
                    // one.
                    if (selectedView == null)
                        viewsToReset = GetViews();
                    else
                        viewsToReset.Add(selectedView);

                    foreach (var view in viewsToReset)
                    {
                        // Collects the elements visible in this view and gives each a default
                        // OverrideGraphicSettings, which clears per-element overrides such as the
                        // ones HiglightElements sets. An exception on any element rolls back the
                        // resets for all views in this call.
                        var elementCollector = new FilteredElementCollector(document, view.Id);
                        var elementsToReset = elementCollector.ToElementIds();
                        var defaultSettings = new OverrideGraphicSettings();

                        foreach (var elementId in elementsToReset)
                        {
                            view.SetElementOverrides(elementId, defaultSettings);
                        }
                    }
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(ex);
                    transaction.RollBack();
                }
            }
        }

        public void HiglightElements(List<ElementId> elementIds, View selectedView = null)
        {
            Logger.LogDebug("PreviewControlServices.HiglightElements");
            // The highlight is a deep-sky-blue projection outline of weight 5 with a solid surface
            // background fill pattern.
            var highlightSettings = new OverrideGraphicSettings();
            var outlineColor = new Color(0, 191, 255); // Deep Sky Blue color

            highlightSettings.SetProjectionLineColor(outlineColor);
            highlightSettings.SetProjectionLineWeight(5);
            highlightSettings.SetSurfaceBackgroundPatternId(GetSolidFillPatternId(document));
            highlightSettings.SetProjectionLineColor(outlineColor);

            selectedView = selectedView ?? GetViews().FirstOrDefault();
            if (selectedView == null)
                throw new ArgumentNullException("No valid view found in the document.");

            // Earlier overrides in the view are cleared first, in a separate transaction that is
            // already committed, so only the current elementIds end up highlighted.
            ResetGraphicSettings(selectedView);

            using (var transaction = new Transaction(document, "Highlight Elements"))
            {
                transaction.Start();
                try
                {
                    foreach (var elementId in elementIds)
                    {
                        // Invalid ids are skipped. An exception for any other id stops the loop
                        // and rolls back the whole highlight.
                        if (elementId == ElementId.InvalidElementId)
                            continue;

                        selectedView.SetElementOverrides(elementId, highlightSettings);
                    }
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(ex);
                    transaction.RollBack();
                }
            }
        }

        private static ElementId GetSolidFillPatternId(Document doc)
        {
            Logger.LogDebug("PreviewControlServices.GetSolidFillPatternId");
            // Returns the first solid fill pattern in collector order, or InvalidElementId when
            // the document has none.
            var collector = new FilteredElementCollector(doc).OfClass(typeof(FillPatternElement));

            foreach (FillPatternElement fillPatternElement in collector)
            {
                if (fillPatternElement.GetFillPattern().IsSolidFill)
                    return fillPatternElement.Id;
            }

            return ElementId.InvalidElementId;
        }

        public PreviewControl GetPreviewControl(View selectedView = null)
        {
            Logger.LogDebug("PreviewControlServices.GetPreviewControl");
            // The control from any earlier call, made through any instance, is disposed before the
            // shared reference is replaced.
            if (previewControl != null)
                previewControl.Dispose();

            selectedView = selectedView ?? GetViews().FirstOrDefault();
            if (selectedView == null)
                throw new ArgumentNullException("No valid view found in the document.");

            // The returned control stays referenced by the static field, and the next
            // GetPreviewControl call disposes it.
            previewControl = new PreviewControl(document, selectedView.Id);
            return previewControl;
        }

        public List<View> GetViews()
        {
            Logger.LogDebug("PreviewControlServices.GetViews");
            var views = new List<View>();

            // Only view instances are taken, not view types. Templates, schedules and the project
            // and system browsers are left out. The result keeps the collector's order, and that
            // order decides the default view used by the other methods.
            var viewCollector = new FilteredElementCollector(document)
                .OfClass(typeof(View))
                .WhereElementIsNotElementType();

            var filteredViews = viewCollector
                .Cast<View>()
                .Where(v => !v.IsTemplate &&
                            v.ViewType != ViewType.Schedule &&
                            v.ViewType != ViewType.ProjectBrowser &&
                            v.ViewType != ViewType.SystemBrowser);
            views.AddRange(filteredViews);
            return views;
        }
    }
}
