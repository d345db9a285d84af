/*
 * Checks two services that create MEP elements in a small JSON model, each inside a transaction
 * the test starts and commits. Open writes the model with Level 1 (id 1) first, then the test's
 * elements, then top-level document keys such as the selection or the active view. It opens the
 * model through UIApplication.OpenAndActivateDocument. CreateDuctService gets only the UIDocument
 * and works from its selection; CreatePipeService gets the document, a piping system type id and a
 * level id.
 */
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using RevitPlugin.Service;
using Xunit;

namespace RevitPlugin.Tests.Mep
{
    public class DuctAndPipeServiceTests
    {
        /// <summary>
        /// The JSON is built by string concatenation, so elements must be a comma-separated list of
        /// element objects and document the remaining top-level keys, both valid JSON fragments.
        /// The file goes into the ModuleZip folder, which is deleted when the test disposes it.
        /// </summary>
        private static UIDocument Open(ModuleZip z, string elements, string document)
        {
            string path = Path.Combine(z.Folder, "model.json");
            File.WriteAllText(path, @"{ ""elements"": [ { ""class"": ""Level"", ""id"": 1, ""name"": ""Level 1"" }, " + elements + " ], " + document + " }");
            return new UIApplication(new Autodesk.Revit.ApplicationServices.Application()).OpenAndActivateDocument(path);
        }

        /// <summary>
        /// One round connector facing +X. origin is inserted as a JSON array literal such as '[1,
        /// 0, 1]', and the doubled braces in the interpolated string produce literal braces.
        /// </summary>
        private static string Connector(string domain, string system, string origin)
            => $@"{{ ""class"": ""ConnectorElement"", ""domain"": ""{domain}"", ""systemType"": ""{system}"", ""shape"": ""Round"", ""origin"": {origin}, ""direction"": [1, 0, 0] }}";

        [Fact]
        public void A_duct_joins_the_equipment_supply_outlet_to_the_aligned_connector_on_its_level()
        {
            using (var z = new ModuleZip())
            {
                // The selection: a door (no connectors), the unit (a hot water outlet ahead of its
                // supply air outlet) and a diffuser in line with the air outlet.
                UIDocument ui = Open(z, $@"
                    {{ ""class"": ""Family"", ""id"": 10, ""name"": ""AHU"", ""familyCategory"": ""Mechanical Equipment"",
                      ""connectors"": [ {Connector("DomainPiping", "SupplyHydronic", "[0, 1, 2]")}, {Connector("DomainHvac", "SupplyAir", "[1, 0, 1]")} ] }},
                    {{ ""class"": ""FamilySymbol"", ""id"": 11, ""name"": ""AHU"", ""family"": ""AHU"", ""category"": ""Mechanical Equipment"" }},
                    {{ ""class"": ""FamilyInstance"", ""id"": 12, ""typeId"": 11, ""levelId"": 1, ""category"": ""Mechanical Equipment"" }},
                    {{ ""class"": ""Family"", ""id"": 20, ""name"": ""Diffuser"", ""familyCategory"": ""OST_DuctTerminal"", ""connectors"": [ {Connector("DomainHvac", "SupplyAir", "[0, 0, 0]")} ] }},
                    {{ ""class"": ""FamilySymbol"", ""id"": 21, ""name"": ""600x600"", ""family"": ""Diffuser"", ""category"": ""OST_DuctTerminal"" }},
                    {{ ""class"": ""FamilyInstance"", ""id"": 22, ""typeId"": 21, ""levelId"": 1, ""category"": ""OST_DuctTerminal"", ""location"": [5, 0, 1] }},
                    {{ ""class"": ""Family"", ""id"": 30, ""name"": ""Door"", ""familyCategory"": ""Doors"" }},
                    {{ ""class"": ""FamilySymbol"", ""id"": 31, ""name"": ""900x2100"", ""family"": ""Door"", ""category"": ""Doors"" }},
                    {{ ""class"": ""FamilyInstance"", ""id"": 32, ""typeId"": 31, ""levelId"": 1, ""category"": ""Doors"" }},
                    {{ ""class"": ""DuctType"", ""id"": 40, ""name"": ""Round Duct - Mitered Elbows"" }}", @"""selection"": [ 32, 12, 22 ]");

                // Creating elements needs an open transaction; it is committed after the asserts.
                using (var t = new Transaction(ui.Document, "duct"))
                {
                    t.Start();
                    // The selection lists the door first and the unit's hydronic connector
                    // precedes its air outlet, so the duct is made only if both are passed over.
                    // DuctType 40 is the only duct type in the model.
                    Duct duct = new CreateDuctService().CreateDuctBetweenConnectors(ui);
                    Assert.NotNull(duct);
                    // Both instances sit on level 1, and the duct is expected there too.
                    Assert.Equal(new ElementId(1), duct.LevelId);
                    t.Commit();
                }
            }
        }

        [Fact]
        public void A_pipe_is_made_while_a_view_without_a_level_is_active()
        {
            using (var z = new ModuleZip())
            {
                // View 2 is a 3D view with no levelId, and it is made the active view.
                UIDocument ui = Open(z, @"{ ""class"": ""View"", ""id"": 2, ""name"": ""{3D}"" },
                    { ""class"": ""PipingSystemType"", ""id"": 3, ""name"": ""Hydronic Supply"" },
                    { ""class"": ""PipeType"", ""id"": 4, ""name"": ""Standard"" }", @"""activeViewId"": 2");

                using (var t = new Transaction(ui.Document, "pipe"))
                {
                    t.Start();
                    // System type 3 and level 1 are passed in; pipe type 4 is the only pipe type
                    // in the model.
                    Pipe pipe = CreatePipeService.CreatePipe(ui.Document, new ElementId(3), new ElementId(1));
                    Assert.NotNull(pipe);
                    t.Commit();
                }
            }
        }
    }
}
