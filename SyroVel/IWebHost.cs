/*
 * Declares what the embedded web view needs from the host application. That covers reading rooms
 * and the connected model, creating, reading, writing and removing room and project parameters,
 * and reporting the main window and the document. In the shown window code, each edit runs as a
 * Func<bool> callback handed to StartTransaction with a name and the request id. Version selects
 * the configuration and web profile, ShowStartupException reports a failed web view start, and
 * Exit is called when the window closes.
 */
using System;
using System.Collections.Generic;

namespace SyroVel
{
  public interface IWebHost
  {
    BBR_ConnectedModelPayload GetConnectedModel(Guid bbrLinkModelParameterGuid, out int modelCount);
    BBR_Room GetSelectedRoom(RevitHandle roomIdParameterDefinition);
    RevitHandle GetRoom(string revitId);
    BBR_Room GetRoomInfo(RevitHandle room, RevitHandle roomIdParameterDefinition);
    IEnumerable<BBR_Room> GetRooms(RevitHandle roomIdParameterDefinition);
    IEnumerable<RevitHandle> GetRooms();
    /// <summary>
    /// The callback's return value reports whether the edit succeeded; the shown callbacks return
    /// false when the Core operation fails.
    /// </summary>
    void StartTransaction(Func<bool> editAction, string name, string requestId);
    void EditParameterDefinitions(Func<bool> editAction);
    bool CreateProjectParameter(Guid parameterGuid, string parameterName);
    CreatedRoomParameter CreateRevitRoomParameter(string parameter, bool userModifiable, RoomParameterCategory category = RoomParameterCategory.Identity, RoomParameterType type = RoomParameterType.String);
    RoomParameterDescription[] GetRoomParameters(HashSet<object> nameOrGuidFilter);
    bool RemoveParameter(RevitHandle nameGuidOrDefinition);
    bool SyncRoomName(RevitHandle roomHandle, RevitHandle bbrRoomNameParameterDefinition, string bbName);
    bool SetRoomParameterValue(RevitHandle roomHandle, RevitHandle parameter, object value);
    string GetRoomParameterValue(RevitHandle room, RevitHandle parameter);
    bool SetProjectParameterValue(Guid parameter, string value);
    string GetProjectParameterValue(Guid parameter);
    bool StartCreateUnplacedRooms(string requestId, Func<Func<BBR_CreateRoomsPayload.BBR_CreateRoom, RevitHandle>, bool> batch);
    void Exit();
    string Version { get; }
    IntPtr MainWindowHandle { get; }
    System.Drawing.Rectangle MainWindowRectangle { get; }
    string DocumentTitle { get; }
    bool CurrentModelIsReadOnly { get; }
    void ShowStartupException(Exception exception);
  }
}
