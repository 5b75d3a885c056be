/*
 * Runs a caller-supplied model edit on Revit's API thread through one shared external event. Setup
 * must run first to create the single handler and its event. The static Execute checks the
 * document and read-only state, then raises the event. Only if Revit accepts it does it store the
 * function, document, undo name and request id on the shared handler and mark Core as executing.
 * When Revit later calls the instance Execute, the function runs inside one transaction, and
 * errors are reported under the same request id.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SyroVel;

namespace EvdeRa
{
    public class DynamicExternalEvent : IExternalEventHandler
    {
        private static ExternalEvent externalEvent;
        private static DynamicExternalEvent dynamicExternalEvent;

        private string undoName;
        private Func<Document, bool> func;
        private Document doc;
        private string requestId;

        public static void Execute(
            Document document,
            Func<Document, bool> func,
            string undoName,
            string requestId)
        {
            if (document == null)
            {
                Core.SendError("No active document.", requestId);
                return;
            }

            // Don't allow the user to modify Revit model links: the external command will be cancelled here.
            if (App.Instance.CurrentModelIsReadOnly)
            {
                Core.SendError("Cannot edit model link. Revit model is read-only.", requestId);
                return;
            }

            // All requests share a single handler instance, so its fields are set only once the
            // event is accepted; a request raised while another is pending is refused and leaves
            // the pending one in place.
            ExternalEventRequest request = externalEvent.Raise();
            if (request == ExternalEventRequest.Accepted)
            {
                dynamicExternalEvent.func = func;
                dynamicExternalEvent.doc = document;
                dynamicExternalEvent.undoName = undoName;
                dynamicExternalEvent.requestId = requestId;
                Core.IsExecutingEvent = true;
            }
            else
            {
                Core.SendError("Cannot execute external event. Status = " + request.ToString(), requestId);
            }
        }

        public static void Setup()
        {
            dynamicExternalEvent = new DynamicExternalEvent();
            externalEvent = ExternalEvent.Create(dynamicExternalEvent);
        }

        public void Execute(UIApplication uiapp)
        {
            // doc is set only after an accepted raise, so a null doc means no request has been
            // stored and nothing runs.
            if (doc == null)
            {
                return;
            }
            try
            {                
                using (Transaction t = new Transaction(doc))
                {
                    // Used when no undo key is given; otherwise a key built from undoName is
                    // translated, e.g. "wall" looks up plugin.revit.wall.undo-name.
                    string undoNameFinal = "EvdeZo";
                    if (!String.IsNullOrEmpty(undoName))
                    {
                        undoNameFinal = Translations.GetString("plugin.revit." + undoName + ".undo-name");
                    }
                    t.Start(undoNameFinal);
                    bool hasChanged = func(doc);
                    // A false return rolls back, so edits from a function reporting no change are
                    // discarded and leave no undo entry.
                    if (hasChanged)
                    {
                        t.Commit();
                    }
                    else
                    {
                        t.RollBack();
                    }
                }
            }
            catch (BBR_Exception e)
            {
                // Known errors carry a key and context and go back to the caller without a dialog.
                Core.SendUserError(e.Key, e.Context, requestId);
            }
            catch (Exception e)
            {
                Core.SendException(e, requestId);
                TaskDialog.Show(
                    "Error editing the model",
                    "There was an unexpected error while trying to modify " +
                    "the model from the EvdeZo plugin");
            }
            finally
            {
                // Cleared on success and on both error paths, so the flag set when the event was
                // accepted does not stay set.
                Core.IsExecutingEvent = false;
            }
        }

        public string GetName()
        {
            return "EvdeZo";
        }
    }
}
