/*
 * Tests the room-parameter operations on model.App: creating parameters, looking them up by name
 * or guid, removing them, writing typed values and syncing a room's name. Each test builds its own
 * Model and placed room. Parameters are created through the Create helper, which runs
 * CreateRevitRoomParameter inside an EditParameterDefinitions callback. The xUnit "Core"
 * collection keeps these tests from running in parallel with the other classes that use the static
 * Core.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using SyroVel;
using Xunit;

namespace EvdeZo.Tests
{
    [Collection("Core")]
    public class ParameterTests
    {
        /// <summary>
        /// Captures the callback's result in a local, because the parameter can only be created
        /// inside EditParameterDefinitions. The category is always Constraint, so tests vary only
        /// the name and type.
        /// </summary>
        static CreatedRoomParameter Create(Model model, string name, RoomParameterType type = RoomParameterType.String)
        {
            CreatedRoomParameter created = null;
            model.App.EditParameterDefinitions(() =>
            {
                created = model.App.CreateRevitRoomParameter(name, true, RoomParameterCategory.Constraint, type);
                return true;
            });
            return created;
        }

        [Fact]
        public void RoomParametersMatchByNameOrGuidAndLeaveOutBuiltInAndOtherCategories()
        {
            var model = new Model();
            var room = model.PlacedRoom("Kitchen");
            var area = Create(model, "BB Area");
            var other = Create(model, "BB Other");
            // Created but never asked for, so it must not show up in the lookup.
            Create(model, "BB Unasked");
            var projectGuid = Guid.NewGuid();
            model.App.EditParameterDefinitions(() => model.App.CreateProjectParameter(projectGuid, "BB Project"));
            // Binds the built-in room Name definition to the Rooms category, so the query's "Name"
            // matches a bound room parameter that must still be left out as built-in.
            var rooms = model.Document.Application.Create.NewCategorySet();
            rooms.Insert(model.Document.Settings.Categories.get_Item(BuiltInCategory.OST_Rooms));
            model.Document.ParameterBindings.Insert(room.get_Parameter(BuiltInParameter.ROOM_NAME).Definition, model.Document.Application.Create.NewInstanceBinding(rooms));

            // BB Area is asked for by both name and guid but must come back once; BB Project is
            // asked for by name and guid and must still be excluded.
            var found = model.App.GetRoomParameters(new HashSet<object> { "BB Area", area.Guid.Value, "BB Other", "BB Project", projectGuid, "Name" });

            Assert.Equal(new[] { "BB Area", "BB Other" }, found.Select(parameter => parameter.name));
            // found[0] must hold BB Area's guid as its handle, while found[1] must hold the very
            // object Create returned, because Assert.Same checks reference identity.
            Assert.Equal(area.Guid.Value, found[0].revitHandle.Handle);
            Assert.Same(other.Handle.Handle, found[1].revitHandle.Handle);
            // Both were created with the helper's default String type.
            Assert.All(found, parameter => Assert.Equal(RoomParameterType.String, parameter.type));
        }

        [Fact]
        public void CreateRoomParameterOnlyInsideEditAndGivesTheBoundDefinitionForAKnownName()
        {
            var model = new Model();
            var room = model.PlacedRoom("Kitchen");
            // Set here so the test can check that creating parameters leaves the user's
            // shared-parameter file setting as it was.
            model.Document.Application.SharedParametersFilename = "user-parameters.txt";

            // Creating outside EditParameterDefinitions must throw rather than quietly do nothing.
            Assert.Throws<InvalidOperationException>(() => model.App.CreateRevitRoomParameter("BB Area", true, RoomParameterCategory.Identity));
            var created = Create(model, "BB Area");
            // A second create with a known name gives back the existing bound definition with the
            // same guid and handle object, not a duplicate.
            var again = Create(model, "BB Area");

            Assert.NotNull(room.get_Parameter(created.Guid.Value));
            Assert.Equal(created.Guid, again.Guid);
            Assert.Same(created.Handle.Handle, again.Handle.Handle);
            Assert.Equal("user-parameters.txt", model.Document.Application.SharedParametersFilename);

            // An exception thrown in the callback must propagate, and the next assert shows the
            // filename is restored even then.
            Assert.Throws<ArgumentException>(() => model.App.EditParameterDefinitions(() => throw new ArgumentException()));
            Assert.Equal("user-parameters.txt", model.Document.Application.SharedParametersFilename);
        }

        [Fact]
        public void RemoveParameterByNameGuidOrDefinition()
        {
            var model = new Model();
            var room = model.PlacedRoom("Kitchen");
            Create(model, "BB Name parameter");
            var byGuid = Create(model, "BB Guid parameter");
            var byDefinition = Create(model, "BB Definition parameter");
            // Gives the guid-matched parameter a value on the room, so removal is tested on a
            // parameter that holds data.
            model.App.SetRoomParameterValue(new RevitHandle { Handle = room }, byGuid.Handle, "value");

            // Each of the three handle forms is accepted: a name string, a Guid, and the
            // definition handle from Create.
            Assert.True(model.App.RemoveParameter(new RevitHandle { Handle = "BB Name parameter" }));
            Assert.True(model.App.RemoveParameter(new RevitHandle { Handle = byGuid.Guid.Value }));
            Assert.True(model.App.RemoveParameter(byDefinition.Handle));

            Assert.Empty(model.App.GetRoomParameters(new HashSet<object> { "BB Name parameter", "BB Guid parameter", "BB Definition parameter" }));
            Assert.Null(room.get_Parameter(byGuid.Guid.Value));
        }

        [Fact]
        public void SetRoomParameterValueWritesABoolOnlyToAYesNoParameter()
        {
            var model = new Model();
            var kitchen = model.PlacedRoom("Kitchen");
            var room = new RevitHandle { Handle = kitchen };
            var yesNo = Create(model, "BB Accessible", RoomParameterType.Boolean);
            var text = Create(model, "BB Finish");

            Assert.Equal(RoomParameterType.Boolean, model.App.GetRoomParameters(new HashSet<object> { "BB Accessible" }).Single().type);
            Assert.True(model.App.SetRoomParameterValue(room, yesNo.Handle, true));
            // The cast works because a created parameter's handle holds its Definition.
            Assert.True(kitchen.get_Parameter((Definition)yesNo.Handle.Handle).HasValue);
            // A string is refused for a Yes/No parameter even if it reads "Yes"; the call returns
            // false instead of throwing.
            Assert.False(model.App.SetRoomParameterValue(room, yesNo.Handle, "Yes"));
            Assert.False(model.App.SetRoomParameterValue(room, text.Handle, true));
        }

        [Fact]
        public void SyncRoomNameKeepsANameChangedByHand()
        {
            var model = new Model();
            var room = model.PlacedRoom("Kitchen");
            Core.ConnectRooms(Model.Connect(room, "id-1", "Kitchen"));
            var handle = new RevitHandle { Handle = room };
            var nameParameter = model.Parameter("BB Name");

            // The room's name still equals the linked name "Kitchen", so syncing renames it to
            // "Cuisine".
            Assert.True(model.App.SyncRoomName(handle, nameParameter, "Cuisine"));
            Assert.Equal("Cuisine", model.App.GetRooms(null).Single().name);

            // The name is changed by hand, so it no longer matches the last synced name.
            room.Name = "Office";
            Assert.True(model.App.SyncRoomName(handle, nameParameter, "Salle"));
            // The hand-made name is kept, yet the new name is still written to BB Name and the
            // call reports true.
            Assert.Equal("Office", model.App.GetRooms(null).Single().name);
            Assert.Equal("Salle", model.Value(room, "BB Name"));
        }
    }
}
