/*
 * Drives ExportCommand's private methods through reflection against the model ExportModel opens,
 * and checks what they return or write. xUnit builds a new instance of this class for each test,
 * so each test gets its own model and folder, which Dispose deletes. The schedule export opens a
 * save dialog and blocks inside it, so AnswerSaveDialog arms a Windows Forms timer before the
 * call; the timer types the path and clicks Save. The test then reads the workbook with EPPlus and
 * rereads the schedules from the same document. The filter, room or space and parameter-to-text
 * helpers are called directly with inline data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using OfficeOpenXml;
using Xunit;

namespace RevitPlugin.Tests.Export
{
    /// <summary>ExportCommand behind its licence check (which stays in force and is not passed
    /// here): the schedules written to an .xlsx, and the rules the parameter table is built by.</summary>
    public class ExportCommandTests : IDisposable
    {
        /// <summary>
        /// A fresh model per test instance, so no test sees another's edits or files.
        /// </summary>
        private readonly ExportModel model = new ExportModel();
        private readonly ExportCommand command = new ExportCommand();

        /// <summary>
        /// Deletes the model's temp folder, including any workbook a test saved there.
        /// </summary>
        public void Dispose() => model.Dispose();

        /// <summary>
        /// Finds the method by name among ExportCommand's non-public instance methods and invokes
        /// it on the shared command. The reflection wrapper is unwrapped so a test sees the
        /// exception the method itself threw.
        /// </summary>
        private object Call(string method, params object[] args)
        {
            try
            {
                return typeof(ExportCommand).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(command, args);
            }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
        }

        /// <summary>
        /// Looks an element up by its numeric id in ExportModel.Json: 30 and 31 are the doors, 40
        /// to 43 the schedules.
        /// </summary>
        private Element El(long id) => model.Document.GetElement(new ElementId(id));

        /// <summary>
        /// Finds a phase by its name; First throws if the model has no phase of that name.
        /// </summary>
        private Phase PhaseNamed(string name) => model.Document.Phases.Cast<Phase>().First(p => p.Name == name);

        /// <summary>Answers the save dialog the export opens, as the user would: types the path and
        /// presses Save. (Windows Forms is reached by reflection: this project does not reference it.)</summary>
        private static void AnswerSaveDialog(string path)
        {
            // The dialog starts on the Desktop, which a fresh machine may lack (Mono then stops on an error box).
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            // Loads the Windows Forms assembly that ExportCommand references, so the types found
            // are those of the dialog it opens.
            Assembly forms = Assembly.Load(typeof(ExportCommand).Assembly.GetReferencedAssemblies().First(a => a.Name == "System.Windows.Forms"));
            // Reads a public property by name from whatever object the dialog holds.
            object Get(object o, string name) => o.GetType().GetProperty(name).GetValue(o);
            // Calls a public parameterless method by name, such as Start, Stop or PerformClick.
            void Do(object o, string method) => o.GetType().GetMethod(method, Type.EmptyTypes).Invoke(o, null);
            // A Windows Forms timer ticks through the message loop, which the modal save dialog
            // keeps pumping, so the handler runs while the export is blocked inside the dialog.
            object timer = Activator.CreateInstance(forms.GetType("System.Windows.Forms.Timer"));
            timer.GetType().GetProperty("Interval").SetValue(timer, 200);
            // Every 200 ms each open form is checked for being the save dialog.
            timer.GetType().GetEvent("Tick").AddEventHandler(timer, new EventHandler((s, e) =>
            {
                var openForms = (IEnumerable)forms.GetType("System.Windows.Forms.Application").GetProperty("OpenForms").GetValue(null);
                // OpenForms is copied first because clicking Save closes the dialog and changes
                // the collection during the loop.
                foreach (object form in openForms.Cast<object>().ToList())
                {
                    // The '&' mnemonic marks are removed before comparing, so a button labelled
                    // '&Save' still matches.
                    object save = ((IEnumerable)Get(form, "Controls")).Cast<object>()
                        .FirstOrDefault(c => c.GetType().Name == "Button" && ((string)Get(c, "Text")).Replace("&", "") == "Save");
                    object fileName = Get(form, "ActiveControl");
                    // A form is taken for the save dialog only when it has a Save button and its
                    // focused control is a ComboBox, the file-name box. Until both hold, the timer
                    // keeps ticking.
                    if (save == null || fileName?.GetType().Name != "ComboBox") continue;
                    // The timer is stopped before the click, so a later tick cannot retype the
                    // name into another dialog.
                    Do(timer, "Stop");
                    fileName.GetType().GetProperty("Text").SetValue(fileName, path);
                    Do(save, "PerformClick");
                }
            }));
            // It is started before the export is called and can only tick once the dialog's
            // message loop runs.
            Do(timer, "Start");
        }

        [Fact]
        public void ExportSchedules_writes_one_sheet_per_schedule_with_the_helper_field_and_leaves_the_model_unchanged()
        {
            // The workbook is written into the model's folder, so Dispose removes it.
            string xlsx = Path.Combine(model.Folder, "schedules.xlsx");
            AnswerSaveDialog(xlsx);

            // Exports schedules 40, 41 and 42 in that order; the sheet order asserted below
            // follows it.
            Call("ExportSchedules", model.Document, new List<ElementId> { new ElementId(40), new ElementId(41), new ElementId(42) });

            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                var sheets = package.Workbook.Worksheets;
                // The sheet names show the naming rules. 'door schedule' differs from 'Door
                // Schedule' only in case and so becomes 'door schedule(1)'. In 'Doors [all]/Level
                // 1 and every other level too', '[', ']' and '/' each become '_', and the name is
                // cut to Excel's 31 characters.
                Assert.Equal(new[] { "Door Schedule", "door schedule(1)", "Doors _all__Level 1 and every o" }, sheets.Select(w => w.Name));
                ExcelWorksheet doors = sheets["Door Schedule"];
                // Reads a 3 x 3 block row by row: the header row, then one row per door. The
                // schedule's two fields come first, and a third column 'Helper field' holds each
                // door's own value: H30 for D10, H31 for D9. Fire Rating lives only on door type
                // 10, so both doors show EI30.
                Assert.Equal(new[] { "Mark", "Fire Rating", "Helper field", "D10", "EI30", "H30", "D9", "EI30", "H31" },
                    Enumerable.Range(1, 3).SelectMany(r => Enumerable.Range(1, 3).Select(c => doors.Cells[r, c].Text)));
                ExcelWorksheet second = sheets["door schedule(1)"];
                // In schedule 41 the helper field is a hidden second field, yet it is written as
                // column 2, with door 31's value in row 3.
                Assert.Equal("Helper field", second.Cells[1, 2].Text);
                Assert.Equal("H31", second.Cells[3, 2].Text);
            }

            // The helper field added to one schedule and shown in the other is rolled back.
            var first = (ViewSchedule)El(40);
            // Two means only Mark and Fire Rating remain, so the helper field added for the export
            // is gone.
            Assert.Equal(2, first.Definition.GetFieldOrder().Count);
            var other = (ViewSchedule)El(41);
            // Field 1 of schedule 41 is the helper field, and it is hidden again after the export
            // showed it.
            Assert.True(other.Definition.GetField(other.Definition.GetFieldOrder()[1]).IsHidden);
        }

        [Fact]
        public void ExportSchedules_saves_the_workbook_when_a_schedule_has_an_empty_body()
        {
            string xlsx = Path.Combine(model.Folder, "empty.xlsx");
            AnswerSaveDialog(xlsx);

            // Schedule 43 has no fields, so its sheet has no body. It is exported first to show
            // that the export goes on to schedule 40 and still saves the file.
            Call("ExportSchedules", model.Document, new List<ElementId> { new ElementId(43), new ElementId(40) });

            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                Assert.Equal(new[] { "Window Schedule", "Door Schedule" }, package.Workbook.Worksheets.Select(w => w.Name));
                Assert.Equal("D10", package.Workbook.Worksheets["Door Schedule"].Cells[2, 1].Text);
            }
        }

        /// <summary>
        /// Rows spell out the rules. Equals, DoesNotEqual and Contains ignore case ('ei30' equals
        /// 'EI30'; 'Fire door' contains 'DOOR'). DoesNotContain with an empty value is false, since
        /// every text contains ''. BeginsWith 'door' fails on 'Fire door'. GreaterThan compares
        /// numbers ('10' &gt; '9', where text order would say otherwise) but gives false for '10
        /// mm' against '9 mm'. A null actual value equals ''.
        /// </summary>
        [Theory]
        [InlineData(FilterOperator.Equals, "ei30", "EI30", true)]
        [InlineData(FilterOperator.DoesNotEqual, "EI30", "ei30", false)]
        [InlineData(FilterOperator.Contains, "Fire door", "DOOR", true)]
        [InlineData(FilterOperator.DoesNotContain, "Fire door", "", false)]
        [InlineData(FilterOperator.BeginsWith, "Fire door", "door", false)]
        [InlineData(FilterOperator.GreaterThan, "10", "9", true)]
        [InlineData(FilterOperator.GreaterThan, "10 mm", "9 mm", false)]
        [InlineData(FilterOperator.LessThan, "9", "10", true)]
        [InlineData(FilterOperator.LessThan, "b", "A", false)]
        [InlineData(FilterOperator.Equals, null, "", true)]
        public void EvaluateRule_compares_by_operator(FilterOperator op, string actual, string expected, bool result)
            => Assert.Equal(result, (bool)Call("EvaluateRule", actual, op, expected));

        /// <summary>
        /// Each row tests one column of door 30. 'ID' is its id; the Russian and Chinese names
        /// stand for its model, category, family, type and level columns. Family 'Single Door' and
        /// type '900x2100' come from symbol 10, and 'Level 1' from levelId 3. 'Mark' is an instance
        /// parameter, while 'Fire Rating' is held only by the type. 'Missing' names a parameter the
        /// door lacks, which compares as empty text.
        /// </summary>
        [Theory]
        [InlineData("ID", FilterOperator.Equals, "30", true)]
        [InlineData("Модель", FilterOperator.Equals, "Текущая модель", true)]
        [InlineData("Категория", FilterOperator.Equals, "Doors", true)]
        [InlineData("族名称", FilterOperator.Equals, "Single Door", true)]
        [InlineData("Тип семейства", FilterOperator.Equals, "900x2100", true)]
        [InlineData("Уровень", FilterOperator.Equals, "Level 1", true)]
        [InlineData("Mark", FilterOperator.BeginsWith, "D1", true)]
        [InlineData("Fire Rating", FilterOperator.Equals, "EI30", true)]
        [InlineData("Missing", FilterOperator.Equals, "", true)]
        public void MatchesFilterRules_reads_the_special_columns_and_the_instance_or_type_parameter(string name, FilterOperator op, string value, bool result)
        {
            var rules = new List<FilterRule> { new FilterRule { ParameterName = name, Operator = op, Value = value } };
            Assert.Equal(result, (bool)Call("MatchesFilterRules", El(30), rules, model.Document, "Текущая модель"));
        }

        [Fact]
        public void MatchesFilterRules_needs_every_rule_and_passes_without_rules()
        {
            var rules = new List<FilterRule>
            {
                new FilterRule { ParameterName = "类别", Operator = FilterOperator.Equals, Value = "Doors" },
                new FilterRule { ParameterName = "Mark", Operator = FilterOperator.Equals, Value = "D10" },
            };
            // Door 30 is a door with Mark D10, so both rules pass.
            Assert.True((bool)Call("MatchesFilterRules", El(30), rules, model.Document, "Текущая модель"));
            // Door 31 is also a door, but its Mark is D9, and one failing rule is enough to reject
            // it.
            Assert.False((bool)Call("MatchesFilterRules", El(31), rules, model.Document, "Текущая модель"));
            // An empty rule list accepts any element.
            Assert.True((bool)Call("MatchesFilterRules", El(31), new List<FilterRule>(), model.Document, "Текущая модель"));
        }

        [Fact]
        public void MatchesFilterRules_reads_the_model_column_as_the_name_of_the_model_read()
        {
            // The model column is compared with the model name passed as the last argument, not
            // with anything read from the element.
            var rules = new List<FilterRule> { new FilterRule { ParameterName = "Модель", Operator = FilterOperator.Equals, Value = "Link.rvt" } };
            Assert.True((bool)Call("MatchesFilterRules", El(30), rules, model.Document, "Link.rvt"));
            Assert.False((bool)Call("MatchesFilterRules", El(30), rules, model.Document, "Текущая модель"));
        }

        /// <summary>
        /// Door 30's rooms are found by number: from '101', to '102', space 'S1'. Number 101
        /// belongs to Store in Existing and to Office in New Construction, so the phase picks the
        /// room. With no phase, Office comes back; New Construction is also the phase the door was
        /// created in. 'Department' reads room 20's parameter, giving Admin. The en-dash 'ToRoom –
        /// Number' still gives 102. Room gives '' because the door has no such room. A parameter
        /// the room lacks (Area), a column that is not a room or space column (Mark), and room 20
        /// itself all give null.
        /// </summary>
        [Theory]
        [InlineData(30L, "FromRoom - Name", "Existing", "Store")]
        [InlineData(30L, "FromRoom - Name", null, "Office")]
        [InlineData(30L, "FromRoom - Department", "New Construction", "Admin")]
        [InlineData(30L, "ToRoom – Number", "New Construction", "102")]
        [InlineData(30L, "Room - Name", "New Construction", "")]
        [InlineData(30L, "Space - Number", "New Construction", "S1")]
        [InlineData(30L, "FromRoom - Area", "New Construction", null)]
        [InlineData(30L, "Mark", "New Construction", null)]
        [InlineData(20L, "FromRoom - Name", "New Construction", null)]
        public void GetParentSpaceValue_reads_the_room_or_space_of_the_phase(long id, string column, string phase, string result)
            => Assert.Equal(result, (string)Call("GetParentSpaceValue", El(id), column, phase == null ? null : PhaseNamed(phase), model.Document));

        /// <summary>
        /// With neither a phase nor a document, the result is '' rather than null.
        /// </summary>
        [Fact]
        public void GetParentSpaceValue_without_a_phase_leaves_the_column_empty()
            => Assert.Equal("", (string)Call("GetParentSpaceValue", El(30), "FromRoom - Name", null, null));

        /// <summary>
        /// Each storage type becomes text. Double 900 gives '900' and Integer 2 gives '2'.
        /// ElementId 3 gives the name of the level it points to. Id -1 gives ''. Id 999, which
        /// matches no element, gives the raw number. A parameter LookupParameter cannot find is
        /// passed as null and gives ''.
        /// </summary>
        [Theory]
        [InlineData("Mark", "D10")]
        [InlineData("Width", "900")]
        [InlineData("Leaves", "2")]
        [InlineData("Host Level", "Level 1")]
        [InlineData("Unset", "")]
        [InlineData("Elsewhere", "999")]
        [InlineData("Missing", "")]
        public void GetParameterValueAsString_gives_each_storage_type_as_text(string name, string text)
            => Assert.Equal(text, (string)Call("GetParameterValueAsString", El(30).LookupParameter(name), model.Document));
    }
}
