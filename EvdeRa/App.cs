/*
 * Connects Revit to a hosted web view by implementing both the Revit external application and the
 * IWebHost interface from SyroVel. OnStartup registers this instance as Core.webhost, adds a
 * ribbon button for CommandShowWindow and subscribes to Revit events that keep ActiveDocument in
 * step with the user's current document. StartingWebview must run before document tracking begins,
 * because the event handlers rely on the captured ExternalCommandData. The host methods then read
 * and write rooms, project information and parameter bindings through ActiveDocument. Parameter
 * creation only works inside EditParameterDefinitions, which fills the shared `group` field, and
 * model changes run through StartTransaction.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using EvdeRa.Commands;
using SyroVel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Imaging;
using static SyroVel.Core;

namespace EvdeRa
{
    public class App : IExternalApplication, IWebHost
    {
        /// <summary>
        /// Set once in OnStartup so other code can reach the running application object.
        /// </summary>
        internal static App Instance { get; private set; }

        /// <summary>
        /// GetConnectedModel sets this to false when it starts searching and to true when the
        /// payload it returns came from a linked document rather than the host.
        /// </summary>
        public bool CurrentModelIsReadOnly { get; private set; }
        /// <summary>
        /// Null until StartingWebview runs, replaced on document switches, and cleared by Exit or
        /// when a closed document leaves no active UI document; most members below return an empty
        /// or null result while it is null.
        /// </summary>
        private UIDocument ActiveDocument { get; set; }
        /// <summary>
        /// Captured by StartingWebview; the ViewActivated handler ignores every event while this is
        /// null.
        /// </summary>
        private ExternalCommandData CommandData { get; set; }
        public string Version { get; private set; }

        /// <summary>
        /// Temporary shared-parameter group; it is non-null only while EditParameterDefinitions is
        /// running its edit action, and both Create* methods throw outside that window.
        /// </summary>
        private DefinitionGroup group;

        public Result OnStartup(UIControlledApplication application)
        {
            Instance = this;
            Core.webhost = this;
            Version = application.ControlledApplication.VersionNumber;

            var executingAssembly = Assembly.GetExecutingAssembly();
            var libAssembly = typeof(Core).Assembly;
            var bbPanel = application.CreateRibbonPanel("EvdeZo");
            // The icon is loaded from the assembly that defines Core, not from this add-in
            // assembly, so the library must embed Assets/icon-32x32.png.
            var bbIcon = new BitmapImage(new Uri($"pack://application:,,,/{libAssembly.GetName().Name};component/Assets/icon-32x32.png"));
            // CommandShowWindow is named both as the command to run and as the availability class,
            // so that one type must serve both roles.
            var bbWindowPushButton = new PushButtonData("BB window", "Open Window", executingAssembly.Location, typeof(CommandShowWindow).FullName)
            {
                LargeImage = bbIcon,
                AvailabilityClassName = typeof(CommandShowWindow).FullName
            };
            bbPanel.AddItem(bbWindowPushButton);

            application.SelectionChanged += (sender, args) =>
            {
                SelectionChanged();
            };
            // The reference is dropped only when Revit reports no active UI document; if the
            // webview never started, CommandData is null and the document is always cleared.
            application.ControlledApplication.DocumentClosed += (sender, args) =>
            {
                if (CommandData?.Application.ActiveUIDocument != null)
                {
                    return;
                }

                ActiveDocument = null;
                ActiveDocumentChanged();
            };
            // Failed activations, events before StartingWebview and view switches inside the same
            // document are ignored, so ActiveDocumentChanged fires only when the document itself
            // changes; a null ActiveDocument never compares equal and so always lets the switch
            // through.
            application.ViewActivated += (sender, args) =>
            {
                if (args.Status != RevitAPIEventStatus.Succeeded
                    || CommandData == null
                    || args.Document.Equals(ActiveDocument?.Document))
                {
                    return;
                }

                ActiveDocument = CommandData.Application.ActiveUIDocument;
                ActiveDocumentChanged();
            };
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application) => Result.Succeeded;

        /// <summary>
        /// After Exit, CommandData is null, so view activations are ignored until StartingWebview
        /// runs again.
        /// </summary>
        public void Exit()
        {
            ActiveDocument = null;
            CommandData = null;
        }

        /// <summary>
        /// Walks every parameter binding in the document and keeps the ones that are user-defined
        /// (not built-in), bound to the Rooms category, and named in the set by name or shared
        /// GUID. The handle is the GUID when the GUID matched and the definition otherwise; for
        /// example, a shared parameter requested only by its name "Zone" gets its definition as
        /// handle. Returns an empty array when there is no document.
        /// </summary>
        public RoomParameterDescription[] GetRoomParameters(HashSet<object> namesOrGuids)
        {
            if (ActiveDocument?.Document == null)
            {
                return Array.Empty<RoomParameterDescription>();
            }

            var roomParameters = new List<RoomParameterDescription>();
            var document = ActiveDocument.Document;
            var roomCategory = document.Settings.Categories.get_Item(BuiltInCategory.OST_Rooms);
            var iterator = document.ParameterBindings.ForwardIterator();
            while (iterator.MoveNext())
            {
                var key = (InternalDefinition)iterator.Key;
                // Non-shared project parameters yield a null GUID here, which matches only if the
                // set itself contains null.
                var guid = GetGuid(document, key);
                object revitHandle = key;
                bool shouldBeVisible = namesOrGuids.Contains(key.Name);
                if (namesOrGuids.Contains(guid))
                {
                    shouldBeVisible = true;
                    revitHandle = guid;
                }

                // Built-in parameters report a real BuiltInParameter value; INVALID marks
                // parameters that were added by users or add-ins.
                bool isEligibleParameter = (key.BuiltInParameter == BuiltInParameter.INVALID);
                if (iterator.Current is ElementBinding elementBinding)
                {
                    if (elementBinding.Categories.Contains(roomCategory))
                    {
                        if (isEligibleParameter)
                        {
                            if (shouldBeVisible)
                            {
                                roomParameters.Add(new RoomParameterDescription
                                {
                                    name = key.Name,
                                    revitHandle = new RevitHandle { Handle = revitHandle },
                                    type = GetRoomParameterType(key)
                                });
                            }
                        }
                    }
                }
            }

            return roomParameters.ToArray();
        }

        /// <summary>
        /// Only a SharedParameterElement carries a GUID, so plain project parameters and missing
        /// elements give null.
        /// </summary>
        private static Guid? GetGuid(Document document, InternalDefinition def)
        {
            return (document.GetElement(def.Id) as SharedParameterElement)?.GuidValue;
        }

        /// <summary>
        /// Text parameters map to String and Yes/No parameters to Boolean; any other spec keeps the
        /// enum's default (zero) value.
        /// </summary>
        private static RoomParameterType GetRoomParameterType(InternalDefinition def)
        {
            RoomParameterType type = default;
            var typeId = def.GetDataType();
            if (typeId == SpecTypeId.String.Text)
            {
                type = RoomParameterType.String;
            }
            else if (typeId == SpecTypeId.Boolean.YesNo)
            {
                type = RoomParameterType.Boolean;
            }

            return type;
        }

        /// <summary>
        /// Creates a hidden text parameter with the given GUID, binds it as an instance parameter
        /// to the Project Information category, and returns the result of the binding insert. If
        /// the project information element already has a parameter with that GUID, it returns true
        /// without creating anything.
        /// </summary>
        public bool CreateProjectParameter(Guid parameterGuid, string parameterName)
        {
            if (group == null || ActiveDocument?.Document == null)
            {
                throw new InvalidOperationException("CreateProjectParameter called outside of EditParameterDefinitions");
            }

            var document = ActiveDocument.Document;
            if (document.ProjectInformation.get_Parameter(parameterGuid) == null)
            {
                var projectInformationCategory = document.Settings.Categories.get_Item(BuiltInCategory.OST_ProjectInformation);
                var bindingTypes = document.Application.Create.NewCategorySet();
                bindingTypes.Insert(projectInformationCategory);
                var definitionOptions = new ExternalDefinitionCreationOptions(parameterName, SpecTypeId.String.Text)
                {
                    Visible = false,
                    GUID = parameterGuid
                };
                var definition = group.Definitions.Create(definitionOptions);
                var binding = document.Application.Create.NewInstanceBinding(bindingTypes);

                return document.ParameterBindings.Insert(definition, binding);
            }

            return true;
        }

        /// <summary>
        /// Builds a room instance binding and an external definition in the temporary group, then
        /// asks ParameterIsBound whether a binding with the same name already covers Rooms. An
        /// existing InternalDefinition is returned with its shared GUID (or null), and any other
        /// existing definition is returned with a null GUID. Otherwise the new definition is
        /// inserted under the chosen group and looked up again.
        /// </summary>
        public CreatedRoomParameter CreateRevitRoomParameter(string parameter, bool userModifiable, RoomParameterCategory category, RoomParameterType type = RoomParameterType.String)
        {
            if (group == null || ActiveDocument?.Document == null)
            {
                throw new InvalidOperationException("CreateRevitRoomParameter called outside of EditParameterDefinitions");
            }

            var document = ActiveDocument.Document;
            var application = document.Application;
            var roomCategory = document.Settings.Categories.get_Item(BuiltInCategory.OST_Rooms);
            var bindingTypes = application.Create.NewCategorySet();
            bindingTypes.Insert(roomCategory);
            var binding = application.Create.NewInstanceBinding(bindingTypes);
            // An unsupported type throws here, before any definition is created in the group.
            ForgeTypeId typeId = type switch
            {
                RoomParameterType.String => SpecTypeId.String.Text,
                RoomParameterType.Boolean => SpecTypeId.Boolean.YesNo,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
            var definitionOptions = new ExternalDefinitionCreationOptions(parameter, typeId)
            {
                UserModifiable = userModifiable
            };
            var definition = group.Definitions.Create(definitionOptions);
            var revitHandle = new RevitHandle { Handle = ParameterIsBound(definition, binding) };

            switch (revitHandle.Handle)
            {
                case InternalDefinition def:
                    return new CreatedRoomParameter { Guid = GetGuid(document, def), Handle = revitHandle };
                case null:
                    break;
                default:
                    return new CreatedRoomParameter { Guid = null, Handle = revitHandle };
            }

            // The category is checked only on the insert path, so an unsupported category throws
            // only when no matching binding already exists.
            var groupType = category switch
            {
                RoomParameterCategory.Identity => GroupTypeId.IdentityData,
                RoomParameterCategory.Constraint => GroupTypeId.Constraints,
                _ => throw new ArgumentOutOfRangeException(nameof(category), category, null)
            };

            document.ParameterBindings.Insert(definition, binding, groupType);
            // Looking the binding up again swaps the external definition for the document's own
            // key, or leaves null if the insert did not register a matching binding.
            revitHandle.Handle = ParameterIsBound(definition, binding);

            return new CreatedRoomParameter { Guid = definitionOptions.GUID, Handle = revitHandle };
        }

        /// <summary>
        /// Converts Revit's corner-based rectangle to origin plus size: Left 100, Top 50, Right
        /// 900, Bottom 650 gives X 100, Y 50, Width 800, Height 600.
        /// </summary>
        public static System.Drawing.Rectangle RevitRectToWindowsRect(Rectangle revitRect) => new()
        {
            X = revitRect.Left,
            Y = revitRect.Top,
            Width = revitRect.Right - revitRect.Left,
            Height = revitRect.Bottom - revitRect.Top
        };

        /// <summary>
        /// Searches the host and its loaded Revit links for a project information parameter holding
        /// a serialized payload, checking the host first so that its payload wins. modelCount
        /// counts the host plus every Revit link instance whose type references an external file,
        /// loaded or not; for example, a host with three link instances, one unloaded, reports 4
        /// while searching 3 documents. It returns null with a count of 0 for family documents or
        /// when there is no document.
        /// </summary>
        public BBR_ConnectedModelPayload GetConnectedModel(Guid linkModelParameterGuid, out int modelCount)
        {
            modelCount = 0;

            if (ActiveDocument != null && !ActiveDocument.Document.IsFamilyDocument)
            {
                CurrentModelIsReadOnly = false;

                var documents = new List<Document>();
                documents.Add(ActiveDocument.Document);
                modelCount++;

                // What links are loaded in this document
                var linkCollector = new FilteredElementCollector(ActiveDocument.Document);
                linkCollector.OfClass(typeof(RevitLinkInstance));
                var linkInstances = linkCollector.Cast<RevitLinkInstance>();

                foreach (var instance in linkInstances)
                {
                    // Link type stores details about the link
                    var linkType = (RevitLinkType)ActiveDocument.Document.GetElement(instance.GetTypeId());
                    if (linkType != null && linkType.IsExternalFileReference())
                    {
                        var externalRef = linkType.GetExternalFileReference();
                        if (externalRef != null && externalRef.ExternalFileReferenceType == ExternalFileReferenceType.RevitLink)
                        {
                            modelCount++;
                            if (externalRef.GetLinkedFileStatus() == LinkedFileStatus.Loaded)
                            {
                                var optionalDoc = instance.GetLinkDocument();
                                if (optionalDoc != null)
                                {
                                    documents.Add(optionalDoc);
                                }
                            }
                        }
                    }
                }

                foreach (var doc in documents)
                {
                    var param = doc.ProjectInformation.get_Parameter(linkModelParameterGuid);
                    if (param != null && param.HasValue)
                    {
                        // A value that deserializes to null is skipped, and the search continues
                        // with the next document.
                        var payload = Core.Deserialize<BBR_ConnectedModelPayload>(param.AsString());
                        if (payload != null)
                        {
                            // Linked documents report IsLinked as true, so a payload found in a
                            // link marks the model read-only.
                            CurrentModelIsReadOnly = doc.IsLinked;
                            return payload;
                        }
                    }
                }
            }

            // Didn't find it
            return null;
        }

        /// <summary>
        /// Only the first selected reference is used; when it points into a link, the element is
        /// resolved inside that link's document. Returns null when nothing is selected, there is no
        /// document, or the element is not a room.
        /// </summary>
        public BBR_Room GetSelectedRoom(RevitHandle roomIdParameterDefinition)
        {
            var selectedIds = ActiveDocument?.Selection.GetElementIds();
            var firstElementReference = ActiveDocument?.Selection.GetReferences().FirstOrDefault();
            Room selectedRoom = null;
            if (firstElementReference != null)
            {
                var element = ActiveDocument.Document.GetElement(firstElementReference.ElementId);

                if (firstElementReference.LinkedElementId != ElementId.InvalidElementId)
                {
                    if (element is RevitLinkInstance instance)
                    {
                        element = instance.GetLinkDocument().GetElement(firstElementReference.LinkedElementId);
                    }
                }

                selectedRoom = element as Room;
            }

            if (selectedRoom == null)
            {
                return null;
            }

            return GetRoomInfo(selectedRoom, roomIdParameterDefinition);
        }

        /// <summary>
        /// Throws InvalidCastException if the handle does not wrap a Room.
        /// </summary>
        public BBR_Room GetRoomInfo(RevitHandle room, RevitHandle roomIdParameterDefinition)
        {
            return GetRoomInfo((Room)room.Handle, roomIdParameterDefinition);
        }
        /// <summary>
        /// Also used by SyncRoomName to compare the current room name with the last name it synced.
        /// </summary>
        private static string GetRoomNameWithoutNumber(Room room)
        {
            // Reading the parameter won't change as room numbers are updated
            // Meanwhile, the element name will update when the room number is changed
            return room.get_Parameter(BuiltInParameter.ROOM_NAME).AsString();
        }
        /// <summary>
        /// An unplaced room (null Location) reports a null level; generatedIdentifier is null when
        /// the identifier parameter is missing.
        /// </summary>
        private BBR_Room GetRoomInfo(Room room, RevitHandle roomIdParameterDefinition)
        {
            var bbIdParam = GetRoomParameterByDefinitionOrGuid(room, roomIdParameterDefinition);

            string levelName = (room.Location == null) ? null : room.Document.GetElement(room.LevelId)?.Name;

            return new BBR_Room()
            {
                revitId = room.UniqueId,
                name = GetRoomNameWithoutNumber(room),
                number = room.Number,
                generatedIdentifier = bbIdParam?.AsString(),
                level = levelName
            };
        }

        /// <summary>
        /// A handle holding a Definition or a Guid selects the lookup; any other value, or a null
        /// handle, gives null instead of throwing.
        /// </summary>
        private Parameter GetRoomParameterByDefinitionOrGuid(Room room, RevitHandle definitionOrGuid)
        {
            return definitionOrGuid?.Handle switch
            {
                Definition definition => room.get_Parameter(definition),
                Guid guid => room.get_Parameter(guid),
                _ => null
            };
        }

        /// <summary>
        /// Returns null rather than an empty list when there is no document.
        /// </summary>
        public IEnumerable<BBR_Room> GetRooms(RevitHandle roomIdParameterDefinition)
        {
            if (ActiveDocument == null)
            {
                return null;
            }

            var collector = new FilteredElementCollector(ActiveDocument.Document)
                .OfCategory(BuiltInCategory.OST_Rooms);

            var rooms = new List<BBR_Room>();
            foreach (Room room in collector)
            {
                rooms.Add(GetRoomInfo(room, roomIdParameterDefinition));
            }

            return rooms;
        }

        /// <summary>
        /// Finds the phase of the active view; without one, it reports noActivePhase for the
        /// request and returns false without calling the batch. Otherwise, the batch gets a factory
        /// that creates one room per call, and its boolean result is returned.
        /// </summary>
        public bool StartCreateUnplacedRooms(string requestId, Func<Func<BBR_CreateRoomsPayload.BBR_CreateRoom, RevitHandle>, bool> batch)
        {
            var phase = GetActivePhase();
            if (phase == null)
            {
                SendUserError(BBR_UserError.noActivePhase, requestId);
                return false;
            }
            var documentCreate = ActiveDocument.Document.Create;
            return batch(room =>
                CreateUnplacedRoom(phase, room, documentCreate));
        }

        /// <summary>
        /// Rooms that lack a name or a generated identifier are skipped with a null handle.
        /// NewRoom(phase) creates an unplaced room in that phase, and only its name is set here.
        /// </summary>
        private RevitHandle CreateUnplacedRoom(Phase phase, BBR_CreateRoomsPayload.BBR_CreateRoom bbRoom, Autodesk.Revit.Creation.Document documentCreate)
        {
            if (string.IsNullOrEmpty(bbRoom.name) || string.IsNullOrEmpty(bbRoom.generatedIdentifier))
            {
                return null;
            }

            var revitRoom = documentCreate.NewRoom(phase);
            revitRoom.Name = bbRoom.name;
            return new RevitHandle { Handle = revitRoom };
        }

        /// <summary>
        /// Views without a phase parameter fall back to InvalidElementId, which resolves to no
        /// Phase, so the result is null.
        /// </summary>
        private Phase GetActivePhase()
        {
            var phaseParamId = ActiveDocument?.ActiveView?.get_Parameter(BuiltInParameter.VIEW_PHASE);
            return ActiveDocument?.Document.GetElement(phaseParamId?.AsElementId() ?? ElementId.InvalidElementId) as Phase;
        }

        /// <summary>
        /// The parameter stores the name that was last synced, and the Revit room name is
        /// overwritten only while it still equals that value. For example, with the parameter and
        /// the room both set to "Kitchen" and bbName "Galley", both become "Galley"; if the user
        /// has renamed the room "Pantry", the room keeps its name but the parameter still becomes
        /// "Galley". A null bbName leaves the room name alone and writes null to the parameter.
        /// </summary>
        public bool SyncRoomName(RevitHandle roomHandle, RevitHandle bbrRoomNameParameterDefinition, string bbName)
        {
            var roomNameParameterValue = GetRoomParameterValue(roomHandle, bbrRoomNameParameterDefinition);
            Room room = (Room)roomHandle.Handle;
            if (bbName != null)
            {
                if (GetRoomNameWithoutNumber(room) == roomNameParameterValue)
                {
                    room.Name = bbName;
                }
            }

            return SetRoomParameterValue(roomHandle, bbrRoomNameParameterDefinition, bbName);
        }

        public bool SetRoomParameterValue(RevitHandle roomHandle, RevitHandle parameter, object value)
        {
            var room = (Room)roomHandle.Handle;
            // Unlike the read path, an unsupported or null handle throws here.
            Parameter param = parameter?.Handle switch
            {
                Definition definition => room.get_Parameter(definition),
                Guid guid => room.get_Parameter(guid),
                _ => throw new ArgumentOutOfRangeException(nameof(parameter), parameter, null)
            };

            // Booleans are stored as 1 or 0 for Yes/No parameters, and any other value is cast to
            // string, so a non-string, non-bool value throws; a missing parameter returns false.
            return value is bool b
                ? param?.Set(b ? 1 : 0) ?? false
                : param?.Set((string)value) ?? false;
        }

        /// <summary>
        /// Returns false when there is no document or the project information has no parameter with
        /// that GUID.
        /// </summary>
        public bool SetProjectParameterValue(Guid parameter, string value)
        {
            Parameter param = ActiveDocument?.Document.ProjectInformation.get_Parameter(parameter);
            if (param == null)
            {
                return false;
            }
            return param.Set(value);
        }

        /// <summary>
        /// A string removes every binding with that name, a Guid removes the first binding whose
        /// shared GUID matches, and a Definition is removed directly. It returns true whenever a
        /// document exists and the handle is a supported kind, even if nothing matched; a null
        /// handle throws.
        /// </summary>
        public bool RemoveParameter(RevitHandle nameGuidOrDefinition)
        {
            var bindings = ActiveDocument?.Document.ParameterBindings;
            if (bindings == null)
            {
                return false;
            }

            switch (nameGuidOrDefinition?.Handle)
            {
                case string str:
                    {
                        var iterator = bindings.ForwardIterator();
                        // Matches are collected first and removed after the walk, so the binding
                        // map is not changed while its iterator is in use.
                        var definitionsToRemove = new List<Definition>();
                        while (iterator.MoveNext())
                        {
                            if (iterator.Key.Name == str)
                            {
                                definitionsToRemove.Add(iterator.Key);
                            }
                        }

                        foreach (var definition in definitionsToRemove)
                        {
                            ActiveDocument.Document.ParameterBindings.Remove(definition);
                        }
                        break;
                    }
                case Guid guid:
                    {
                        var iterator = bindings.ForwardIterator();
                        while (iterator.MoveNext())
                        {
                            var key = (InternalDefinition)iterator.Key;
                            var paramGuid = GetGuid(ActiveDocument.Document, key);

                            if (paramGuid == guid)
                            {
                                ActiveDocument.Document.ParameterBindings.Remove(key);
                                // Leaving the loop right after Remove stops the walk at the first
                                // match.
                                break;
                            }
                        }
                        break;
                    }
                case Definition def:
                    {
                        ActiveDocument.Document.ParameterBindings.Remove(def);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(nameGuidOrDefinition), nameGuidOrDefinition, "Should be string, Guid or Definition");
            }

            return true;
        }

        /// <summary>
        /// Returns the document's existing definition whose name matches and whose binding covers
        /// every category of the given binding (a superset also counts). Only the name is compared,
        /// not the data type; null means no such binding exists.
        /// </summary>
        private Definition ParameterIsBound(Definition definition, ElementBinding parameterBinding)
        {
            var bindings = ActiveDocument.Document.ParameterBindings;
            var iterator = bindings.ForwardIterator();

            var definitionCategories = parameterBinding.Categories;
            while (iterator.MoveNext())
            {
                if (iterator.Key.Name == definition.Name)
                {
                    if (iterator.Current is ElementBinding binding && definitionCategories.Cast<Category>().All(category => binding.Categories.Contains(category)))
                    {
                        return iterator.Key;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Points Revit's shared parameter file at a new empty temp file, creates the group the
        /// Create* methods need, runs the edit action (its boolean result is ignored), then deletes
        /// the temp file. The user's original filename is restored in finally even if the action
        /// throws. With no document, the action is never called.
        /// </summary>
        public void EditParameterDefinitions(Func<bool> editAction)
        {
            var document = ActiveDocument?.Document;
            if (document == null)
            {
                return;
            }

            var application = document.Application;
            var oldFile = application.SharedParametersFilename;
            try
            {
                // Update the application property SharedParametersFilename to point to the file which contents need to be retrieved.
                application.SharedParametersFilename = System.IO.Path.GetTempFileName();
                using (var file = application.OpenSharedParameterFile())
                {
                    group = file.Groups.Create("EvdeZo Properties");

                    // SharedParameterElement can't be found unless it's in a group

                    editAction();

                    group = null;
                }
                File.Delete(application.SharedParametersFilename);
            }
            finally
            {
                // Reassign the property back to the original shared parameter file.
                application.SharedParametersFilename = oldFile;
            }
        }

        /// <summary>
        /// Must run before document tracking and transactions can work, because it supplies the
        /// command data that the event handlers use and sets up the external event.
        /// </summary>
        public void StartingWebview(ExternalCommandData commandData)
        {
            CommandData = commandData;
            ActiveDocument = CommandData.Application.ActiveUIDocument;
            DynamicExternalEvent.Setup();
        }

        /// <summary>
        /// Empty string when there is no document.
        /// </summary>
        public string DocumentTitle => ActiveDocument?.Document.Title ?? "";

        /// <summary>
        /// Looks up by the element's UniqueId string; null when there is no document, the ID is
        /// unknown, or the element is not a room.
        /// </summary>
        public RevitHandle GetRoom(string revitId)
        {
            var element = ActiveDocument?.Document.GetElement(revitId);
            if (element is not Room room)
            {
                return null;
            }
            return new RevitHandle { Handle = room };
        }

        /// <summary>
        /// Same collection as the BBR_Room overload, but it returns raw handles; null when there is
        /// no document.
        /// </summary>
        public IEnumerable<RevitHandle> GetRooms()
        {
            if (ActiveDocument == null)
            {
                return null;
            }

            var collector = new FilteredElementCollector(ActiveDocument.Document)
                .OfCategory(BuiltInCategory.OST_Rooms);

            var rooms = new List<RevitHandle>();
            foreach (Room room in collector)
            {
                rooms.Add(new RevitHandle { Handle = room });
            }

            return rooms;
        }
        public IntPtr MainWindowHandle => ActiveDocument?.Application?.MainWindowHandle ?? IntPtr.Zero;
        /// <summary>
        /// Without a document, a default rectangle is converted, which gives a zero-sized rectangle
        /// at the origin.
        /// </summary>
        public System.Drawing.Rectangle MainWindowRectangle => RevitRectToWindowsRect(ActiveDocument?.Application.MainWindowExtents ?? new Rectangle());

        /// <summary>
        /// Throws if the handle is not a Room; null when the parameter is absent.
        /// </summary>
        public string GetRoomParameterValue(RevitHandle room, RevitHandle parameter)
        {
            return GetRoomParameterByDefinitionOrGuid((Room)room.Handle, parameter)?.AsString();
        }

        public string GetProjectParameterValue(Guid parameter)
        {
            return ActiveDocument?.Document.ProjectInformation.get_Parameter(parameter)?.AsString();
        }

        /// <summary>
        /// The document passed back by the external event is ignored because the action works on
        /// ActiveDocument; name and requestId are passed through to DynamicExternalEvent.
        /// </summary>
        public void StartTransaction(Func<bool> action, string name, string requestId)
        {
            if (ActiveDocument?.Document == null)
            {
                throw new InvalidOperationException("No active document");
            }

            DynamicExternalEvent.Execute(ActiveDocument.Document, doc => action(), name, requestId);
        }

        /// <summary>
        /// Appends the full exception text after a blank line to the localized message prefix and
        /// shows it in a Revit task dialog.
        /// </summary>
        public void ShowStartupException(Exception exception)
        {
            string errorTitle = Translations.GetString("plugin.revit.startup-exception.title");
            string errorMessagePrefix = Translations.GetString("plugin.revit.startup-exception.message");
            string errorMessage = errorMessagePrefix + "\n\n" + exception;
            TaskDialog.Show(errorTitle, errorMessage);
        }
    }
}
