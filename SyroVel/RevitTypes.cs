/*
 * Holds the enums and small structs passed between the web page, Core and the host.
 */
using System;
using System.Collections.Generic;
using SyroVel.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SyroVel
{
  /// <summary>
  /// Action names received from the page; the window's message handler rejects unknown and exit
  /// before dispatching.
  /// </summary>
  public enum BB2RevitActions
  {
    unknown,
    ready,
    notready,
    exit,
    connectedModel,
    rooms,
    createRooms,
    connectRooms,
    roomParameterSelection,
    roomParameterSync,
  }

  /// <summary>
  /// Action names sent to the page; PostMessage serializes them by name, so renaming a member
  /// changes what the page receives.
  /// </summary>
  public enum Wv2SendAction
  {
    models,
    selection,
    userError,
    error,
    rooms,
    roomParameterSelection,
    success,
  }

  public enum BBR_UserError
  {
    cancelled,
    noActivePhase,
    parameterNotCreated,
    parameterNotSet,
  }

  public enum RoomParameterType
  {
    Unsupported,
    String,
    Boolean
  }

  public enum RoomParameterCategory
  {
    Identity = 0,
    Constraint = 1,
  }

  public struct RoomParameterDescription
  {
    public string name;
    public RevitHandle revitHandle;
    public RoomParameterType type;
  }

  public struct RevitParameterStatus
  {
    public required RoomParameterDescription[] revitDefinitions;
    public required IEnumerable<BBR_ParameterSchema> toAdd;
    public required Dictionary<Guid, BBR_ParameterSchema> toKeep;
    public required List<RevitHandle> toDeleteDefinitionOrGuid;
  }
}
