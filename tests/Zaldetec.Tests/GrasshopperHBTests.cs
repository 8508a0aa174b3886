/*
 * Loads the Honeybee Grasshopper assembly into the component server, solves a PO_Room component up
 * to its licence error, repeats by hand the id lookup that follows that check, and writes
 * reference goo through a GH_IO chunk and reads it back. Each test that starts with
 * CoreTests.NewDoc gets a fresh document, and ModelEntity.CurrentModel then answers for that
 * document.
 */
using Core;
using Core.Objects;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.Kernel;
using System;
using System.Linq;
using Xunit;
using Zaldetec.HB.GH;

namespace Zaldetec.Tests
{
    /// <summary>
    /// The Grasshopper plug-in of Honeybee objects (004) loaded and solved as the example host does it.
    /// </summary>
    public class GrasshopperHBTests
    {
        [Fact]
        public void AssemblyPriorityLoadsThePlugInAndItsComponents()
        {
            CoreTests.NewDoc();
            // LoadAssembly returns the assembly's info object, so its type shows that the
            // plug-in's info class was found along with the component types.
            var info = Instances.ComponentServer.LoadAssembly(typeof(PO_Room).Assembly);

            Assert.IsType<PollinationHBGHInfo>(info);
            Assert.Contains(typeof(PO_Room), Instances.ComponentServer.ComponentTypes);
            Assert.Contains(typeof(PO_Model), Instances.ComponentServer.ComponentTypes);
        }

        [Fact]
        public void ComponentSolvedFromTheStartStopsAtTheLicenceCheck()
        {
            var doc = CoreTests.NewDoc();
            var room = CoreTests.AddRoom(doc, 0, 4);
            var component = Instances.ComponentServer.CreateComponent(typeof(PO_Room));

            component.SetInput(0, new GH_HBRefBrepObjGoo(room.Id, "Room"));
            // Solving meets the licence check first, so the test expects exactly one error message
            // and nothing on output 0, even though the room given as input is valid.
            component.Solve();

            var error = Assert.Single(component.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Contains("No valid licence", error);
            Assert.Empty(component.GetOutput(0));
        }

        [Fact]
        public void ReferenceParamGivesTheHoneybeeObjectOfItsId()
        {
            var doc = CoreTests.NewDoc();
            var room = CoreTests.AddRoom(doc, 0, 4);
            var param = (Param_HBRefBrepObj)Instances.ComponentServer.CreateComponent(typeof(PO_Room)).Params.Input[0];
            param.PersistentData.Append(new GH_HBRefBrepObjGoo(room.Id, "Room"));

            // Behind the licence check, the component takes the Rhino ids its input holds and asks the model for them.
            var ids = param.PersistentData.OfType<IGH_HBRefObjGoo>().Where(g => g.IsValidRHRef).Select(g => g.RefRhinoID);
            // Only the ids of valid references reach GetHBModel. With one room id, the model holds
            // that room alone and leaves OrphanedFaces null rather than empty.
            var model = ModelEntity.CurrentModel.GetHBModel(ModelEntity.ObjectType.Room, ids.ToList());

            Assert.Equal(room.ToHBObject().Identifier, Assert.Single(model.Rooms).Identifier);
            Assert.Null(model.OrphanedFaces);
        }

        [Fact]
        public void GooWrittenAndReadBackThroughGHIO()
        {
            var id = Guid.NewGuid();
            var chunk = new GH_Chunk("goo");
            Assert.True(new GH_HBRefPointObjGoo(id, "View").Write(chunk));

            var readBack = new GH_HBRefPointObjGoo();
            // Read restores the id written under the chunk, and the goo then reports a valid
            // reference again.
            Assert.True(readBack.Read(chunk));

            Assert.Equal(id, readBack.RefRhinoID);
            Assert.True(readBack.IsValidRHRef);
        }

        [Fact]
        public void ScriptObjectGooWithoutAnObjectIsDuplicatedEmpty()
        {
            // A script-object goo with no Value duplicates into an invalid copy whose Value is
            // still null; duplicating it does not fail.
            var copy = new GH_HBPythonObjectGoo().Duplicate();

            Assert.False(copy.IsValid);
            Assert.Null(((GH_HBPythonObjectGoo)copy).Value);
        }
    }
}
