/*
 * Windows Forms dialog for a Revit add-in that turns a module from a chosen ZIP archive into a
 * loadable equipment family. Browse extracts the ZIP, binds the XML files it contains to comboBox1
 * and fills GridModule and GridProperties from the first XML file; later lookups reuse
 * comboBox1.SelectedValue as that XML path. Insert opens the "Mechanical Equipment.rft" template
 * as a separate document m_Doc and imports the first checked module's drawing. It then places a
 * small void extrusion per connection, hosts a duct or pipe connector on one of its faces, and
 * adds family parameters. Finally it saves the result as a temporary .rfa and loads it into the
 * active document m_Doc_Main. The caller must create the form with the UIApplication constructor
 * and start transactionMain before Insert. CreatePipeStructure repeats the Insert flow but gives
 * every connection a duct connector.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using RevitPlugin.Base;
using RevitPlugin.Language;
using RevitPlugin.Model;
using RevitPlugin.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using Autodesk.Revit.DB;
using System.Data;

namespace RevitPlugin
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public partial class MainForm : Form
    {
        /// <summary>
        /// Creation factory of the template family document; it is reassigned from m_Doc at the
        /// start of each Insert or CreatePipeStructure run, before any extrusion is made.
        /// </summary>
        private Autodesk.Revit.Creation.FamilyItemFactory familyFactory;
        /// <summary>
        /// Receives the first family symbol of the family loaded into the main document; a non-null
        /// value is what lets Insert commit transactionMain and close with OK.
        /// </summary>
        internal FamilySymbol familySymbols;
        /// <summary>
        /// Filled by BtnBrowse_Click; its TempPath is the extraction folder that module file names
        /// from the grid are combined with. It is only read when a checked grid row exists, and
        /// rows only exist after a successful Browse.
        /// </summary>
        private FileDetailsList fileDetailList;

        private ModuleService moduleService;

        private PropertiesService propertiesService;

        /// <summary>
        /// Only the UIApplication constructor sets this, so Insert and CreatePipeStructure need a
        /// form built that way to reach the active document.
        /// </summary>
        private UIApplication uIApplication;

        private BuiltInCategory[] bics = new BuiltInCategory[] { BuiltInCategory.OST_DuctFitting, BuiltInCategory.OST_DuctTerminal };

        /// <summary>
        /// Holds the most recently created connection extrusion; every extrusion is also kept in
        /// the local list that pairs it with its connection.
        /// </summary>
        private Extrusion extrusion;
        private CombinableElementArray m_combineElements;
        public Transaction transactionMain { get; set; }
        private double flow = 547;
        /// <summary>
        /// Stays -1 in this class, so the comparison in GridModule_SelectionChanged passes for
        /// every non-null current row.
        /// </summary>
        private int curRow = -1;
        public MainForm()
        {
            InitializeComponent();
            // The combo is bound and preselected before the handler is attached, so the initial
            // selection does not run CmbLanguage_SelectedIndexChanged, which would rewrite the
            // language file and reload grids. This constructor does not call updateLanguageinForm,
            // so labels keep their designer text until the language changes.
            CmbLanguage.DataSource = Helper.AllLanguages;
            CmbLanguage.SelectedItem = Helper.CurrentLanguage;
            CmbLanguage.SelectedIndexChanged += CmbLanguage_SelectedIndexChanged;
            this.moduleService = new ModuleService();
            this.propertiesService = new PropertiesService();
        }

        /// <summary>
        /// Upadating labels of the buttons and the Grid column's header text 
        /// according to the language selected
        /// </summary>
        private void updateLanguageinForm()
        {
            label1.Text = Helper.CurrentLanguage.Language;
            BtnBrowse.Text = Helper.CurrentLanguage.Browse;
            groupBox1.Text = Helper.CurrentLanguage.Module;
            groupBox3.Text = Helper.CurrentLanguage.Properties;
            button1.Text = Helper.CurrentLanguage.Insert;
            button2.Text = Helper.CurrentLanguage.Cancel;
            // Headers are addressed by column position: in GridModule index 0 is the checkbox
            // column, so 1 and 2 are module type and module; in GridProperties 0 to 2 are
            // description, value and units. Reordering designer columns would put texts on the
            // wrong headers.
            GridModule.Columns[1].HeaderText = Helper.CurrentLanguage.Moduletype;
            GridModule.Columns[2].HeaderText = Helper.CurrentLanguage.ModuleName;
            GridProperties.Columns[0].HeaderText = Helper.CurrentLanguage.Description;
            GridProperties.Columns[1].HeaderText = Helper.CurrentLanguage.Value;
            GridProperties.Columns[2].HeaderText = Helper.CurrentLanguage.Units;
        }

        /// <summary>
        /// Overloaded constructor of the form MainForm
        /// </summary>
        /// <param name="uIApplication"></param>
        public MainForm(UIApplication uIApplication)
        {
            InitializeComponent();
            // Labels are translated first, then the combo is bound; as in the other constructor
            // the handler is attached last so binding does not trigger it.
            updateLanguageinForm();
            CmbLanguage.DataSource = Helper.AllLanguages;
            CmbLanguage.SelectedItem = Helper.CurrentLanguage;
            CmbLanguage.SelectedIndexChanged += CmbLanguage_SelectedIndexChanged;
            this.moduleService = new ModuleService();
            this.propertiesService = new PropertiesService();
            this.uIApplication = uIApplication;
        }

        /// <summary>
        /// Lets the user pick one ZIP, extracts it, lists its XML files and, when the first XML
        /// file passes the version check, binds the module grid and the properties of the first
        /// module. On a missing XML file or a failed version check, a broken rule is added and the
        /// accumulated rule messages are shown; the grids are left unchanged.
        /// </summary>
        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Multiselect = false;
            fileDialog.Filter = "ZIP files|*.zip"; //Only zip file is allowed to select
            DialogResult result = fileDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                // GetFileList returns every extracted file with its path and an isXML flag; the
                // list is kept in fileDetailList for Insert.
                ZipService service = new ZipService();
                //File is extracted to a temporary location and their file path is added in the File details list
                fileDetailList = service.GetFileList(fileDialog.FileName);
                // DisplayMember and ValueMember are set before DataSource so the combo shows file
                // names while SelectedValue yields the XML file path. comboBox1 is disabled in the
                // designer, so the first XML file stays selected.
                comboBox1.DisplayMember = "Text";
                comboBox1.ValueMember = "Value";
                //From the xml file, value and path is set in combo box
                var xmlFiles = fileDetailList.Where(m => m.isXML == true).Select(m => new ComboBoxElements
                {
                    Text = m.fileName,
                    Value = m.filePath
                }).ToList();
                comboBox1.DataSource = xmlFiles;
                if (moduleService != null)
                {
                    if (xmlFiles.Count == 0)
                    {
                        // Raised when the archive contains no XML file.
                        moduleService.addBrokenRule(Helper.CurrentLanguage.xMLFileNotFound, ErrorTypeEnums.IO);
                        MessageBox.Show(moduleService.getBrokenRulesMessagesWithEnter());
                    }
                    else if (!moduleService.checkForXMLVersion(xmlFiles.First().Value))
                    {
                        // Raised when the first XML file fails checkForXMLVersion; only the first
                        // XML file is checked and used even if the archive holds several.
                        moduleService.addBrokenRule(Helper.CurrentLanguage.xMLFileError, ErrorTypeEnums.IO);
                        MessageBox.Show(moduleService.getBrokenRulesMessagesWithEnter());
                    }
                    else
                    {
                        //Fills the modeule grid from the xml file
                        GridModule.DataSource = moduleService.GetModuleList(xmlFiles.First().Value);
                        //By default first row is selected
                        GridModule.Rows[0].Selected = true;
                        //Properties grid will be populated
                        GridProperties.DataSource = propertiesService.getProperties(xmlFiles.First().Value, GridModule.Rows[0].DataBoundItem as ModuleModel, false);
                        // Attached only after the first bind, so populating the grid does not
                        // trigger a properties reload before the explicit one above.
                        GridModule.SelectionChanged += GridModule_SelectionChanged;
                    }
                }
            }
        }

        private void comboBox1_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (moduleService != null && propertiesService != null)
            {
                
            }
        }

        public string s_docName { get; set; }

        /// <summary>
        /// Builds and loads the family for the checked module. All edits to the template document
        /// happen in one transaction. On any exception it is rolled back, the form closes with
        /// Abort and the exception is rethrown to the caller. After a commit, the family is saved
        /// to a fresh temporary folder and loaded into the active document.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            m_Doc_Main = uIApplication.ActiveUIDocument.Document;
            List<ModuleModel> moduleList = new List<ModuleModel>();
            // The template file is expected in the same folder as the executing add-in assembly.
            string s_templateFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Mechanical Equipment.rft");
            // The template opens as its own document; m_Doc is the family being built, and later
            // helpers such as AddParameters write to it.
            m_Doc = m_Doc_Main.Application.OpenDocumentFile(s_templateFileName);
            Transaction transaction = new Transaction(m_Doc, EnumTransactionName.Newtransaction.ToString());
            transaction.Start();
            try
            {

                Autodesk.Revit.DB.View view = null;

                // The first view the collector yields is used both to orient the import and as the
                // view for face geometry; no particular view type is selected.
                FilteredElementCollector collector = new FilteredElementCollector(m_Doc).OfClass(typeof(Autodesk.Revit.DB.View));
                foreach (Autodesk.Revit.DB.View view1 in collector)
                {
                    view = view1;
                    break;
                }
                // importBounds ends up holding the bounding box of the imported drawing. Its Min.Z is reused
                // when placing every connector plane.
                BoundingBoxXYZ importBounds = new BoundingBoxXYZ();
                importBounds.Min = new Autodesk.Revit.DB.XYZ(0, 0, 0);
                importBounds.Max = new Autodesk.Revit.DB.XYZ(0, 0, 0);
                familyFactory = m_Doc.FamilyCreate;


                    // Rows are scanned in grid order and the loop stops at the first checked row,
                    // so at most one module is imported and moduleList holds at most one entry.
                    foreach (DataGridViewRow dr in GridModule.Rows)
                {
                    // A checkbox cell that was never ticked holds null, which Convert.ToBoolean
                    // turns into false.
                    if (Convert.ToBoolean(dr.Cells["SelectedCheck"].Value))
                    {
                        DWGImportOptions options = new DWGImportOptions()
                        {
                            Placement = ImportPlacement.Centered,
                            OrientToView = true,
                            Unit = ImportUnit.Millimeter
                        };
                        ElementId importedId = null;
                        // The Module cell holds a file name relative to the extraction folder,
                        // which is combined with it here.
                        var path = Path.Combine(fileDetailList.TempPath, dr.Cells["Module"].Value.ToString());
                        // The drawing is read in millimetres, centred, and oriented to the first
                        // view found. importedId receives the id of the new import instance.
                        m_Doc.Import(path, options, view, out importedId);
                        moduleList.Add(dr.DataBoundItem as ModuleModel);
                       
                        Autodesk.Revit.DB.Element imported_instance = m_Doc.GetElement(importedId);
                        importBounds = imported_instance.get_BoundingBox(view);
                        // The instance is unpinned so MoveElement may relocate it, and pinned
                        // again afterwards so it is not moved by accident in the family.
                        if (imported_instance.Pinned)
                            imported_instance.Pinned = false;
                        // This moves the drawing so its lowest point rests on Z = 0. Example:
                        // importBounds.Min.Z = -2.3 gives a move of +2.3 feet, since Revit works internally
                        // in feet. The same offset is reused for the connector planes below.
                        Autodesk.Revit.DB.XYZ translate = new Autodesk.Revit.DB.XYZ(0, 0, -importBounds.Min.Z);
                        Autodesk.Revit.DB.ElementTransformUtils.MoveElement(m_Doc, importedId, translate);
                        imported_instance.Pinned = true;
                        break;
                    }
                }
                // When no row is checked, no connectors or parameters are created, and the template
                // is rolled back and closed.
                if (moduleList.Count == 0)
                {
                    MessageBox.Show("No module selected to insert.");
                    transaction.RollBack();
                    m_Doc.Close(false);
                    return;
                }
                List<Tuple<Extrusion, connection>> extrusions = new List<Tuple<Extrusion, connection>>();
                Autodesk.Revit.Creation.Application application = m_Doc.Application.Create;
                // Always true at this point because the empty case has already returned.
                if (moduleList.Count >= 1)
                {
                    // Exposes the inserted modules through a public property.
                    _g_lstModuleModel = moduleList;
                    //create extrusion
                    foreach (ModuleModel moduleModel in moduleList)
                    {
                        // Each connection of the module gets its own extrusion, paired with the
                        // connection so the connector can later take its sizes and type.
                        foreach (connection c in moduleModel.con)
                        {
                            CurveArrArray curveArrArray = application.NewCurveArrArray();
                            CurveArray curveArray = application.NewCurveArray();
                            // The normal is flipped to point down for circular connectors that
                            // face straight up, and the origin is lifted by -importBounds.Min.Z, the same
                            // offset applied to the imported drawing, so connectors stay aligned
                            // with it. Example: with importBounds.Min.Z = -0.5 an insertion point of (1, 2,
                            // 0) becomes (1, 2, 0.5).
                            Plane plane = Plane.CreateByNormalAndOrigin((c.directionalVector.Z == 1 && c.ConnectorGeometryType == EnumConnectorGeometryType.Circle) ? new XYZ(0, 0, -1) : c.directionalVector, c.insertionPointVector + new XYZ(0, 0, -importBounds.Min.Z));
                            // Both branches append the same full circle (0 to 2π) of radius 0.1
                            // feet regardless of geometry type. The connection's real width and
                            // Height are only applied to the connector parameters, not to this
                            // profile.
                            if (c.ConnectorGeometryType == EnumConnectorGeometryType.Circle || c.ConnectorGeometryType == EnumConnectorGeometryType.Oval)
                            {
                                double radius = c.width;
                                curveArray.Append(Arc.Create(plane, 0.1, 0, 2 * Math.PI));
                            }
                            else
                                curveArray.Append(Arc.Create(plane, 0.1, 0, 2 * Math.PI));
                            curveArrArray.Append(curveArray);
                            // With isSolid set to false this creates a void extrusion 0.1 feet
                            // deep on a sketch plane built from the connection plane; its flat end
                            // faces host the connector.
                            extrusion = familyFactory.NewExtrusion(false, curveArrArray, SketchPlane.Create(m_Doc, plane), 0.1);
                            extrusion.Pinned = true;
                            extrusions.Add(new Tuple<Extrusion, connection>(extrusion, c));
                        }
                    }
                    Options geometryOption = uIApplication.Application.Create.NewGeometryOptions();
                    geometryOption.View = view;
                    geometryOption.ComputeReferences = true;
                    foreach (Tuple<Extrusion, connection> item in extrusions)
                    {

                        // For a circular extrusion the side is a cylindrical face, so the list
                        // holds only the two flat caps in the order Revit reports them. Index 1 is
                        // used normally and index 0 for circles facing straight up, whose plane
                        // normal was flipped above.
                        List<PlanarFace> planefaces = GetPlanarFaces(item.Item1, uIApplication.Application, m_Doc, view);
                        Parameter heightPara = null;
                        var connectionProfile = ConnectorsService.GetConnectorProfileType(item.Item2.ConnectorGeometryType);

                        // Connections whose connectors value is anything other than external get a
                        // pipe connector; external ones get a duct connector.
                        if (item.Item2.connectors != EnumConnectors.external)
                        {

                            var dconnectionType = ConnectorsService.GetDuctSystemType(item.Item2.connectorsType);
                            var pconnectionType = ConnectorsService.GetPipeSystemType(item.Item2.PipeConnectorsType);
                            Reference reference = planefaces[1].Reference;
                            if (item.Item2.directionalVector.Z == 1 && item.Item2.ConnectorGeometryType == EnumConnectorGeometryType.Circle)
                            {
                                reference = planefaces[0].Reference;
                            }

                            ConnectorElement pipeConnector = ConnectorElement.CreatePipeConnector(m_Doc, pconnectionType, reference);

                            if (connectionProfile == ConnectorProfileType.Rectangular)
                            {
                                // A rectangular profile takes both height and width, which a pipe
                                // connector (always round) does not have, so it keeps its default
                                // size. A round profile uses Height as the diameter.
                                heightPara = pipeConnector.get_Parameter(BuiltInParameter.CONNECTOR_HEIGHT);
                                heightPara?.Set(item.Item2.Height);
                                heightPara = pipeConnector.get_Parameter(BuiltInParameter.CONNECTOR_WIDTH);
                                heightPara?.Set(item.Item2.width);
                            }
                            else if (connectionProfile == ConnectorProfileType.Round)
                            {
                                heightPara = pipeConnector.get_Parameter(BuiltInParameter.CONNECTOR_DIAMETER);
                                heightPara.Set(item.Item2.Height);
                            }
                            heightPara = pipeConnector.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM);
                            // The pipe connector keeps the pipe system type it was created with.
                            heightPara.Set((int)pconnectionType);
                        }
                        else
                        {
                            var dconnectionType = ConnectorsService.GetDuctSystemType(item.Item2.connectorsType);
                            Reference reference = planefaces[1].Reference;

                            if (item.Item2.directionalVector.Z == 1 && item.Item2.ConnectorGeometryType == EnumConnectorGeometryType.Circle)
                            {
                                reference = planefaces[0].Reference;
                            }

                            // The duct connector takes the system type mapped from the connection
                            // and the profile mapped from its geometry type, hosted on the chosen
                            // cap face.
                            ConnectorElement ductConnector = ConnectorElement.CreateDuctConnector(m_Doc, dconnectionType, connectionProfile, reference);

                            if (connectionProfile == ConnectorProfileType.Rectangular)
                            {
                                heightPara = ductConnector.get_Parameter(BuiltInParameter.CONNECTOR_HEIGHT);
                                heightPara.Set(item.Item2.Height);
                                heightPara = ductConnector.get_Parameter(BuiltInParameter.CONNECTOR_WIDTH);
                                heightPara.Set(item.Item2.width);
                            }
                            else if (connectionProfile == ConnectorProfileType.Round)
                            {
                                heightPara = ductConnector.get_Parameter(BuiltInParameter.CONNECTOR_DIAMETER);
                                heightPara.Set(item.Item2.Height);
                            }

                            heightPara = ductConnector.get_Parameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM);
                            // The duct system type parameter is written as an integer, 2 for
                            // supply or exhaust air and 1 for every other mapped type.
                            if (dconnectionType == DuctSystemType.SupplyAir || dconnectionType == DuctSystemType.ExhaustAir)
                            {
                                heightPara.Set(2);
                            }
                            else
                            {
                                heightPara.Set(1);

                            }
                            heightPara = ductConnector.get_Parameter(BuiltInParameter.RBS_COEFFICIENT_DUCT_FLOW_CONDITION);
                            // Extra connector properties for this connection are read from the
                            // selected XML file for the first module. Each is looked up by its
                            // upper-cased name. A name the connector lacks makes LookupParameter
                            // return null, so Set throws; that exception is caught and logged, so
                            // one unknown name does not abort the insert.
                            var mepconnectionproperty = propertiesService.getConnectionProperties(Convert.ToString(comboBox1.SelectedValue), moduleList.FirstOrDefault(), item.Item2.ConnectionId);
                            foreach (PropertiesModel p in mepconnectionproperty)
                            {
                                try
                                {
                                    heightPara = ductConnector.LookupParameter(p.parameterName.ToUpper());
                                    heightPara.Set(p.value);
                                }
                                catch
                                {
                                    ErrorLog.logError("Parameter is not present in connector parameter list (parameter name - " + p.parameterName.ToUpper(), ErrorTypeEnums.File);
                                }
                            }
                        }
                    }
                }
                // Unlike the grid display, which passes false, this lookup passes true; the
                // resulting list becomes the family parameters.
                List<PropertiesModel> propertyModelList = propertiesService.getProperties(Convert.ToString(comboBox1.SelectedValue), moduleList.FirstOrDefault(), true);
                AddParameters("", propertyModelList);
                // Joins geometry in the family document before the transaction is committed.
                m_Doc.AutoJoinElements();
                // The commit must come before SaveAs, because a Revit document cannot be saved
                // while a transaction is open on it.
                transaction.Commit();
            }
            catch (Exception)
            {
                transaction.RollBack();
                this.Close();
                DialogResult = DialogResult.Abort;
                throw;
            }

            XMLService xmlservice = new XMLService();
            if (xmlservice != null)
            {
                String fName = xmlservice.getFamilyName(comboBox1.SelectedValue.ToString());
                Random ran = new Random();
                var tempRoot = Path.GetTempPath();
                string folderPrefix = "test";
                // Builds a random folder name from the text of a random double. For example,
                // 0.7316 becomes "0.7316", Trim('0') gives ".7316", Trim('.') gives "7316", and
                // the folder is "test7316". Trailing zeros are stripped too, so 0.5730 also yields
                // "test573".
                string randomDigits = ran.NextDouble().ToString().Trim('0');
                var folderName = folderPrefix + randomDigits.Trim('.');
                // The family file name is the XML family name followed by a yyyyMMdd-HHmmss
                // timestamp and the .rfa extension.
                var temporaryPath = Path.Combine(tempRoot, folderName, (fName + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".rfa"));
                if (Directory.Exists(Path.GetDirectoryName(temporaryPath)))
                {
                    // Directory.Delete without the recursive flag removes only an empty folder and
                    // throws if files are left in it.
                    System.IO.Directory.Delete(Path.GetDirectoryName(temporaryPath));
                }
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(temporaryPath));
                if (File.Exists(temporaryPath))
                    File.Delete(temporaryPath);

                // The saved file is the one loaded into the main document next.
                m_Doc.SaveAs(temporaryPath);


                IFamilyLoadOptions loadOptions = new FamilyLoadOptions();
                Family family;
                // The family is loaded into the active document, which is why the caller's
                // transaction on that document has to be open.
                m_Doc_Main.LoadFamily(temporaryPath, loadOptions, out family);
                // Only the first symbol id is taken; a family with several types still yields one
                // symbol.
                foreach (ElementId s in family.GetFamilySymbolIds())
                {
                    familySymbols = m_Doc_Main.GetElement(s) as FamilySymbol;
                    break;
                }
                // transactionMain is never assigned in this class, so the caller must set it and
                // start it on the main document before Insert is clicked. It is committed only
                // when the loaded family gives a symbol.
                if (familySymbols != null)
                {
                    transactionMain.Commit();
                    this.Close();
                    DialogResult = DialogResult.OK;
                }
            }
        }

        #region Create Pipe structure from xml

        /// <summary>
        /// Same steps as the Insert handler with three differences: every connection gets a duct
        /// connector, the extra connector properties come from getPipeConnectionProperties, and
        /// _g_lstModuleModel is not set.
        /// </summary>
        public void CreatePipeStructure()
        {
            m_Doc_Main = uIApplication.ActiveUIDocument.Document;
            List<ModuleModel> moduleList = new List<ModuleModel>();
            string s_templateFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Mechanical Equipment.rft");
            m_Doc = m_Doc_Main.Application.OpenDocumentFile(s_templateFileName);
            Transaction transaction = new Transaction(m_Doc, EnumTransactionName.Newtransaction.ToString());
            transaction.Start();
            try
            {

                Autodesk.Revit.DB.View view = null;

                FilteredElementCollector collector = new FilteredElementCollector(m_Doc).OfClass(typeof(Autodesk.Revit.DB.View));
                foreach (Autodesk.Revit.DB.View view1 in collector)
                {
                    view = view1;
                    break;
                }
                BoundingBoxXYZ importBounds = new BoundingBoxXYZ();
                importBounds.Min = new Autodesk.Revit.DB.XYZ(0, 0, 0);
                importBounds.Max = new Autodesk.Revit.DB.XYZ(0, 0, 0);
                familyFactory = m_Doc.FamilyCreate;


                // As in Insert, only the first checked row is imported and the loop stops there.
                foreach (DataGridViewRow dr in GridModule.Rows)
                {
                    if (Convert.ToBoolean(dr.Cells["SelectedCheck"].Value))
                    {
                        DWGImportOptions options = new DWGImportOptions()
                        {
                            Placement = ImportPlacement.Centered,
                            OrientToView = true,
                            Unit = ImportUnit.Millimeter
                        };
                        ElementId importedId = null;
                        var path = Path.Combine(fileDetailList.TempPath, dr.Cells["Module"].Value.ToString());
                        m_Doc.Import(path, options, view, out importedId);
                        moduleList.Add(dr.DataBoundItem as ModuleModel);

                        Autodesk.Revit.DB.Element imported_instance = m_Doc.GetElement(importedId);
                        importBounds = imported_instance.get_BoundingBox(view);
                        if (imported_instance.Pinned)
                            imported_instance.Pinned = false;
                        // Lifts the drawing so its lowest point sits at Z = 0; the same offset is
                        // added to each connection plane origin below.
                        Autodesk.Revit.DB.XYZ translate = new Autodesk.Revit.DB.XYZ(0, 0, -importBounds.Min.Z);
                        Autodesk.Revit.DB.ElementTransformUtils.MoveElement(m_Doc, importedId, translate);
                        imported_instance.Pinned = true;
                        break;
                    }
                }
                if (moduleList.Count == 0)
                {
                    MessageBox.Show("No module selected to insert.");
                    transaction.RollBack();
                    m_Doc.Close(false);
                    return;
                }
                List<Tuple<Extrusion, connection>> extrusions = new List<Tuple<Extrusion, connection>>();
                Autodesk.Revit.Creation.Application application = m_Doc.Application.Create;
                if (moduleList.Count >= 1)
                {
                    //create extrusion
                    foreach (ModuleModel moduleModel in moduleList)
                    {
                        foreach (connection c in moduleModel.con)
                        {
                            CurveArrArray curveArrArray = application.NewCurveArrArray();
                            CurveArray curveArray = application.NewCurveArray();
                            // Circles facing straight up get a downward normal, and the origin
                            // gets the same lift as the imported drawing.
                            Plane plane = Plane.CreateByNormalAndOrigin((c.directionalVector.Z == 1 && c.ConnectorGeometryType == EnumConnectorGeometryType.Circle) ? new XYZ(0, 0, -1) : c.directionalVector, c.insertionPointVector + new XYZ(0, 0, -importBounds.Min.Z));
                            if (c.ConnectorGeometryType == EnumConnectorGeometryType.Circle || c.ConnectorGeometryType == EnumConnectorGeometryType.Oval)
                            {
                                double radius = c.width;
                                curveArray.Append(Arc.Create(plane, 0.1, 0, 2 * Math.PI));
                            }
                            else
                                curveArray.Append(Arc.Create(plane, 0.1, 0, 2 * Math.PI));
                            curveArrArray.Append(curveArray);
                            extrusion = familyFactory.NewExtrusion(false, curveArrArray, SketchPlane.Create(m_Doc, plane), 0.1);
                            extrusion.Pinned = true;
                            extrusions.Add(new Tuple<Extrusion, connection>(extrusion, c));
                        }
                    }
                    Options geometryOption = uIApplication.Application.Create.NewGeometryOptions();
                    geometryOption.View = view;
                    geometryOption.ComputeReferences = true;
                    foreach (Tuple<Extrusion, connection> e in extrusions)
                    {

                        List<PlanarFace> planefaces = GetPlanarFaces(e.Item1, uIApplication.Application, m_Doc, view);
                        Parameter heightPara = null;
                        var connectionProfile = ConnectorsService.GetConnectorProfileType(e.Item2.ConnectorGeometryType);
                        var dconnectionType = ConnectorsService.GetDuctSystemType(e.Item2.connectorsType);
                        // Cap face 1 is used except for upward circles, which use cap face 0 as in
                        // Insert.
                        Reference reference = planefaces[1].Reference;

                        if (e.Item2.directionalVector.Z == 1 && e.Item2.ConnectorGeometryType == EnumConnectorGeometryType.Circle)
                        {
                            reference = planefaces[0].Reference;
                        }

                        ConnectorElement ductConnector = ConnectorElement.CreateDuctConnector(m_Doc, dconnectionType, connectionProfile, reference);

                        if (connectionProfile == ConnectorProfileType.Rectangular)
                        {
                            heightPara = ductConnector.get_Parameter(BuiltInParameter.CONNECTOR_HEIGHT);
                            heightPara.Set(e.Item2.Height);
                            heightPara = ductConnector.get_Parameter(BuiltInParameter.CONNECTOR_WIDTH);
                            heightPara.Set(e.Item2.width);
                        }
                        else if (connectionProfile == ConnectorProfileType.Round)
                        {
                            heightPara = ductConnector.get_Parameter(BuiltInParameter.CONNECTOR_DIAMETER);
                            heightPara.Set(e.Item2.Height);
                        }
                        heightPara = ductConnector.get_Parameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM);
                        if (dconnectionType == DuctSystemType.SupplyAir || dconnectionType == DuctSystemType.ExhaustAir)
                        {
                            heightPara.Set(2);
                        }
                        else
                        {
                            heightPara.Set(1);

                        }
                        // Failed lookups are logged and skipped in the same way as in Insert.
                        var mepconnectionproperty = propertiesService.getPipeConnectionProperties(Convert.ToString(comboBox1.SelectedValue), moduleList.FirstOrDefault(), e.Item2.ConnectionId);
                        foreach (PropertiesModel p in mepconnectionproperty)
                        {
                            try
                            {
                                heightPara = ductConnector.LookupParameter(p.parameterName.ToUpper());
                                heightPara.Set(p.value);
                            }
                            catch
                            {
                                ErrorLog.logError("Parameter is not present in connector parameter list (parameter name - " + p.parameterName.ToUpper(), ErrorTypeEnums.File);
                            }

                        }

                    }
                }
                List<PropertiesModel> propertyModelList = propertiesService.getProperties(Convert.ToString(comboBox1.SelectedValue), moduleList.FirstOrDefault(), true);
                AddParameters("", propertyModelList);
                m_Doc.AutoJoinElements();
                transaction.Commit();
            }
            catch (Exception)
            {
                transaction.RollBack();
                this.Close();
                DialogResult = DialogResult.Abort;
                throw;
            }

            XMLService xmlservice = new XMLService();
            if (xmlservice != null)
            {
                String fName = xmlservice.getFamilyName(comboBox1.SelectedValue.ToString());
                Random ran = new Random();
                var tempRoot = Path.GetTempPath();
                string folderPrefix = "test";
                string randomDigits = ran.NextDouble().ToString().Trim('0');
                var folderName = folderPrefix + randomDigits.Trim('.');
                // The temporary folder and file name are built as in Insert: a random "test"
                // folder under the temp path and a timestamped .rfa file name.
                var temporaryPath = Path.Combine(tempRoot, folderName, (fName + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".rfa"));
                if (Directory.Exists(Path.GetDirectoryName(temporaryPath)))
                {
                    System.IO.Directory.Delete(Path.GetDirectoryName(temporaryPath));
                }
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(temporaryPath));
                if (File.Exists(temporaryPath))
                    File.Delete(temporaryPath);

                m_Doc.SaveAs(temporaryPath);


                IFamilyLoadOptions loadOptions = new FamilyLoadOptions();
                Family family;
                m_Doc_Main.LoadFamily(temporaryPath, loadOptions, out family);
                foreach (ElementId s in family.GetFamilySymbolIds())
                {
                    familySymbols = m_Doc_Main.GetElement(s) as FamilySymbol;
                    break;
                }
                if (familySymbols != null)
                {
                    transactionMain.Commit();
                    this.Close();
                    DialogResult = DialogResult.OK;
                }
            }
        }

        #endregion

        #region External functions

        /// <summary>
        /// Returns every planar face of every solid in the extrusion's geometry, in the order Revit
        /// reports them. Non-solid objects and curved faces are skipped, so the list may be empty.
        /// ComputeReferences is set so each face carries a Reference that a connector can be hosted
        /// on.
        /// </summary>
        public List<PlanarFace> GetPlanarFaces(Extrusion extrusion, Autodesk.Revit.ApplicationServices.Application application, Autodesk.Revit.DB.Document m_Doc, Autodesk.Revit.DB.View activeView)
        {
            Options option = application.Create.NewGeometryOptions();
            option.View = activeView;
            option.ComputeReferences = true;
            List<PlanarFace> listPlanarFace = new List<PlanarFace>();
            // Geometry 
            GeometryElement geomElement = extrusion.get_Geometry(option);

            foreach (GeometryObject geomObj in geomElement)
            {
                Solid solid = geomObj as Solid;

                if (null != solid)
                {                    
                    foreach (Face faceAsset in solid.Faces)
                    {
                        if (faceAsset is PlanarFace)
                        {
                            listPlanarFace.Add(faceAsset as PlanarFace);
                        }
                    }
                }
            }

            return listPlanarFace;
        }

        /// <summary>
        /// Returns the last planar face found across all solids, or null when there is none. This
        /// options object does not set ComputeReferences, so the face's Reference is not computed.
        /// </summary>
        private Autodesk.Revit.DB.PlanarFace GetLastPlanarFace(Autodesk.Revit.DB.Extrusion ext)
        {
            Options option = uIApplication.Application.Create.NewGeometryOptions();
            option.View = m_Doc.ActiveView;
            Autodesk.Revit.DB.PlanarFace planarFace = null;
            // Geometry 
            GeometryElement geomElement = ext.get_Geometry(option);

            foreach (GeometryObject geomObj in geomElement)
            {
                Autodesk.Revit.DB.Solid solid = geomObj as Autodesk.Revit.DB.Solid;

                if (null != solid)
                {
                    foreach (Autodesk.Revit.DB.Face faceAsset in solid.Faces)
                    {
                        if (faceAsset is Autodesk.Revit.DB.PlanarFace)
                        {
                            planarFace = faceAsset as Autodesk.Revit.DB.PlanarFace;
                        }
                    }
                }
            }

            return planarFace;
        }
        /// <summary>
        /// Looks in m_Doc for the first non-template floor plan named exactly "Ref. Level"; returns
        /// null if there is no such view.
        /// </summary>
        private Autodesk.Revit.DB.View GetView()
        {
            Autodesk.Revit.DB.View view = null;
            List<Element> listViews = new List<Element>();
            FilteredElementCollector collector = new FilteredElementCollector(m_Doc);
            listViews.AddRange(collector.OfClass(typeof(Autodesk.Revit.DB.View)).ToElements());
            foreach (Autodesk.Revit.DB.View v in listViews)
            {
                if (!v.IsTemplate && v.ViewType == ViewType.FloorPlan && v.Name == "Ref. Level")
                {
                    view = v;
                    break;
                }
            }
            return view;
        }
        #endregion

        /// <summary>
        /// Creates a new family type named after the XML family name. Because the new type becomes
        /// the current type, every following Set writes to it. The method then records the import
        /// date, sets the Manufacturer and Model parameters, and adds one family parameter per
        /// property with a name that does not clash.
        /// </summary>
        private void AddParameters(String DWGFileName, List<PropertiesModel> propertyModelList)
        {
            FamilyManager familyManager = m_Doc.FamilyManager;
            XMLService xmlService = new XMLService();
            Dictionary<String, String> containName = new Dictionary<String, String>();
            familyManager.NewType(xmlService.getFamilyName(comboBox1.SelectedValue.ToString()));

            //addParameters

            String importDate = DateTime.Now.ToString("yyyy-MM-dd");
            // ImportTime is a text type parameter holding the date in yyyy-MM-dd form.
            FamilyParameter iTime = familyManager.AddParameter("ImportTime", BuiltInParameterGroup.INVALID, ParameterType.Text, false);

            familyManager.Set(iTime, importDate);

            // Manufacturer and Model are looked up by name in the template; if one is absent the
            // Set call fails and the caller's catch rolls the transaction back.
            FamilyParameter manufacturerapara = familyManager.get_Parameter("Manufacturer");

            familyManager.Set(manufacturerapara, "Contoso Air");
            // containName seeds the names already taken, so later properties with these names get
            // a numeric suffix.
            containName.Add("Manufacturer", "Contoso Air");

            FamilyParameter model = familyManager.get_Parameter("Model");

            familyManager.Set(model, xmlService.getFamilyName(comboBox1.SelectedValue.ToString()));
            containName.Add("Model", xmlService.getFamilyName(comboBox1.SelectedValue.ToString()));

            int loop = 0;
            foreach (PropertiesModel p in propertyModelList)
            {
                loop = 0;
                // The name is made unique by appending a counter to the untrimmed parameterName.
                // For example, if "Model" is taken, the property becomes "Model1", or "Model2"
                // when "Model1" is taken too.
                String uniqueName = p.parameterName.Trim().TrimStringTab();
                while (containName.ContainsKey(uniqueName))
                {
                    loop++;
                    uniqueName = p.parameterName + loop;
                }


                BuiltInParameterGroup parameterGroups = BuiltInParameterGroup.INVALID;
                ParameterType parameterType = ParameterType.Text;
                try
                {
                    // The group text is upper-cased and parsed as a BuiltInParameterGroup name;
                    // any parse failure falls back to INVALID.
                    parameterGroups = (Autodesk.Revit.DB.BuiltInParameterGroup)Enum.Parse(typeof(Autodesk.Revit.DB.BuiltInParameterGroup), p.parameterGroup.ToUpper());
                }
                catch
                {
                    parameterGroups = BuiltInParameterGroup.INVALID;
                }

                try
                {
                    // The type text is parsed as written, case-sensitive; any parse failure falls
                    // back to Text.
                    parameterType = (Autodesk.Revit.DB.ParameterType)Enum.Parse(typeof(Autodesk.Revit.DB.ParameterType), p.parameterType);
                }
                catch
                {
                    parameterType = ParameterType.Text;
                }
                FamilyParameter parameter = familyManager.AddParameter(uniqueName, parameterGroups, parameterType, p.isInstanceParameter);
                // The stored value joins value and units with a space, for example value "12" and
                // units "kg" give "12 kg".
                familyManager.Set(parameter, String.Format("{0} {1}", p.value, p.Units).TrimStringTab());
                // Records the final name so that later duplicates receive a suffix.
                containName.Add(uniqueName, p.value.TrimStringTab());
            }
        }

        /// <summary>
        /// The template family document opened by Insert or CreatePipeStructure, which the helper
        /// methods read and write.
        /// </summary>
        public Document m_Doc { get; set; }

        /// <summary>
        /// Set by the Insert handler to the checked modules, which means at most one entry.
        /// </summary>
        public List<ModuleModel> _g_lstModuleModel { get; set; }

        public DataTable _g_dtNewSetting { get; set; }

        /// <summary>
        /// The active document of the UIApplication, into which the built family is loaded.
        /// </summary>
        public Document m_Doc_Main { get; set; }

        private void button2_Click(object sender, EventArgs e)
        {
            // DialogResult is set before Close so the caller sees Cancel.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void GridModule_SelectionChanged(object sender, EventArgs e)
        {
            // Properties are re-read from the XML whenever the current row differs from curRow;
            // while the grid is rebound there is no current row.
            if (GridModule.CurrentRow != null && GridModule.CurrentRow.Index != curRow)
            {
                // Properties for the newly current module are read from the selected XML file with
                // the same false flag that Browse uses.
                GridProperties.DataSource = propertiesService.getProperties(Convert.ToString(comboBox1.SelectedValue), GridModule.CurrentRow.DataBoundItem as ModuleModel, false);
            }
        }

        /// <summary>
        /// Stores the chosen language globally and writes it to the language file, where every
        /// non-English choice is saved as Swedish. It then relabels the form and, once modules are
        /// listed, reloads the properties grid so its texts follow the new language.
        /// </summary>
        private void CmbLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            Helper.CurrentLanguage = CmbLanguage.SelectedItem as ILanguage;
            if (Helper.CurrentLanguage.Name == EnumLanguage.English)
            {
                Helper helper = new Helper();
                helper.setLanguageToFile(EnumLanguage.English);
            }
            else
            {
                Helper helper = new Helper();
                helper.setLanguageToFile(EnumLanguage.Swedish);
            }
            updateLanguageinForm();
            // The reload is guarded on rows existing because updatePropertiesGrid reads
            // GridModule.CurrentRow.
            if (GridModule != null && GridModule.Rows.Count > 0)
            {
                updatePropertiesGrid();
            }
        }

        /// <summary>
        /// Rebinds the properties of the current module row; it needs a non-null CurrentRow and a
        /// selected XML path in comboBox1.
        /// </summary>
        private void updatePropertiesGrid()
        {
            GridProperties.DataSource = propertiesService.getProperties(Convert.ToString(comboBox1.SelectedValue), GridModule.CurrentRow.DataBoundItem as ModuleModel, false);
        }

        private void MainForm_Load(object sender, EventArgs e)
        {

        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {

        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            
        }
    }
}
