/*
 * Covers the module import. A zip holding module.xml and a DXF drawing is browsed in MainForm, its
 * modules are listed, and the checked one is inserted as a Mechanical Equipment family with
 * connectors and parameters, then placed. End-to-end tests run the command through
 * ModuleZip.RunCommand, whose scripted steps click through the forms, then save the model as JSON
 * and inspect it. The other tests call the XML, module, properties and connector services directly
 * on a module.xml written by ModuleZip. Lengths in the XML are millimetres, so expected values are
 * multiplied by Mm.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using RevitPlugin.Base;
using RevitPlugin.Language;
using RevitPlugin.Model;
using RevitPlugin.Service;
using Xunit;

namespace RevitPlugin.Tests.Mep
{
    public class MepImportTests
    {
        /// <summary>
        /// Feet per millimetre, since one foot is 304.8 mm; 250 * Mm is 250 mm in Revit's internal
        /// feet.
        /// </summary>
        private const double Mm = 1 / 304.8;

        [Fact]
        public void Insert_makes_the_checked_module_a_family_with_its_connectors_and_parameters_and_places_it()
        {
            using (var z = new ModuleZip())
            {
                // Browse the zip, then click button1 (Insert) once the module grid has rows.
                var steps = ModuleZip.Browse(z.Zip(ModuleZip.Xml())).Append(ModuleZip.Click("button1", m => ModuleZip.Modules(m).Rows.Count > 0));
                var (result, model) = z.RunCommand(steps.ToArray());

                Assert.Equal(Result.Succeeded, result);
                // False means the command left no transaction open.
                Assert.False(model.IsModifiable);
                string saved = Path.Combine(z.Folder, "saved.json");
                // Saving as JSON lets the test read the family, type and instance as plain tokens.
                model.SaveAs(saved);
                JToken[] elements = JObject.Parse(File.ReadAllText(saved))["elements"].ToArray();
                JToken family = elements.Single(e => (string)e["class"] == "Family");
                JToken symbol = elements.Single(e => (string)e["class"] == "FamilySymbol");
                JToken instance = elements.Single(e => (string)e["class"] == "FamilyInstance");
                Assert.Equal("Mechanical Equipment", (string)family["familyCategory"]);
                Assert.Equal((string)family["name"], (string)symbol["family"]);
                Assert.Equal((long)symbol["id"], (long)instance["typeId"]);

                // One connector per connection: the drawing (800 mm high, centred) is lifted by 400 mm.
                JToken[] c = family["connectors"].ToArray();
                // Order follows the XML: connections 1 and 2 from connection-data, then pipe
                // connection 3. 'c' becomes Round and 'r' Rectangular, and 'Inlet' becomes
                // SupplyAir and 'Exhaust' ExhaustAir.
                Assert.Equal(new[] { "DomainHvac SupplyAir Round", "DomainHvac ExhaustAir Rectangular", "DomainPiping SupplyHydronic Round" },
                    c.Select(x => $"{x["domain"]} {x["systemType"]} {x["shape"]}"));
                // A round connection takes its single size as the diameter; a rectangular one
                // takes its height and width.
                Assert.Equal(250 * Mm, Value(c[0], "CONNECTOR_DIAMETER"), 6);
                Assert.Equal(300 * Mm, Value(c[1], "CONNECTOR_HEIGHT"), 6);
                Assert.Equal(500 * Mm, Value(c[1], "CONNECTOR_WIDTH"), 6);
                Assert.Equal(32 * Mm, Value(c[2], "CONNECTOR_DIAMETER"), 6);
                Assert.Equal(2, Value(c[0], "RBS_DUCT_SYSTEM_TYPE_PARAM"));
                Assert.Equal((int)PipeSystemType.SupplyHydronic, Value(c[2], "RBS_PIPING_SYSTEM_TYPE_PARAM"));
                // Directions follow the XML vectors: connection 1 faces -X and the pipe connection
                // +Z.
                Assert.Equal(new[] { -1.0, 0, 0 }, c[0]["direction"].ToObject<double[]>());
                Assert.Equal(new[] { 0.0, 0, 1 }, c[2]["direction"].ToObject<double[]>());
                // The pipe connection's z is 800 mm in the XML plus the 400 mm lift, giving 1200
                // mm.
                Assert.Equal(1200 * Mm, (double)c[2]["origin"][2], 6);

                Assert.Equal("Contoso Air", Text(symbol, "Manufacturer"));
                Assert.Equal("AHU Nordic", Text(symbol, "Model"));
                // Airflow keeps its unit after the value: '0.9' with unit 'm3/s'.
                Assert.Equal("0.9 m3/s", Text(symbol, "Airflow"));
                // ImportTime is the day of the import as yyyy-MM-dd.
                Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), Text(symbol, "ImportTime"));
                // Serial has is-instance='1', so it is read from the instance rather than the
                // type.
                Assert.Equal("A-17", Text(instance, "Serial"));
            }
        }

        [Fact]
        public void Insert_takes_a_rectangular_pipe_connection()
        {
            using (var z = new ModuleZip())
            {
                // Pipe connection 3 becomes rectangular: connectiontype 'r', with a 40 x 40 size
                // element in place of the single diameter.
                string xml = ModuleZip.Xml().Replace(@"id=""3"" connectiontype=""c""", @"id=""3"" connectiontype=""r""").Replace("<size>32</size>", @"<size height=""40"" width=""40"" />");
                var steps = ModuleZip.Browse(z.Zip(xml)).Append(ModuleZip.Click("button1", m => ModuleZip.Modules(m).Rows.Count > 0));
                var (result, model) = z.RunCommand(steps.ToArray());

                Assert.Equal(Result.Succeeded, result);
                // Exactly one family means the insert went through with a rectangular pipe
                // connector.
                Assert.Single(new FilteredElementCollector(model).OfClass(typeof(Family)));
            }
        }

        [Fact]
        public void A_second_browse_lists_the_modules_of_the_new_file_once()
        {
            using (var z = new ModuleZip())
            {
                int rows = 0;
                // Once the grid has rows, note how many and click button2 (Cancel).
                var cancel = ((Func<Form, bool>)(f => f is MainForm m && ModuleZip.Modules(m).Rows.Count > 0), (Action<Form>)(f =>
                {
                    rows = ModuleZip.Modules((MainForm)f).Rows.Count;
                    ModuleZip.Field<Button>(f, "button2").PerformClick();
                }));
                // Two browses of two zip files holding the same module. One row afterwards means
                // the second browse replaced the list rather than adding to it.
                var steps = ModuleZip.Browse(z.Zip(ModuleZip.Xml())).Concat(ModuleZip.Browse(z.Zip(ModuleZip.Xml()))).Append(cancel);
                var (result, model) = z.RunCommand(steps.ToArray());

                Assert.Equal(Result.Cancelled, result);
                Assert.Equal(1, rows);
            }
        }

        /// <summary>
        /// null gives a zip with no module.xml, which reports xMLFileNotFound. Version 1.0, no
        /// version attribute, or 1.1 followed by a stray '&lt;' that breaks the XML each report
        /// xMLFileError.
        /// </summary>
        [Theory]
        [InlineData(null, nameof(ILanguage.xMLFileNotFound))]
        [InlineData(@" version=""1.0""", nameof(ILanguage.xMLFileError))]
        [InlineData("", nameof(ILanguage.xMLFileError))]
        [InlineData(@" version=""1.1"" <", nameof(ILanguage.xMLFileError))]
        public void Browse_reports_a_zip_without_xml_or_with_another_version(string versionAttribute, string text)
        {
            using (var z = new ModuleZip())
            {
                var shown = new List<string>();
                string zip = z.Zip(versionAttribute == null ? null : ModuleZip.Xml(versionAttribute));
                // The message box text is noted and the box closed, then button2 cancels the form.
                var steps = ModuleZip.Browse(zip).Append(ModuleZip.Message(shown)).Append(ModuleZip.Click("button2"));
                var (result, model) = z.RunCommand(steps.ToArray());

                Assert.Equal(Result.Cancelled, result);
                // The expected text is read from the current language object by property name, so
                // it follows whatever language Helper.CurrentLanguage holds.
                Assert.Equal(new[] { (string)typeof(ILanguage).GetProperty(text).GetValue(Helper.CurrentLanguage) }, shown);
            }
        }

        [Fact]
        public void Insert_with_nothing_checked_says_so_and_Cancel_rolls_back()
        {
            using (var z = new ModuleZip())
            {
                var shown = new List<string>();
                // Waits as Click does, for the grid to have rows, then clears every row's
                // SelectedCheck cell before clicking Insert.
                var uncheckAndInsert = (ModuleZip.Click("button1", m => ModuleZip.Modules(m).Rows.Count > 0).Item1, (Action<Form>)(f =>
                {
                    foreach (DataGridViewRow row in ModuleZip.Modules((MainForm)f).Rows) row.Cells["SelectedCheck"].Value = false;
                    ModuleZip.Field<Button>(f, "button1").PerformClick();
                }));
                var steps = ModuleZip.Browse(z.Zip(ModuleZip.Xml())).Append(uncheckAndInsert).Append(ModuleZip.Message(shown)).Append(ModuleZip.Click("button2"));
                var (result, model) = z.RunCommand(steps.ToArray());

                Assert.Equal(Result.Cancelled, result);
                Assert.Equal(new[] { "No module selected to insert." }, shown);
                // No family and no open transaction: after Cancel the model holds nothing from the
                // import.
                Assert.Empty(new FilteredElementCollector(model).OfClass(typeof(Family)));
                Assert.False(model.IsModifiable);
            }
        }

        /// <summary>
        /// With getAll false, only parameters with visible='1' come back (Airflow). With true,
        /// Serial (visible='0') follows, in XML order.
        /// </summary>
        [Theory]
        [InlineData(false, new[] { "Airflow" })]
        [InlineData(true, new[] { "Airflow", "Serial" })]
        public void Properties_are_the_visible_ones_unless_all_are_asked_for(bool getAll, string[] names)
        {
            using (var z = new ModuleZip())
            {
                string xml = z.WriteXml(ModuleZip.Xml());
                // Single: the XML holds exactly one module.
                ModuleModel module = new ModuleService().GetModuleList(xml).Single();
                Assert.Equal(names, new PropertiesService().getProperties(xml, module, getAll).Select(p => p.parameterName));
            }
        }

        /// <summary>
        /// Each row maps one connection. connectiontype 'c' gives Round, and 'r' or none gives
        /// Rectangular. systemtype Inlet and Unknown give SupplyAir, Extract and Exhaust give
        /// ExhaustAir, and Supply gives Fitting. A single size fills both height and width (250
        /// gives 250 x 250 mm); otherwise height and width come from their own attributes.
        /// </summary>
        [Theory]
        [InlineData(@"connectiontype=""c"" systemtype=""Inlet"" connectors=""d""", "<size>250</size>", EnumConnectors.external, ConnectorProfileType.Round, DuctSystemType.SupplyAir, 250, 250)]
        [InlineData(@"connectiontype=""r"" systemtype=""Extract""", @"<size height=""300"" width=""500"" />", EnumConnectors.Ducts, ConnectorProfileType.Rectangular, DuctSystemType.ExhaustAir, 300, 500)]
        [InlineData(@"connectiontype=""c"" systemtype=""Supply"" connectors=""p""", "<size>32</size>", EnumConnectors.Pipes, ConnectorProfileType.Round, DuctSystemType.Fitting, 32, 32)]
        [InlineData(@"systemtype=""Unknown"" connectors=""d""", @"<size height=""100"" width=""200"" />", EnumConnectors.Ducts, ConnectorProfileType.Rectangular, DuctSystemType.SupplyAir, 100, 200)]
        [InlineData(@"connectiontype=""c"" systemtype=""Exhaust""", "<size>160</size>", EnumConnectors.external, ConnectorProfileType.Round, DuctSystemType.ExhaustAir, 160, 160)]
        public void A_connection_maps_to_its_connector_type_profile_system_and_size(string attributes, string size,
            EnumConnectors connectors, ConnectorProfileType profile, DuctSystemType system, double height, double width)
        {
            var xmlService = new XMLService();
            // The connection converts millimetres to feet itself, which is why the checks multiply
            // by Mm.
            var node = xmlService.readXML(System.Xml.Linq.XElement.Parse($@"<connection id=""1"" {attributes}><sizeattributes>{size}</sizeattributes></connection>"));
            var connection = new connection(node);

            Assert.Equal(connectors, connection.connectors);
            Assert.Equal(profile, ConnectorsService.GetConnectorProfileType(connection.ConnectorGeometryType));
            Assert.Equal(system, ConnectorsService.GetDuctSystemType(connection.connectorsType));
            Assert.Equal(height * Mm, connection.Height, 9);
            Assert.Equal(width * Mm, connection.width, 9);
        }

        [Fact]
        public void Sizes_directions_and_points_with_a_decimal_point_read_alike_in_every_culture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // sv-SE writes decimals with a comma, so values parsed with the current culture would
            // not read '300.5' as 300.5; passing here shows they are read independent of culture.
            CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
            try
            {
                var node = new XMLService().readXML(System.Xml.Linq.XElement.Parse(@"<connection id=""1"" connectiontype=""r"" systemtype=""Inlet"">
                    <sizeattributes><size height=""300.5"" width=""500.5"" /></sizeattributes>
                    <directional-vector x=""0.5"" y=""0"" z=""1"" /><rotational-vector x=""0"" y=""0.5"" z=""1"" /><insertion-point x=""-600.5"" y=""0"" z=""400"" /></connection>"));
                var connection = new connection(node);

                Assert.Equal(300.5 * Mm, connection.Height, 9);
                Assert.Equal(500.5 * Mm, connection.width, 9);
                Assert.Equal(0.5, connection.directionalVector.X);
                Assert.Equal(0.5, connection.rotationalVector.Y);
                Assert.Equal(-600.5 * Mm, connection.insertionPointVector.X, 9);
            }
            finally
            {
                // Restored in finally so that a failing assert does not leave the thread in sv-SE
                // for later tests.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Theory]
        [InlineData(false, "2", "Pressure")]
        [InlineData(true, "4", "Flow")]
        public void Connection_properties_are_those_of_the_connection_asked_for(bool pipe, string id, string name)
        {
            using (var z = new ModuleZip())
            {
                // Adds a Pressure parameter to duct connection 2, placed after its insertion
                // point, and a pipe connection 4 with a Flow parameter. Each lookup must then pick
                // its connection by id and list only that connection's parameters.
                string xml = z.WriteXml(ModuleZip.Xml()
                    .Replace(@"<insertion-point x=""600"" y=""0"" z=""400"" />", @"<insertion-point x=""600"" y=""0"" z=""400"" /><parameter unit=""Pa"" parameter-name=""Pressure"">50</parameter>")
                    .Replace("</pipe-connection-data>", @"<connection id=""4"" connectiontype=""c"" connectors=""p"" pipesystemtype=""ReturnHydronic""><sizeattributes><size>32</size></sizeattributes><parameter unit=""l/s"" parameter-name=""Flow"">0.2</parameter></connection></pipe-connection-data>"));
                ModuleModel module = new ModuleService().GetModuleList(xml).Single();
                var service = new PropertiesService();

                var properties = pipe ? service.getPipeConnectionProperties(xml, module, id) : service.getConnectionProperties(xml, module, id);
                Assert.Equal(new[] { name }, properties.Select(p => p.parameterName));
            }
        }

        [Fact]
        public void The_family_name_of_a_missing_file_is_none_and_its_error_is_recorded()
        {
            using (var z = new ModuleZip())
            {
                var xmlService = new XMLService();
                // A missing file gives null, and the error is kept on the service, to be read
                // afterwards as text.
                Assert.Null(xmlService.getFamilyName(Path.Combine(z.Folder, "missing.xml")));
                Assert.Equal("File not found", xmlService.getBrokenRulesMessagesWithEnter());
            }
        }

        /// <summary>
        /// Reads a numeric parameter value from a saved JSON element by name; Single throws if the
        /// name is absent or repeated.
        /// </summary>
        private static double Value(JToken element, string name) => (double)element["parameters"].Single(p => (string)p["name"] == name)["value"];

        /// <summary>
        /// The same lookup, returning the value as text.
        /// </summary>
        private static string Text(JToken element, string name) => (string)element["parameters"].Single(p => (string)p["name"] == name)["value"];
    }
}
