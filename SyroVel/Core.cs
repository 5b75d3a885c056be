/*
 * Connects a web view to the model reached through webhost. Incoming requests call the internal
 * methods, and every reply or error goes out as a WebViewWindow.PostMessage raised on the
 * PostMessage event. Lasting state is kept in the model itself: JSON text in two project
 * parameters (the connected model and the saved room-parameter selection), plus per-room
 * identifier, name and synced values. The static fields only cache parameter handles and the
 * current model. Write paths first call EnsureParametersExist so the three room handles are set,
 * and a parameter sync runs as status diff, deletes, creates, saves the selection, then updates
 * every room.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Linq;
using Microsoft.Web.WebView2.Wpf;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SyroVel.Views;

namespace SyroVel
{
    public class Core
    {
        #region Properties & Members

        /// <summary>
        /// Every room, parameter and model method dereferences this field, so it must be assigned
        /// before any of them is called.
        /// </summary>
        public static IWebHost webhost;

        /// <summary>
        /// Cached connected-model payload, set by LoadConnectedModelPayload and SaveConnectedModel.
        /// While it is null, SendSelectionToWebview returns without sending.
        /// </summary>
        static BBR_ConnectedModelPayload currentModel;

        /// <summary>
        /// Starts as the default struct, so url and profile are null until LoadConfig reads the
        /// file.
        /// </summary>
        public static AppConfig Config = default(AppConfig);

        public struct AppConfig
        {
            public string url;
            public string profile;
        }

        /// <summary>
        /// Keys of the two project parameters: the first stores the connected model as JSON, the
        /// second stores RoomParameterSaveData as JSON.
        /// </summary>
        private static readonly Guid BBR_LinkModelParameterGuid = new Guid("AAFBDB7A-F4DF-43D3-A66C-8865B76028A2");
        private static readonly Guid BBR_RoomParametersParameterGuid = new Guid("68BB1BD2-CDB8-41F3-888A-A26F14008139");
        /// <summary>
        /// LoadConfig looks for this file in the parent of the folder that holds the executing
        /// assembly.
        /// </summary>
        public const string CONFIG_FILE = "evdezo.json";
        public const string REVIT_YEAR = "2024";
        const string BBR_LinkModelParameterName = "EvdeZo Model";
        const string BBR_RoomParametersParameterName = "EvdeZo RoomParameters";
        /// <summary>
        /// Names of the three per-room parameters. EnsureParametersExist creates them, and
        /// LookupDefaultRoomParameters finds them again by name.
        /// </summary>
        const string BBR_RoomIdParameterName = "BB ID";
        const string BBR_RoomNameParameterName = "BB Name";
        const string BBR_RoomSyncedParameterName = "BB Synced";
        /// <summary>
        /// Synced values: rooms get Yes when their identifier is found in the sync values, and No
        /// when they are connected, cleared or not found.
        /// </summary>
        const string SYNCED_NO = "No";
        const string SYNCED_YES = "Yes";
        /// <summary>
        /// Filled by EnsureParametersExist or LookupDefaultRoomParameters. Before either runs they
        /// are null and are passed to webhost as null.
        /// </summary>
        private static RevitHandle BBR_RoomIdParameterDefinition;
        private static RevitHandle BBR_RoomNameParameterDefinition;
        private static RevitHandle BBR_RoomSyncedParameterDefinition;

        /// <summary>
        /// Key inside a room's value dictionary that carries the room name rather than a parameter
        /// id.
        /// </summary>
        const string SyncParameterNameValueKey = "name";
        /// <summary>
        /// SyncRoomParameters adds this prefix to every schema name that lacks it, so "Area"
        /// becomes "BB Area" while "BB Area" stays unchanged.
        /// </summary>
        const string SyncParameterPrefix = "BB ";
        #endregion Properties & Members

        #region Entrypoint Communication with C# host

        /// <summary>
        /// The only outgoing channel. SendMessage raises it, and with no subscriber a message goes
        /// nowhere without error.
        /// </summary>
        public static event Action<WebViewWindow.PostMessage> PostMessage;
        public static bool IsExecutingEvent { get; set; } = false;

        /// <summary>
        /// The two GetDirectoryName calls climb from the assembly file to its folder and then to
        /// that folder's parent, so X\bin\a.dll leads to X\evdezo.json. A read or parse failure
        /// leaves Config unassigned, because the assignment happens only after Deserialize returns.
        /// ViewModel.Create runs either way.
        /// </summary>
        public static void LoadConfig(string revitVersion)
        {
            var assemblyFolder = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            var appDataFilePath = Path.Combine(assemblyFolder, Core.CONFIG_FILE);

            if (File.Exists(appDataFilePath))
            {
                try
                {
                    using (StreamReader file = File.OpenText(appDataFilePath))
                    using (var reader = new JsonTextReader(file))
                    {
                        var serializer = JsonSerializer.Create();
                        Config = serializer.Deserialize<AppConfig>(reader);
                    }

                }
                catch { }
            }

            ViewModel.Create(Config.url, revitVersion);
        }

        /// <summary>
        /// An exception that was never thrown has an empty StackTrace. In that case the overload
        /// that captures the current call stack is used; otherwise the full e.ToString() becomes
        /// the context.
        /// </summary>
        public static void SendException(Exception e, string id)
        {
            if (string.IsNullOrEmpty(e.StackTrace))
            {
                SendError(e.Message, id);
            }
            else
            {
                SendError(e.Message, e.ToString(), id);
            }
        }
        public static void SendUserError(BBR_UserError key, string id)
        {
            // StackTrace(1, true) skips this frame, so the context starts at the caller and
            // includes file and line data where available.
            SendUserError(key, new StackTrace(1, true).ToString(), id);
        }
        public static void SendUserError(BBR_UserError key, string context, string id)
        {
            BBR_UserErrorPayload message = new BBR_UserErrorPayload()
            {
                key = key,
                context = context
            };

            SendMessage(new WebViewWindow.PostMessage(id, Wv2SendAction.userError, message));
        }

        public static void SendError(string message, string id)
        {
            SendError(message, new StackTrace(1, true).ToString(), id);
        }
        public static void SendError(string message, string context, string id)
        {
            BBR_ErrorPayload errorMessage = new BBR_ErrorPayload()
            {
                message = message,
                context = context
            };

            SendMessage(new WebViewWindow.PostMessage(id, Wv2SendAction.error, errorMessage));
        }

        public static void SendMessage(string id, Wv2SendAction action, object args)
        {
            SendMessage(new WebViewWindow.PostMessage(id, action, args));
        }

        /// <summary>
        /// Every Send overload ends here.
        /// </summary>
        public static void SendMessage(WebViewWindow.PostMessage message)
        {
            PostMessage?.Invoke(message);
        }

        #endregion Entrypoint Communication with C# host

        #region Connect rooms

        /// <summary>
        /// Runs all create calls inside one EditParameterDefinitions callback. The callback
        /// overwrites the three static room handles with the results of CreateRevitRoomParameter,
        /// so later writes use these handles.
        /// </summary>
        private static void EnsureParametersExist()
        {
            webhost.EditParameterDefinitions(() =>
            {
                webhost.CreateProjectParameter(BBR_LinkModelParameterGuid, BBR_LinkModelParameterName);
                webhost.CreateProjectParameter(BBR_RoomParametersParameterGuid, BBR_RoomParametersParameterName);
                BBR_RoomIdParameterDefinition = webhost.CreateRevitRoomParameter(BBR_RoomIdParameterName, true, RoomParameterCategory.Identity, RoomParameterType.String).Handle;
                BBR_RoomNameParameterDefinition = webhost.CreateRevitRoomParameter(BBR_RoomNameParameterName, false, RoomParameterCategory.Identity, RoomParameterType.String).Handle;
                BBR_RoomSyncedParameterDefinition = webhost.CreateRevitRoomParameter(BBR_RoomSyncedParameterName, false, RoomParameterCategory.Identity, RoomParameterType.String).Handle;
                return true;
            });
        }

        /// <summary>
        /// Replies with the distinct, non-empty generated identifiers of all rooms plus the saved
        /// selection. For rooms with identifiers "a", "a", "" and null, the reply holds only ["a"].
        /// If the saved JSON is missing or unparsable, metadata and selection are sent as null.
        /// </summary>
        internal static void SendRoomParameterSelection(string id)
        {
            var rooms = webhost.GetRooms(BBR_RoomIdParameterDefinition);
            // A missing document and a read-only model produce the same error.
            if (rooms == null || webhost.CurrentModelIsReadOnly)
            {
                SendError("No active document or readonly model.", id);
                return;
            }

            HashSet<string> generatedIdentifiers = new(rooms.Where(room => !string.IsNullOrEmpty(room.generatedIdentifier)).Select(room => room.generatedIdentifier));

            BBR_RoomParameterSelection result = new BBR_RoomParameterSelection()
            {
                generatedIdentifiers = generatedIdentifiers.ToArray()
            };

            var selection = Deserialize<RoomParameterSaveData>(webhost.GetProjectParameterValue(BBR_RoomParametersParameterGuid));


            result.metadata = selection?.metadata;
            // Each saved entry is reduced to its evdezoId and requirementType. The Guid keys and
            // parameter names are not sent.
            result.selection = selection?.selection.Select(x => new BBR_ParameterIdentification
            {
                evdezoId = x.Value.evdezoId,
                requirementType = x.Value.requirementType
            }).ToArray();

            SendMessage(id, Wv2SendAction.roomParameterSelection, result);
        }
        #endregion Connect rooms

        #region Selection & model handling
        /// <summary>
        /// When the link parameter holds a model, the room handles are refreshed and the selection
        /// is sent even with no room selected. Otherwise the document title and modelCount are sent
        /// so the web view can offer a connection.
        /// </summary>
        internal static void LoadConnectedModelPayload(string id)
        {
            currentModel = webhost.GetConnectedModel(BBR_LinkModelParameterGuid, out var modelCount);
            if (currentModel != null)
            {

                LookupDefaultRoomParameters();
                SendSelectionToWebview(false, id);
            }
            else
            {
                BBR_ModelsPayload message = new BBR_ModelsPayload()
                {
                    name = webhost.DocumentTitle,
                    modelCount = modelCount,
                };

                SendMessage(id, Wv2SendAction.models, message);
            }
        }

        /// <summary>
        /// Asks webhost for definitions by name and replaces a cached handle only when both name
        /// and type match. A definition of another type keeps the previous handle, since continue
        /// skips to the next parameter.
        /// </summary>
        static void LookupDefaultRoomParameters()
        {
            var parameters = webhost.GetRoomParameters(new HashSet<object>()
            {
                 BBR_RoomNameParameterName,
                 BBR_RoomIdParameterName,
                 BBR_RoomSyncedParameterName
            });

            foreach (var parameter in parameters)
            {
                switch (parameter.name)
                {
                    case BBR_RoomNameParameterName:
                        if (parameter.type != RoomParameterType.String) continue;
                        BBR_RoomNameParameterDefinition = parameter.revitHandle;
                        break;
                    case BBR_RoomIdParameterName:
                        if (parameter.type != RoomParameterType.String) continue;
                        BBR_RoomIdParameterDefinition = parameter.revitHandle;
                        break;
                    case BBR_RoomSyncedParameterName:
                        if (parameter.type != RoomParameterType.Boolean) continue;
                        BBR_RoomSyncedParameterDefinition = parameter.revitHandle;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// SelectionChanged passes true, so selection events without a room send nothing.
        /// LoadConnectedModelPayload passes false, so a payload with a null room is still sent.
        /// </summary>
        internal static void SendSelectionToWebview(bool onlySendIfRoom, string id)
        {
            if (currentModel == null) return;
            var room = webhost.GetSelectedRoom(BBR_RoomIdParameterDefinition);
            if (onlySendIfRoom && room == null)
            {
                return;
            }
            SendSelectionFromRoom(room, id);
        }

        internal static void SendSelectionFromRoom(BBR_Room room, string id)
        {
            BBR_ConnectedModelSelectionPayload result = new BBR_ConnectedModelSelectionPayload()
            {
                name = webhost.DocumentTitle,
                connectedModel = currentModel,
                readOnly = webhost.CurrentModelIsReadOnly,
                room = room,
            };

            SendMessage(id, Wv2SendAction.selection, result);
        }
        #endregion

        #region Rooms: Get, Send, Connect

        /// <summary>
        /// Stops at the first entry with no revitId, an unknown room or a failed identifier write,
        /// and returns false. Rooms handled before that point keep their changes.
        /// </summary>
        internal static bool ConnectRooms(BBR_ConnectRoomsPayload payload)
        {
            EnsureParametersExist();

            foreach (var connectRevitRoom in payload.rooms)
            {
                if (string.IsNullOrEmpty(connectRevitRoom?.revitId)) return false;

                var roomHandle = webhost.GetRoom(connectRevitRoom.revitId);
                if (roomHandle == null) return false;
                if (!webhost.SetRoomParameterValue(roomHandle, BBR_RoomIdParameterDefinition, connectRevitRoom.generatedIdentifier))
                    return false;

                // A null generatedIdentifier also passes a null name. For example, {revitId "12",
                // generatedIdentifier null, name "Office"} leaves room 12 with no identifier, no
                // name and Synced "No".
                ClearRoomParameters(roomHandle, connectRevitRoom.generatedIdentifier != null ? connectRevitRoom.name : null);
            }
            return true;
        }

        /// <summary>
        /// A null room list is read as no open model.
        /// </summary>
        internal static void SendRooms(string id)
        {
            var rooms = webhost.GetRooms(BBR_RoomIdParameterDefinition);

            if (rooms == null)
            {
                Core.SendError("No open revit model", id);
                return;
            }

            BBR_RoomsPayload result = new BBR_RoomsPayload()
            {
                rooms = rooms.ToArray()
            };

            SendMessage(id, Wv2SendAction.rooms, result);
        }

        /// <summary>
        /// webhost supplies the room factory, and ProgressWindow.Run calls the callback once per
        /// payload entry. The returned value is whatever StartCreateUnplacedRooms returns.
        /// </summary>
        internal static bool CreateRooms(string requestId, BBR_CreateRoomsPayload payload)
        {
            EnsureParametersExist();

            return webhost.StartCreateUnplacedRooms(requestId, WebhostCreateUnplacedRoom =>
            {
                return ProgressWindow.Run(webhost.MainWindowHandle, webhost.MainWindowRectangle, "create-rooms", payload.rooms, roomParams =>
                {
                    RevitHandle roomHandle = WebhostCreateUnplacedRoom(roomParams);
                    // The factory skips an entry with no name or identifier and gives null for it.
                    if (roomHandle == null) return;

                    // The identifier and name writes are not checked, unlike the writes during a
                    // sync.
                    webhost.SetRoomParameterValue(roomHandle, BBR_RoomIdParameterDefinition, roomParams.generatedIdentifier);
                    webhost.SetRoomParameterValue(roomHandle, BBR_RoomNameParameterDefinition, roomParams.name);
                });
            }
            );
        }
        #endregion Rooms: Get, Send, Connect

        #region Room parameters, change/remove/sync/get

        /// <summary>
        /// Compares the saved selection (Guid to schema) with the incoming schema and with the
        /// definitions the host finds by name or Guid. toKeep holds saved entries whose name is
        /// still in the schema and whose Guid still exists. toDelete holds every definition with a
        /// string handle plus every definition whose name is not in the schema. toAdd holds schema
        /// entries that match no saved Guid definition by name. Example: saved {g1: "BB Area"},
        /// schema ["BB Area", "BB Use"], host has g1 gives toKeep g1, toAdd "BB Use", and nothing
        /// to delete.
        /// </summary>
        static RevitParameterStatus GetRevitParameterStatus(BBR_ParameterSchema[] parametersFromBB = null)
        {
            var oldDataJson = webhost.GetProjectParameterValue(BBR_RoomParametersParameterGuid);
            var oldParams = Deserialize<RoomParameterSaveData>(oldDataJson)?.selection ?? new();

            // With no schema, the name set is empty, so only the saved Guids are queried and
            // toKeep ends up empty.
            parametersFromBB ??= Array.Empty<BBR_ParameterSchema>();
            HashSet<string> bbSchemaNames = new(parametersFromBB.Select(x => x.name));

            // Two schema entries named "BB Area" give a set of 1 against an array of 2, which
            // throws.
            if (bbSchemaNames.Count != parametersFromBB.Length) throw new Exception("Duplicate names in EvdeZo parameters");

            HashSet<object> namesOrGuids = new(bbSchemaNames); namesOrGuids.UnionWith(oldParams.Keys.Cast<object>());

            var revitDefinitions = webhost.GetRoomParameters(namesOrGuids);

            HashSet<Guid> existingGuids = new(revitDefinitions.Where(parameter => parameter.revitHandle.Handle is Guid).Select(parameter => (Guid)parameter.revitHandle.Handle));

            var toKeep = oldParams.Where(parameter =>
                bbSchemaNames.Contains(parameter.Value.name) &&
                existingGuids.Contains(parameter.Key)).ToDictionary(old => old.Key, old => old.Value);

            // Remove deleted EvdeZo parameters
            List<RevitHandle> toDeleteDefinitionOrGuid =
            new(revitDefinitions.Where(parameter => parameter.revitHandle.Handle is string).Select(parameter => parameter.revitHandle));

            toDeleteDefinitionOrGuid.AddRange(revitDefinitions.Where(parameter => !bbSchemaNames.Contains(parameter.name)).Select(parameter => parameter.revitHandle));

            string[] existingGuidRoomParameterNames =
                revitDefinitions.Select(parameter => parameter.revitHandle.Handle is Guid id ? oldParams[id].name : null)
                .Where(parameter => parameter != null).ToArray();

            var toAdd = parametersFromBB.Where(parameter => !existingGuidRoomParameterNames.Contains(parameter.name));

            return new RevitParameterStatus()
            {
                revitDefinitions = revitDefinitions,
                toAdd = toAdd,
                toKeep = toKeep,
                toDeleteDefinitionOrGuid = toDeleteDefinitionOrGuid,
            };
        }

        /// <summary>
        /// Uses only revitDefinitions from a schema-less status, meaning the saved-selection
        /// parameters the host still has. It clears each of them except the identifier handle, then
        /// writes the name and "No". Always returns true.
        /// </summary>
        private static bool ClearRoomParameters(RevitHandle room, string name)
        {
            var status = GetRevitParameterStatus();
            foreach (var parameter in status.revitDefinitions)
            {
                if (parameter.revitHandle != BBR_RoomIdParameterDefinition)
                {
                    webhost.SetRoomParameterValue(room, parameter.revitHandle, null);
                }
            }
            webhost.SetRoomParameterValue(room, BBR_RoomNameParameterDefinition, name);
            webhost.SetRoomParameterValue(room, BBR_RoomSyncedParameterDefinition, SYNCED_NO);
            return true;
        }

        /// <summary>
        /// Runs in this order: ensure the base parameters, prefix the names (this changes the
        /// incoming schema objects), compute the status, delete, create in one edit block, save the
        /// selection, then update every room. A created parameter without a Guid throws out of the
        /// edit callback, before the selection is saved.
        /// </summary>
        internal static bool SyncRoomParameters(BBR_RoomParameterSync parameters)
        {
            EnsureParametersExist();

            foreach (var item in parameters.schema)
            {
                if (!item.name.StartsWith(SyncParameterPrefix)) item.name = SyncParameterPrefix + item.name;
            }

            RevitParameterStatus status = GetRevitParameterStatus(parameters.schema);

            RoomParameterSaveData toSave = new()
            {
                metadata = parameters.metadata,
                selection = status.toKeep,
            };

            Dictionary<RevitHandle, BBR_ParameterSchema> parametersToUpdate = toSave.selection.ToDictionary(x => new RevitHandle() { Handle = x.Key }, x => x.Value);

            foreach (RevitHandle toDelete in status.toDeleteDefinitionOrGuid)
            {
                webhost.RemoveParameter(toDelete);
            }

            webhost.EditParameterDefinitions(() =>
            {
                foreach (var toAdd in status.toAdd)
                {
                    // Entries of type name get no parameter, because the room name is written
                    // through SyncRoomName.
                    if (toAdd.requirementType == BBR_ParameterIdentification.RequirementType.name) continue;
                    CreatedRoomParameter createdRoomParameter = webhost.CreateRevitRoomParameter(toAdd.name, true, RoomParameterCategory.Constraint, RoomParameterType.String);
                    // Webhosts can either return Guid or a project parameter name here.
                    Guid? newParameterGuid = createdRoomParameter.Guid;
                    if (!newParameterGuid.HasValue)
                    {
                        throw new BBR_Exception(BBR_UserError.parameterNotCreated, toAdd.name);
                    }
                    toSave.selection[newParameterGuid.Value] = toAdd;
                    parametersToUpdate[new RevitHandle() { Handle = newParameterGuid }] = toAdd;
                }
                return true;
            });

            // The saved selection is toKeep plus every newly created Guid.
            webhost.SetProjectParameterValue(BBR_RoomParametersParameterGuid, JsonConvert.SerializeObject(toSave));

            return UpdateRoomParametersWithProgressbar(parameters, parametersToUpdate);
        }

        /// <summary>
        /// Visits every room, or none when GetRooms returns null. Example: with values {"g1":
        /// {"e7": "12", "name": "Office"}}, a room with identifier g1 gets "12", the name Office
        /// and "Yes". A room with identifier g2 gets null for e7 and "No". Any failed write throws
        /// a BBR_Exception naming that parameter.
        /// </summary>
        private static bool UpdateRoomParametersWithProgressbar(
            BBR_RoomParameterSync parameters,
            Dictionary<RevitHandle, BBR_ParameterSchema> parametersToUpdate)
        {
            var allRevitRooms = webhost.GetRooms()?.ToArray() ?? Array.Empty<RevitHandle>();

            return ProgressWindow.Run(webhost.MainWindowHandle, webhost.MainWindowRectangle, "room-parameters-sync", allRevitRooms, room =>
            {
                var evdeZoId = webhost.GetRoomParameterValue(room, BBR_RoomIdParameterDefinition);

                // Dictionary lookups throw on a null key, so a room without an identifier is
                // looked up as "".
                var foundRoom = parameters.values.TryGetValue(evdeZoId ?? "", out var roomValue);

                foreach (var item in parametersToUpdate)
                {
                    string parameterValue = null;
                    // TryGetValue leaves null when the key is missing, so an absent value clears
                    // the parameter.
                    if (foundRoom) roomValue?.TryGetValue(item.Value.evdezoId, out parameterValue);
                    if (!webhost.SetRoomParameterValue(room, item.Key, parameterValue))
                    {
                        throw new BBR_Exception(BBR_UserError.parameterNotSet, item.Value.name);
                    }
                }

                if (foundRoom)
                {
                    // The room name is read from the "name" key of the room's values, and a
                    // missing key or a null entry passes null.
                    string nameValue = null;
                    roomValue?.TryGetValue(SyncParameterNameValueKey, out nameValue);
                    if (!webhost.SyncRoomName(room, BBR_RoomNameParameterDefinition, nameValue))
                    {
                        throw new BBR_Exception(BBR_UserError.parameterNotSet, BBR_RoomNameParameterName);
                    }
                }

                if (!webhost.SetRoomParameterValue(room, BBR_RoomSyncedParameterDefinition, foundRoom ? SYNCED_YES : SYNCED_NO))
                {
                    throw new BBR_Exception(BBR_UserError.parameterNotSet, BBR_RoomSyncedParameterName);
                }
            });
        }
        #endregion Room parameters, change/remove/sync/get

        /// <summary>
        /// A null argument stores null, which disconnects the model. The cache is updated after the
        /// write.
        /// </summary>
        internal static void SaveConnectedModel(BBR_ConnectedModelPayload args)
        {
            EnsureParametersExist();
            webhost.SetProjectParameterValue(BBR_LinkModelParameterGuid, args == null ? null : JsonConvert.SerializeObject(args));
            currentModel = args;
        }

        /// <summary>
        /// Unsolicited messages carry an empty id.
        /// </summary>
        public static void SelectionChanged()
        {
            Core.SendSelectionToWebview(true, "");
        }

        public static void ActiveDocumentChanged()
        {
            Core.LoadConnectedModelPayload("");
        }

        /// <summary>
        /// Returns null both for null input and for text that fails to parse, and callers treat
        /// either case as no saved data.
        /// </summary>
        public static T Deserialize<T>(string json) where T : class
        {
            if (json == null) return null;
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch { return null; }
        }
    }

    /// <summary>
    /// Shape of the JSON stored in the room-parameters project parameter, mapping each created
    /// parameter's Guid to its schema.
    /// </summary>
    public class RoomParameterSaveData
    {
        public required BBR_ParameterSyncMetadata metadata;
        public required Dictionary<Guid, BBR_ParameterSchema> selection;
    }

    /// <summary>
    /// Overrides neither Equals nor ==, so dictionary keys and != comparisons compare instances by
    /// reference.
    /// </summary>
    public class RevitHandle
    {
        /// <summary>
        /// Dependent on IWebHost wether this is a Guid or a string.
        /// </summary>
        public required object Handle { get; set; }
    }

    /// <summary>
    /// Guid is set only when the host returns one, and SyncRoomParameters requires it.
    /// </summary>
    public class CreatedRoomParameter
    {
        public Guid? Guid { get; init; }
        public required RevitHandle Handle { get; init; }

    }

    /// <summary>
    /// Carries a user-error key and a context, such as a parameter name. The base message is left
    /// at its default.
    /// </summary>
    public class BBR_Exception : Exception
    {
        public BBR_Exception(BBR_UserError key, string context)
        {
            Key = key;
            Context = context;
        }

        public BBR_UserError Key { get; }
        public string Context { get; }
    }
}
