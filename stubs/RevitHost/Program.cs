// Plays Revit's part for the add-in, on the Revit API stand-in; it is not Revit. Runs on Windows
// only (WPF, WebView2): it starts the add-in from its manifest, makes a small document, presses the
// add-in's button and runs raised external events whenever the dispatcher is idle.
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            var wpf = new System.Windows.Application { ShutdownMode = ShutdownMode.OnLastWindowClose };

            var folder = AppDomain.CurrentDomain.BaseDirectory;
            var addIn = XDocument.Load(Path.Combine(folder, "EvdeRa.addin")).Root.Element("AddIn");
            var assembly = Assembly.LoadFrom(Path.Combine(folder, (string)addIn.Element("Assembly")));
            var application = (IExternalApplication)assembly.CreateInstance((string)addIn.Element("FullClassName"));
            var controlledApplication = new UIControlledApplication("2024");
            application.OnStartup(controlledApplication);

            var document = new Document("Example");
            var level = new Level(document, "Level 1");
            var phase = new Phase(document, "New Construction");
            document.Create.NewRoom(level).Name = "Kitchen";
            document.Create.NewRoom(level).Name = "Hall";
            var uiApplication = new UIApplication(new UIDocument(document, new View(document, phase)));

            var button = controlledApplication.GetRibbonPanels()[0].Items[0];
            var command = (IExternalCommand)Assembly.LoadFrom(button.AssemblyName).CreateInstance(button.ClassName);
            string message = null;
            command.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet());

            Dispatcher.CurrentDispatcher.Hooks.DispatcherInactive += (sender, args) => uiApplication.RunRaisedExternalEvents();
            wpf.Run();
        }
    }
}
