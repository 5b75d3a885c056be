using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using EvdeRa;
using SyroVel;
using System.Collections.Generic;
using System.Linq;

namespace EvdeZo.Tests
{
    /// <summary>
    /// A stand-in document with a level, a phase and a view, and an App started on it as the ribbon
    /// command starts it; Core.webhost is that App.
    /// </summary>
    sealed class Model
    {
        public readonly Document Document;
        public readonly Level Level;
        public readonly Phase Phase;
        public readonly UIDocument UIDocument;
        public readonly App App = new App();

        public Model(string title = "Model", bool isLinked = false)
        {
            Document = new Document(title, isLinked);
            Level = new Level(Document, "Level 1");
            Phase = new Phase(Document, "New Construction");
            UIDocument = new UIDocument(Document, new View(Document, Phase));
            App.StartingWebview(new ExternalCommandData(new UIApplication(UIDocument)));
            Core.webhost = App;
        }

        public Room PlacedRoom(string name)
        {
            // NewRoom with a level gives a placed room, one with a location and a level id, unlike
            // NewRoom(Phase).
            var room = Document.Create.NewRoom(Level);
            room.Name = name;
            return room;
        }

        /// <summary>
        /// This payload holds a single room, linking its UniqueId to the given generated identifier
        /// and name.
        /// </summary>
        public static BBR_ConnectRoomsPayload Connect(Room room, string generatedIdentifier, string name) => new BBR_ConnectRoomsPayload
        {
            rooms = new[] { new BBR_ConnectRoomsPayload.ConnectRevitRoom { revitId = room.UniqueId, generatedIdentifier = generatedIdentifier, name = name } }
        };

        /// <summary>
        /// Single throws unless App returns exactly one parameter for the name, so a missing or
        /// ambiguous name fails the test.
        /// </summary>
        public RevitHandle Parameter(string name) => App.GetRoomParameters(new HashSet<object> { name }).Single().revitHandle;

        /// <summary>
        /// The room is passed to App wrapped in a RevitHandle, together with the parameter handle
        /// found by name.
        /// </summary>
        public string Value(Room room, string parameterName) => App.GetRoomParameterValue(new RevitHandle { Handle = room }, Parameter(parameterName));
    }
}
