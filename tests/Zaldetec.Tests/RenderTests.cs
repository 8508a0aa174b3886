using Core;
using Core.Objects;
using Core.Render;
using HoneybeeSchema;
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Zaldetec.Tests
{
    /// <summary>
    /// Colouring the model by a room property, as the main panel's menu does: the value mesh and its legend.
    /// </summary>
    public class RenderTests
    {
        [Fact]
        public void RoomsColouredByPropertyShowCategoriesOrValuesOnTheLegend()
        {
            var doc = CoreTests.NewDoc();
            var model = ModelEntity.CurrentModel;
            // Programs whose lighting the rooms take, as read from a model's JSON.
            var programs = Model.FromJson(@"{""type"": ""Model"", ""identifier"": ""m"", ""properties"": {""type"": ""ModelProperties"", ""energy"": {""type"": ""ModelEnergyProperties"", ""program_types"": [
                {""type"": ""ProgramTypeAbridged"", ""identifier"": ""Lab"", ""lighting"": {""type"": ""LightingAbridged"", ""identifier"": ""Lab Light"", ""watts_per_area"": 12}},
                {""type"": ""ProgramTypeAbridged"", ""identifier"": ""Office"", ""lighting"": {""type"": ""LightingAbridged"", ""identifier"": ""Office Light"", ""watts_per_area"": 8}}]}}}");
            // The program types go into the model before any room names them by identifier.
            model.HBModelProperties.Energy.AddProgramTypes(programs.Properties.Energy.ProgramTypeList);
            var rooms = new[] { "Lab", "Office" }.Select((program, i) =>
            {
                // Boxes four units wide lie side by side: i = 0 spans x 0..4 and i = 1 spans x
                // 4..8.
                var room = new RoomObject(CoreTests.Box(i * 4, 0, 0, i * 4 + 4, 3, 3), doc.ModelAbsoluteTolerance) { Id = Guid.NewGuid() };
                room.SetEnergyProp(new RoomEnergyPropertiesAbridged(programType: program));
                return room;
            }).ToList();
            model.Add(doc, rooms);

            ObjectRenderer.RenderBy(RenderMode.ByRoomCustomProperty, nameof(CustomRoomProperties.EnergyProgramType), true);
            // Two programs make two categories, each with its own vertex colour and legend
            // segment.
            Assert.Equal(2, GlobalRenderer.RenderMesh.ResultMesh.VertexColors.Distinct().Count());
            Assert.Equal(2, GlobalRenderer.LegendParameter.NumSegment);
            // Only the first two labels are compared, because the legend draws further texts after
            // the categories.
            Assert.Equal(new[] { "Lab", "Office" }, Labels(GlobalRenderer.RenderMesh.LegendScreen).Select(l => l.label).Take(2));

            ObjectRenderer.RenderBy(RenderMode.ByRoomCustomProperty, nameof(CustomRoomProperties.EnergyLighting), true);
            var unit = RenderUtility.CustomRoomPropDiscription[CustomRoomProperties.EnergyLighting];
            // The range comes from the two lighting densities, Office 8 and Lab 12 W per area.
            Assert.Equal((8.0, 12.0), (GlobalRenderer.LegendParameter.Min, GlobalRenderer.LegendParameter.Max));
            Assert.Contains($"{unit.Title} [{unit.Unit}]", Labels(GlobalRenderer.RenderMesh.LegendScreen).Select(l => l.label));

            // Rendering "Off" without a legend removes the value mesh altogether.
            ObjectRenderer.RenderBy(RenderMode.ByRoomCustomProperty, "Off", false);
            Assert.Null(GlobalRenderer.RenderMesh);
        }

        /// <summary>
        /// The texts a screen legend draws, with their place.
        /// </summary>
        internal static (float x, float y, double raw, string label)[] Labels(LegendScreen legend)
        {
            // The labels are read from a non-public property by name. If that name changes,
            // GetProperty returns null and GetValue throws.
            var labels = typeof(LegendScreen).GetProperty("_legendLabels", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(legend);
            // Cast needs each element to be exactly this tuple type, or it throws.
            return ((IEnumerable)labels).Cast<(float x, float y, double raw, string label)>().ToArray();
        }
    }
}
