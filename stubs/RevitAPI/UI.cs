// Stand-in for the Revit API (the UI side): the application, documents, ribbon, selection and
// external events that the add-in calls, plus the host calls that play Revit's part. It is not Revit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        /// <summary>The host's main window handle; there is no such window here.</summary>
        public static IntPtr ApplicationWindow => IntPtr.Zero;
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class SelectionChangedEventArgs : EventArgs { }

    public class ViewActivatedEventArgs : EventArgs
    {
        public ViewActivatedEventArgs(Document document, RevitAPIEventStatus status)
        {
            Document = document;
            Status = status;
        }

        public Document Document { get; }
        public RevitAPIEventStatus Status { get; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        IList<Reference> references = new List<Reference>();

        public ICollection<ElementId> GetElementIds() => references.Select(reference => reference.ElementId).ToList();
        public IList<Reference> GetReferences() => references;
        /// <summary>Host call: what the user selected.</summary>
        public void SetReferences(IList<Reference> references) => this.references = references;
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded, Failed, Cancelled }
    public enum ExternalEventRequest { Accepted, Pending }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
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
        void Execute(UIApplication application);
        string GetName();
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    public class UIApplication
    {
        public UIApplication(UIDocument activeUIDocument)
        {
            ActiveUIDocument = activeUIDocument;
            activeUIDocument.Application = this;
        }

        public UIDocument ActiveUIDocument { get; }
        /// <summary>
        /// This is a fixed 1280 by 800 area at the origin; Revit reports the real main window.
        /// </summary>
        public Rectangle MainWindowExtents { get; } = new Rectangle(0, 0, 1280, 800);
        public IntPtr MainWindowHandle => Autodesk.Windows.ComponentManager.ApplicationWindow;

        /// <summary>Host call: runs the raised external events one at a time, as Revit does when idle.</summary>
        public void RunRaisedExternalEvents() => ExternalEvent.RunRaised(this);
    }

    public class UIDocument
    {
        public UIDocument(Document document, View activeView)
        {
            Document = document;
            ActiveView = activeView;
        }

        public Document Document { get; }
        public View ActiveView { get; }
        public Selection.Selection Selection { get; } = new Selection.Selection();
        public UIApplication Application { get; internal set; }
    }

    public class UIControlledApplication
    {
        readonly List<RibbonPanel> panels = new List<RibbonPanel>();

        public UIControlledApplication(string versionNumber) { ControlledApplication = new ControlledApplication(versionNumber); }

        public ControlledApplication ControlledApplication { get; }
        /// <summary>
        /// Nothing in this stub raises SelectionChanged or ViewActivated, whereas Revit does.
        /// </summary>
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        public event EventHandler<ViewActivatedEventArgs> ViewActivated;

        /// <summary>
        /// The panel name is ignored, whereas Revit throws when a panel of that name already
        /// exists.
        /// </summary>
        public RibbonPanel CreateRibbonPanel(string panelName)
        {
            var panel = new RibbonPanel();
            panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels() => panels;
    }

    public class RibbonPanel
    {
        /// <summary>Host call: the buttons added to the panel.</summary>
        public List<PushButtonData> Items { get; } = new List<PushButtonData>();
        public void AddItem(PushButtonData item) => Items.Add(item);
    }

    public class PushButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
        public ImageSource LargeImage { get; set; }
        public string AvailabilityClassName { get; set; }
    }

    public class ExternalEvent
    {
        static readonly Queue<ExternalEvent> raised = new Queue<ExternalEvent>();
        readonly IExternalEventHandler handler;

        ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        /// <summary>Queues the handler for a later run; never runs it here.</summary>
        public ExternalEventRequest Raise()
        {
            if (raised.Contains(this)) return ExternalEventRequest.Pending;
            raised.Enqueue(this);
            return ExternalEventRequest.Accepted;
        }

        internal static void RunRaised(UIApplication application)
        {
            while (raised.Count > 0)
            {
                raised.Dequeue().handler.Execute(application);
            }
        }
    }

    public static class TaskDialog
    {
        /// <summary>
        /// This writes to standard error instead of showing a dialog as Revit does.
        /// </summary>
        public static void Show(string title, string mainInstruction) => Console.Error.WriteLine(title + ": " + mainInstruction);
    }
}
