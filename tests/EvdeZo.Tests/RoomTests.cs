/*
 * Tests room listing, linking rooms to identifiers, creating unplaced rooms, reading the current
 * selection and saving the connected model. Links are written with the static Core calls and read
 * back through model.App. Order matters: in the link tests the save lands in the link model
 * because it runs before the host Model is built. The "Core" collection keeps these classes from
 * running in parallel.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using SyroVel;
using Xunit;

namespace EvdeZo.Tests
{
    [Collection("Core")]
    public class RoomTests
    {
        [Fact]
        public void RoomsListNameNumberLevelOfPlacedRoomsAndLinkedIdentifier()
        {
            var model = new Model();
            var kitchen = model.PlacedRoom("Kitchen");
            // Created with only a phase and no placement, so the listing must show it with a null
            // level.
            var hall = model.Document.Create.NewRoom(model.Phase);
            hall.Name = "Hall";
            Assert.True(Core.ConnectRooms(Model.Connect(kitchen, "id-1", "Kitchen")));

            // Passing the BB ID parameter makes the listing fill generatedIdentifier; Hall has no
            // value and gets null.
            var rooms = model.App.GetRooms(model.Parameter("BB ID")).ToArray();

            Assert.Equal(new[] { "Kitchen", "Hall" }, rooms.Select(room => room.name));
            // Rooms are numbered in creation order.
            Assert.Equal(new[] { "1", "2" }, rooms.Select(room => room.number));
            Assert.Equal(new[] { "Level 1", null }, rooms.Select(room => room.level));
            Assert.Equal(new[] { "id-1", null }, rooms.Select(room => room.generatedIdentifier));
            // revitId is the room's UniqueId.
            Assert.Equal(hall.UniqueId, rooms[1].revitId);
        }

        [Fact]
        public void ConnectRoomsLinksUnlinksAndRefusesAnUnknownRoom()
        {
            var model = new Model();
            var room = model.PlacedRoom("Kitchen");

            // Connecting writes the identifier and brief name to the room's parameters and sets BB
            // Synced to "No".
            Assert.True(Core.ConnectRooms(Model.Connect(room, "id-1", "Brief kitchen")));
            Assert.Equal("id-1", model.Value(room, "BB ID"));
            Assert.Equal("Brief kitchen", model.Value(room, "BB Name"));
            Assert.Equal("No", model.Value(room, "BB Synced"));

            // A null identifier unlinks: both parameters are cleared and the room keeps its own
            // name, not the brief name.
            Assert.True(Core.ConnectRooms(Model.Connect(room, null, "Brief kitchen")));
            Assert.Null(model.Value(room, "BB ID"));
            Assert.Null(model.Value(room, "BB Name"));
            Assert.Equal("Kitchen", model.App.GetRooms(null).Single().name);

            var unknown = Model.Connect(room, "id-2", "Hall");
            // A revitId that matches no room makes the whole call return false.
            unknown.rooms[0].revitId = "no-such-room";
            Assert.False(Core.ConnectRooms(unknown));
        }

        [Fact]
        public void CreateUnplacedRoomsSkipsEntriesWithoutNameOrIdentifier()
        {
            var model = new Model();
            RevitHandle[] created = null;

            // The callback gets a create function and returns its own result; create returns null
            // for entries it skips.
            Assert.True(model.App.StartCreateUnplacedRooms("request", create =>
            {
                created = new[]
                {
                    create(new BBR_CreateRoomsPayload.BBR_CreateRoom { name = "Kitchen", generatedIdentifier = "id-1" }),
                    create(new BBR_CreateRoomsPayload.BBR_CreateRoom { name = "", generatedIdentifier = "id-2" }),
                    create(new BBR_CreateRoomsPayload.BBR_CreateRoom { name = "Hall", generatedIdentifier = null }),
                };
                return true;
            }));

            // An empty name and a null identifier are each enough to skip an entry.
            Assert.Null(created[1]);
            Assert.Null(created[2]);
            var room = Assert.IsType<Room>(created[0].Handle);
            // The room has no Location because it is unplaced.
            Assert.Null(room.Location);
            Assert.Equal("Kitchen", model.App.GetRooms(null).Single().name);
        }

        [Fact]
        public void SelectedRoomIsTheFirstReferenceAndALinkedRoomIsReadThroughItsLink()
        {
            var link = new Model("Link", isLinked: true);
            var linkedRoom = link.Document.Create.NewRoom(new Level(link.Document, "Deck"));
            linkedRoom.Name = "Linked office";
            var model = new Model();
            var room = model.PlacedRoom("Kitchen");
            var instance = new RevitLinkInstance(model.Document, new RevitLinkType(model.Document, link.Document, LinkedFileStatus.Loaded));
            var selection = model.UIDocument.Selection;

            // Only the first reference counts, so the room is returned even though a level follows
            // it.
            selection.SetReferences(new[] { new Reference(room), new Reference(model.Level) });
            Assert.Equal(room.UniqueId, model.App.GetSelectedRoom(null).revitId);

            // A reference through a link instance is read from the linked document, so its name
            // and level come from the link.
            selection.SetReferences(new[] { new Reference(instance, linkedRoom) });
            var selected = model.App.GetSelectedRoom(null);
            Assert.Equal("Linked office", selected.name);
            // The level's id names the host's room "Kitchen" in the active document.
            Assert.Equal("Deck", selected.level);

            // With a level first, the result is null even though a room follows.
            selection.SetReferences(new[] { new Reference(model.Level), new Reference(room) });
            Assert.Null(model.App.GetSelectedRoom(null));
        }
    }

    [Collection("Core")]
    public class ConnectedModelTests
    {
        /// <summary>
        /// The parameter guid passed to every GetConnectedModel call in this class.
        /// </summary>
        static readonly Guid LinkModelParameterGuid = new Guid("AAFBDB7A-F4DF-43D3-A66C-8865B76028A2");

        [Fact]
        public void SavedModelIsReadBackAndNullUnlinksIt()
        {
            var model = new Model();

            Core.SaveConnectedModel(new BBR_ConnectedModelPayload { projectId = "project-1", projectName = "School" });
            var connected = model.App.GetConnectedModel(LinkModelParameterGuid, out var modelCount);

            Assert.Equal("School", connected.projectName);
            // Only the host exists, so the count is 1, and the model was found in the host, so it
            // is not read-only.
            Assert.Equal(1, modelCount);
            Assert.False(model.App.CurrentModelIsReadOnly);

            // Saving null removes the link, so nothing is read back.
            Core.SaveConnectedModel(null);
            Assert.Null(model.App.GetConnectedModel(LinkModelParameterGuid, out _));
        }

        [Fact]
        public void EveryLinkCountsAndAModelFoundInALoadedLinkIsReadOnly()
        {
            var link = new Model("Link", isLinked: true);
            Core.SaveConnectedModel(new BBR_ConnectedModelPayload { projectId = "project-1" });
            var model = new Model();
            new RevitLinkInstance(model.Document, new RevitLinkType(model.Document, link.Document, LinkedFileStatus.Loaded));
            // An unloaded link with no document still adds to the model count.
            new RevitLinkInstance(model.Document, new RevitLinkType(model.Document, null, LinkedFileStatus.Unloaded));

            var connected = model.App.GetConnectedModel(LinkModelParameterGuid, out var modelCount);

            Assert.Equal("project-1", connected.projectId);
            // The host plus both links, loaded or not, gives 3.
            Assert.Equal(3, modelCount);
            // Read-only because the connected model was found in a loaded link and not in the
            // host.
            Assert.True(model.App.CurrentModelIsReadOnly);
        }
    }
}
