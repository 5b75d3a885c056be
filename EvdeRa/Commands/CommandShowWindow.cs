/*
 * Opens the web view window as a Revit external command. The window is positioned from Revit's
 * main window extents and owned by the Revit application window. The web view is started with the
 * command data only when the show call reports true.
 */
using System.Drawing;
using System.Reflection.Emit;
using System.Windows;
using System.Windows.Interop;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using DB = Autodesk.Revit.DB;
using UI = Autodesk.Revit.UI;
using SyroVel.Views;

namespace EvdeRa.Commands
{
    [TransactionAttribute(TransactionMode.Manual)]
    public class CommandShowWindow : IExternalCommand, UI.IExternalCommandAvailability
    {
        public UI.Result Execute(
            ExternalCommandData commandData,
            ref string message,
            DB.ElementSet elementSet)
        {
            System.Drawing.Rectangle mainWindow = App.RevitRectToWindowsRect(commandData.Application.MainWindowExtents);

            if (WebViewWindow.Show(App.Instance, ComponentManager.ApplicationWindow, mainWindow))
            {
                App.Instance.StartingWebview(commandData);
            }
            return UI.Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication uiapp, CategorySet selectedCategories)
        {
            // Returning true keeps the command enabled in every context, even with no document
            // open or nothing selected.
            return true;
        }
    }
}
