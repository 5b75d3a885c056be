/*
 * Data contracts serialized with Newtonsoft.Json for messages between the web view and the host.
 * Receive payloads arrive inside a WvReceiveAction, and send payloads travel in PostMessage. Enums
 * marked with StringEnumConverter travel as their names. Some types are also stored as JSON in
 * project parameters.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SyroVel
{
    #region Send/Receive Actions

    /// <summary>
    /// Envelope of every incoming request. action is read from its name, and payload stays untyped
    /// here.
    /// </summary>
    public class WvReceiveAction
    {
        public required string id;
        [JsonConverter(typeof(StringEnumConverter))]
        public BB2RevitActions action;
        public object payload;
    }

    #region Empty json property classes
    /// <summary>
    /// Marker bases with no fields, separating incoming from outgoing payloads.
    /// </summary>
    public class BBR_BasePayload { }

    public class BBR_BaseSendPayload : BBR_BasePayload { }

    public class BBR_BaseReceivePayload : BBR_BasePayload { }
    #endregion Empty json property classes

    #region Actions: Connect Model

    /// <summary>
    /// Also stored as JSON in the link project parameter and cached as the current model.
    /// </summary>
    public class BBR_ConnectedModelPayload : BBR_BaseReceivePayload
    {
        public string customerId;
        public string projectOriginalId;
        public string projectId;
        public string projectName;
        public string projectVersionId;
        public string projectVersionName;
        public string dateCreated;
        public string accountCreated;
    }

    public class BBR_ConnectedModelSelectionPayload : BBR_BaseSendPayload
    {
        public required string name;
        public BBR_ConnectedModelPayload connectedModel;
        public BBR_Room room;
        public bool readOnly;
    }

    /// <summary>
    /// Sent instead of a selection when no model is connected.
    /// </summary>
    public class BBR_ModelsPayload : BBR_BaseSendPayload
    {
        public string name;
        public int modelCount;
    }

    public class BBR_ErrorPayload : BBR_BaseSendPayload
    {
        public required string message;
        public required string context;
    }

    public class BBR_UserErrorPayload : BBR_BaseSendPayload
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public BBR_UserError key;
        public required string context;
    }
    #endregion Actions: Connect Model

    #region Actions: Create rooms

    /// <summary>
    /// Request received to create a room, including generated identifier and optionally name
    /// </summary>
    public class BBR_CreateRoomsPayload : BBR_BaseReceivePayload
    {
        public required BBR_CreateRoom[] rooms;

        /// <summary>
        /// CreateRooms writes name and generatedIdentifier into each new room.
        /// </summary>
        public class BBR_CreateRoom
        {
            public required string name;
            public required string generatedIdentifier;
        }
    }

    #endregion Actions: Create rooms


    #region Actions: Get/Send rooms

    /// <summary>
    /// generatedIdentifier is empty for rooms that are not connected. SendRoomParameterSelection
    /// filters those out.
    /// </summary>
    public class BBR_Room
    {
        public required string revitId;
        public required string name;
        public required string number;
        public string level;
        public string generatedIdentifier;
    }
    public class BBR_RoomsPayload : BBR_BaseSendPayload
    {
        public required BBR_Room[] rooms;
    }

    public class BBR_ConnectRoomsPayload : BBR_BaseReceivePayload
    {
        public required ConnectRevitRoom[] rooms;

        /// <summary>
        /// A null generatedIdentifier disconnects the room and clears its name.
        /// </summary>
        public class ConnectRevitRoom
        {
            public required string revitId;
            public required string generatedIdentifier;
            public required string name;
        }
    }
    #endregion


    #region Room parameter actions



    #region Shared

    /// <summary>
    /// Stored with the selection and sent back unchanged in BBR_RoomParameterSelection.
    /// </summary>
    public class BBR_ParameterSyncMetadata
    {
        public required string user;
        public required string date;
    }
    #endregion Shared


    public class BBR_ParameterIdentification
    {
        /// <summary>
        /// Entries of type name do not become room parameters during a sync.
        /// </summary>
        public enum RequirementType
        { unknown, attribute, relation, name }

        public required string evdezoId;
        [JsonConverter(typeof(StringEnumConverter))]
        public RequirementType requirementType;
    }

    public class BBR_ParameterSchema : BBR_ParameterIdentification
    {
        /// <summary>
        /// SyncRoomParameters prefixes this name before use, and names must be unique across a
        /// schema.
        /// </summary>
        public required string name;
    }


    public class BBR_RoomParameterSync : BBR_BaseReceivePayload
    {
        public required BBR_ParameterSyncMetadata metadata;
        /// <summary>
        /// Outer key is the room's generated identifier, inner key is evdezoId or "name", and the
        /// value is the text to write.
        /// </summary>
        public required Dictionary<string, Dictionary<string, string>> values;
        public required BBR_ParameterSchema[] schema;
    }


    public class BBR_RoomParameterSelection : BBR_BaseSendPayload
    {
        public BBR_ParameterSyncMetadata metadata;
        public BBR_ParameterIdentification[] selection;
        /// <summary>
        /// Distinct, non-empty identifiers of all rooms in the model.
        /// </summary>
        public required string[] generatedIdentifiers;
    }
    #endregion Room parameter actions
}
#endregion Send/Receive Actions
