/*
 * Supplies the import tests with module XML, zips built from it with a DXF drawing, and a runner
 * that executes the plugin command while a Windows Forms timer drives its forms. RunCommand opens
 * a model with a level and a floor plan, starts the timer, then calls Program.Execute on the same
 * thread. Each tick looks at the last open form and, when the next step's ready check passes,
 * posts that step's action to it, so steps run strictly in order. Click, Browse and Message build
 * ready/act pairs that find controls through private fields or by walking the control tree. Every
 * file goes into one temp folder, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace RevitPlugin.Tests.Mep
{
    /// <summary>A module zip as the supplier sends it (module.xml and the drawing it names), a
    /// model, and a user at the form: the steps act on the topmost window once it is ready.</summary>
    public sealed class ModuleZip : IDisposable
    {
        /// <summary>
        /// Two duct connections and one pipe connection, sized and placed in millimetres, plus one
        /// visible and one hidden parameter. refdxf names the drawing entry that Zip adds.
        /// </summary>
        public const string Module = @"
  <module type=""0"" refdxf=""unit.dxf"">
    <module-parameters>
      <parameter visible=""1"" engtext=""Airflow"" svtext=""Luftflöde"" unit=""m3/s"" parameter-name=""Airflow"" parameter-type=""Text"" parameter-group=""PG_MECHANICAL"" is-instance=""0"">0.9</parameter>
      <parameter visible=""0"" engtext=""Serial"" svtext=""Serienummer"" unit="""" parameter-name=""Serial"" parameter-type=""Text"" parameter-group=""PG_DATA"" is-instance=""1"">A-17</parameter>
    </module-parameters>
    <connection-data>
      <connection id=""1"" connectiontype=""c"" systemtype=""Inlet"" connectors=""d"">
        <sizeattributes><size>250</size></sizeattributes>
        <directional-vector x=""-1"" y=""0"" z=""0"" /><rotational-vector x=""0"" y=""0"" z=""1"" />
        <insertion-point x=""-600"" y=""0"" z=""400"" />
      </connection>
      <connection id=""2"" connectiontype=""r"" systemtype=""Exhaust"" connectors=""d"">
        <sizeattributes><size height=""300"" width=""500"" /></sizeattributes>
        <directional-vector x=""1"" y=""0"" z=""0"" /><rotational-vector x=""0"" y=""0"" z=""1"" />
        <insertion-point x=""600"" y=""0"" z=""400"" />
      </connection>
    </connection-data>
    <pipe-connection-data>
      <connection id=""3"" connectiontype=""c"" connectors=""p"" pipesystemtype=""SupplyHydronic"">
        <sizeattributes><size>32</size></sizeattributes>
        <directional-vector x=""0"" y=""0"" z=""1"" /><rotational-vector x=""0"" y=""0"" z=""1"" />
        <insertion-point x=""0"" y=""0"" z=""800"" />
      </connection>
    </pipe-connection-data>
  </module>";

        // A box 1200 x 800 x 800 mm drawn as one line from corner to corner.
        private const string Drawing = "0\nSECTION\n2\nENTITIES\n0\nLINE\n8\n0\n10\n-600\n20\n-400\n30\n0\n11\n600\n21\n400\n31\n800\n0\nENDSEC\n0\nEOF\n";

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "mep-" + Guid.NewGuid().ToString("N"));

        public ModuleZip() { Directory.CreateDirectory(Folder); }

        /// <summary>
        /// The version attribute is inserted as raw text, so tests can pass another version, none,
        /// or text that breaks the XML.
        /// </summary>
        public static string Xml(string versionAttribute = @" version=""1.1""") =>
            $@"<?xml version=""1.0"" encoding=""utf-8""?><revit-xml{versionAttribute}><generalinfo air-handler-unit-term=""AHU,Nordic"" />{Module}</revit-xml>";

        /// <summary>
        /// Always writes module.xml in the folder, replacing any earlier one, and returns its path.
        /// </summary>
        public string WriteXml(string xml)
        {
            string path = Path.Combine(Folder, "module.xml");
            File.WriteAllText(path, xml);
            return path;
        }

        /// <summary>The zip with the drawing and, unless xml is null, module.xml.</summary>
        public string Zip(string xml)
        {
            // A new GUID for each zip, so a second browse is given a different file.
            string path = Path.Combine(Folder, "module" + Guid.NewGuid().ToString("N") + ".zip");
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // With xml null, module.xml is left out and the zip holds only the drawing.
                if (xml != null) using (var w = new StreamWriter(zip.CreateEntry("module.xml").Open())) w.Write(xml);
                using (var w = new StreamWriter(zip.CreateEntry("unit.dxf").Open())) w.Write(Drawing);
            }
            return path;
        }

        /// <summary>Opens a model and runs the command as its button does while the steps act.</summary>
        public (Result result, Document model) RunCommand(params (Func<Form, bool> ready, Action<Form> act)[] steps)
        {
            string modelPath = Path.Combine(Folder, "model.json");
            File.WriteAllText(modelPath, @"{ ""elements"": [ { ""class"": ""Level"", ""id"": 1, ""name"": ""Level 1"" },
                { ""class"": ""ViewPlan"", ""id"": 2, ""name"": ""Level 1"", ""viewType"": ""FloorPlan"", ""levelId"": 1 } ] }");
            var ui = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
            Document model = ui.OpenAndActivateDocument(modelPath).Document;
            // next is the index of the step waiting to run; failed keeps the exception from a
            // failing action.
            int next = 0;
            Exception failed = null;
            // After 60 seconds a tick closes the top form, so a stuck dialog ends the command
            // instead of hanging the test.
            DateTime end = DateTime.Now.AddSeconds(60);
            // This timer ticks only while a message loop runs, which here means while the
            // command's modal forms are shown.
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // The last open form is taken as the topmost one.
                    Form top = Application.OpenForms.Cast<Form>().LastOrDefault();
                    if (top == null) return;
                    if (DateTime.Now > end) { top.Close(); return; }
                    // Posted, so that the timer goes on ticking in a dialog the step opens.
                    if (next < steps.Length && steps[next].ready(top)) { var act = steps[next++].act; top.BeginInvoke((Action)(() => { try { act(top); } catch (Exception ex) { failed = ex; top.Close(); } })); }
                };
                timer.Start();
                string message = "";
                // Execute blocks until the command's forms close, and every step runs inside this
                // call.
                Result result = new Program().Execute(new ExternalCommandData(ui), ref message, new ElementSet());
                // A failing action closed its form and left its exception here, which fails the
                // test.
                Assert.Null(failed);
                // Every step must have run; otherwise the count and Execute's message are
                // reported.
                Assert.True(next == steps.Length, "steps done: " + next + "; " + message);
                return (result, model);
            }
        }

        // ---- the user's steps ----

        public static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        /// <summary>
        /// Ready when the top form is MainForm and the optional condition holds; the action clicks
        /// the private button field of that name.
        /// </summary>
        public static (Func<Form, bool>, Action<Form>) Click(string button, Func<MainForm, bool> when = null)
            => (f => f is MainForm m && (when == null || when(m)), f => Field<Button>(f, button).PerformClick());

        /// <summary>
        /// Two steps: click BtnBrowse on MainForm, then fill in the open-file dialog.
        /// </summary>
        public static (Func<Form, bool>, Action<Form>)[] Browse(string zip) => new (Func<Form, bool>, Action<Form>)[]
        {
            Click("BtnBrowse"),
            // The file dialog: type the name, click Open.
            (f => !(f is MainForm) && Controls(f).OfType<Button>().Any(b => b.Text == "Open"), f =>
            {
                // The editable combo box is taken for the file-name field.
                Controls(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = zip;
                Controls(f).OfType<Button>().First(b => b.Text == "Open").PerformClick();
            }),
        };

        /// <summary>Notes a message box's text and closes it.</summary>
        public static (Func<Form, bool>, Action<Form>) Message(List<string> shown)
            => (f => f.GetType().Name == "MessageBoxForm", f => { shown.Add(Field<string>(f, "msgbox_text")); f.Close(); });

        /// <summary>
        /// The module list is MainForm's private GridModule field.
        /// </summary>
        public static DataGridView Modules(MainForm f) => Field<DataGridView>(f, "GridModule");

        /// <summary>
        /// Flattens the control tree depth-first, placing each control before its children.
        /// </summary>
        private static IEnumerable<Control> Controls(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Controls(x)));

        /// <summary>
        /// The recursive delete removes the model, module.xml and every zip.
        /// </summary>
        public void Dispose() => Directory.Delete(Folder, true);
    }
}
