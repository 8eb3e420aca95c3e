// Stand-in for Revit's UI API (RevitAPIUI.dll): application, documents, dialogs, events and panes.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1,
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);

        string GetName();
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);

        Result OnShutdown(UIControlledApplication application);
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public class UIApplication : IDisposable
    {
        // The UI application that external events run with: the one constructed last, or the one the host sets.
        public static UIApplication Current { get; set; }

        public UIApplication(ApplicationServices.Application application)
        {
            Application = application;
            Current = this;
        }

        internal UIApplication(ApplicationServices.Application application, bool makeCurrent)
        {
            Application = application;
        }

        public ApplicationServices.Application Application { get; }

        /// <summary>
        /// Always zero here; in Revit this is the handle of the main window.
        /// </summary>
        public IntPtr MainWindowHandle => IntPtr.Zero;

        public UIDocument ActiveUIDocument => Application.ActiveDocument == null ? null : new UIDocument(Application.ActiveDocument);

        public UIDocument OpenAndActivateDocument(string fileName)
        {
            return new UIDocument(Application.OpenDocumentFile(fileName));
        }

        public DockablePane GetDockablePane(DockablePaneId id) => DockablePane.Get(id);

        public void Dispose()
        {
        }
    }

    public class UIDocument : IDisposable
    {
        public UIDocument(Document document)
        {
            Document = document;
        }

        public Document Document { get; }

        public UIApplication Application => Current(Document.Application);

        public Autodesk.Revit.UI.Selection.Selection Selection => new Autodesk.Revit.UI.Selection.Selection(Document);

        public View ActiveView => Document.ActiveView;

        public void Dispose()
        {
        }

        private static UIApplication Current(ApplicationServices.Application application)
        {
            UIApplication current = UIApplication.Current;
            return current != null && current.Application == application ? current : new UIApplication(application, false);
        }
    }

    // Revit runs the handler later in its API context; the stand-in runs it at once.
    public class ExternalEvent : IDisposable
    {
        private IExternalEventHandler handler;

        private ExternalEvent(IExternalEventHandler handler)
        {
            this.handler = handler;
        }

        public bool IsPending => false;

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public ExternalEventRequest Raise()
        {
            UIApplication app = UIApplication.Current;
            if (handler == null || app == null)
            {
                return ExternalEventRequest.Denied;
            }
            handler.Execute(app);
            return ExternalEventRequest.Accepted;
        }

        public void Dispose()
        {
            handler = null;
        }
    }

    public enum ExternalEventRequest
    {
        Accepted = 0,
        Pending = 1,
        Denied = 2,
        TimedOut = 3,
    }

    [Flags]
    public enum TaskDialogCommonButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        Retry = 16,
        Close = 32,
    }

    public enum TaskDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Retry = 4,
        Yes = 6,
        No = 7,
        Close = 8,
    }

    public enum TaskDialogIcon
    {
        TaskDialogIconNone = 0,
        TaskDialogIconWarning = 1,
        TaskDialogIconError = 2,
        TaskDialogIconInformation = 3,
        TaskDialogIconShield = 4,
    }

    // Nobody clicks here: a dialog takes the next scripted answer, else Close (or Cancel when it has no Close button).
    public class TaskDialog : APIObject
    {
        public static Queue<TaskDialogResult> Answers { get; } = new Queue<TaskDialogResult>();
        public static string LastTitle { get; private set; }
        public static string LastText { get; private set; }

        public TaskDialog(string title)
        {
            Title = title;
        }

        public string Title { get; set; }
        public string MainInstruction { get; set; } = "";
        public string MainContent { get; set; } = "";
        public TaskDialogIcon MainIcon { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public TaskDialogResult DefaultButton { get; set; }

        /// <summary>
        /// DefaultButton and MainIcon play no part in the answer here; in Revit they set the button
        /// chosen by default and the icon shown.
        /// </summary>
        public TaskDialogResult Show()
        {
            LastTitle = Title;
            LastText = string.IsNullOrEmpty(MainContent) ? MainInstruction : MainInstruction + Environment.NewLine + MainContent;
            if (Answers.Count > 0)
            {
                return Answers.Dequeue();
            }
            bool close = CommonButtons == TaskDialogCommonButtons.None || CommonButtons.HasFlag(TaskDialogCommonButtons.Close);
            return close ? TaskDialogResult.Close : TaskDialogResult.Cancel;
        }

        public static TaskDialogResult Show(string title, string mainInstruction) => Show(title, mainInstruction, TaskDialogCommonButtons.None);

        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons)
        {
            return new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = buttons }.Show();
        }

        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons, TaskDialogResult defaultButton)
        {
            return new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = buttons, DefaultButton = defaultButton }.Show();
        }
    }

    public class PreviewControl : System.Windows.Controls.UserControl, IDisposable
    {
        /// <summary>
        /// Nothing is drawn: the control only keeps a new UIDocument for the document and the view
        /// id, where Revit's control renders a preview of that view.
        /// </summary>
        public PreviewControl(Document document, ElementId viewId)
        {
            UIDocument = new UIDocument(document);
            ViewId = viewId;
        }

        public UIDocument UIDocument { get; }
        public ElementId ViewId { get; }
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType
    {
        Nothing = 0,
        Element = 1,
        PointOnElement = 2,
        Edge = 3,
        Face = 4,
        LinkedElement = 5,
        Subelement = 6,
    }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);

        bool AllowReference(Reference reference, XYZ position);
    }

    // The selection belongs to the document; picks come from ScriptedPicks, which a test fills.
    public class Selection : APIObject
    {
        private readonly Document document;

        internal Selection(Document document)
        {
            this.document = document;
        }

        public static Queue<Reference> ScriptedPicks { get; } = new Queue<Reference>();

        public ICollection<ElementId> GetElementIds() => new List<ElementId>(document.SelectedIds);

        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            document.SelectedIds = new List<ElementId>(elementIds);
        }

        public Reference PickObject(ObjectType objectType) => PickObject(objectType, null, "");

        public Reference PickObject(ObjectType objectType, string statusPrompt) => PickObject(objectType, null, statusPrompt);

        // A scripted pick the filter rejects is skipped, as Revit would not accept that click.
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            while (ScriptedPicks.Count > 0)
            {
                Reference reference = ScriptedPicks.Dequeue();
                if (selectionFilter == null || selectionFilter.AllowElement(document.GetElement(reference)))
                {
                    return reference;
                }
            }
            throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
        }

        public IList<Reference> PickObjects(ObjectType objectType) => PickObjects(objectType, null, "");

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            List<Reference> picked = new List<Reference>();
            while (ScriptedPicks.Count > 0)
            {
                Reference reference = ScriptedPicks.Dequeue();
                if (selectionFilter == null || selectionFilter.AllowElement(document.GetElement(reference)))
                {
                    picked.Add(reference);
                }
            }
            if (picked.Count == 0)
            {
                throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
            }
            return picked;
        }
    }
}
