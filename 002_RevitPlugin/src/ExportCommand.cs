/*
 * Adds a ribbon button to Revit and runs a data export behind it. At startup App creates or reuses
 * a tab and panel, then registers a push button that points at ExportCommand by its full type
 * name. ExportCommand.Execute asks LicenseManager whether it may run, then loops over a selection
 * window. In schedule mode it writes the body text of the chosen schedules to an .xlsx workbook.
 * Otherwise it collects elements of the chosen categories from the host and, if asked, from loaded
 * links, keeps those that pass the phase filter and the FilterRule list, and fills one string
 * column per chosen name for a preview window; cells and rule checks both read values from fixed
 * pseudo-names, from 'Prefix - Parameter' room lookups or from instance and then type parameters.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Plumbing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using OfficeOpenXml;
using System.Reflection;

namespace RevitPlugin
{
    /// <summary>
    /// Точка входа для плагина revit.
    /// Реализует IExternalApplication для регистрации вкладки и кнопки на ленте интерфейса.
    /// </summary>
        public class App : IExternalApplication
        {
            /// <summary>
            /// Метод, вызываемый при запуске плагина.
            /// Создает пользовательскую вкладку и панель на ленте, добавляет на неё кнопку с иконкой.
            /// </summary>
            public Result OnStartup(UIControlledApplication application)
            {
                // The tab and panel are found again by these exact strings, so running startup a
                // second time reuses them instead of adding duplicates.
                string tabName = "Callavio";
                string panelName = "Callavio Modules";

                // Создаем вкладку (если она не создана ранее)
                try
                {
                    application.CreateRibbonTab(tabName);
                }
                catch
                {
                    // Ошибка возникает, если вкладка с таким именем уже существует.
                    // В этом случае игнорируем исключение и продолжаем.
                }

                // Создаем панель на этой вкладке
                RibbonPanel panel = null;
                // Reuses a panel of the same name already on the tab; only when none is found is a
                // new one created below.
                foreach (RibbonPanel p in application.GetRibbonPanels(tabName))
                {
                    if (p.Name == panelName)
                    {
                        panel = p;
                        break;
                    }
                }
                
                if (panel == null)
                    panel = application.CreateRibbonPanel(tabName, panelName);

                // Создаем данные для кнопки
                string assemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // The last argument must be the full type name of the command class in the
                // assembly at assemblyPath, so renaming or moving ExportCommand without updating
                // this string leaves the button unable to start the command.
                PushButtonData pushButtonData = new PushButtonData(
                    "ExportCommand",
                    "Callavio",
                    assemblyPath,
                    "RevitPlugin.ExportCommand");

                // If LoadResourceImage returns null, LargeImage is null and the button is added
                // without an icon.
                pushButtonData.ToolTip = "Открыть окно выбора параметров для выгрузки данных.";
                
                // Устанавливаем иконку для кнопки из ресурсов сборки (Embedded Resource)
                pushButtonData.LargeImage = LoadResourceImage("RevitPlugin.32x32.ich.bmp");

                // Добавляем кнопку на панель
                panel.AddItem(pushButtonData);

                return Result.Succeeded;
            }

            /// <summary>
            /// Метод, вызываемый при выгрузке плагина.
            /// </summary>
            public Result OnShutdown(UIControlledApplication application)
            {
                // There is nothing to release here, because startup keeps no state beyond the
                // ribbon items.
                return Result.Succeeded;
            }

            /// <summary>
            /// Вспомогательный метод для чтения изображения из ресурсов сборки.
            /// </summary>
            private System.Windows.Media.Imaging.BitmapSource LoadResourceImage(string resourceName)
            {
                // Any failure while opening or decoding the resource gives null, so a missing or
                // broken icon never stops OnStartup.
                try
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    // The name must match the embedded resource's manifest name, which is built
                    // from the default namespace and the folder path; a mismatch gives a null
                    // stream and therefore a null image.
                    using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                    {
                        if (stream == null) 
                            return null;
                        // OnLoad makes the decoder read all pixels now, so the frame stays usable
                        // after the using block disposes the stream.
                        System.Windows.Media.Imaging.BitmapDecoder decoder = System.Windows.Media.Imaging.BitmapDecoder.Create(
                            stream, 
                            System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat, 
                            System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
                        // Only the first frame is returned, which is the whole image for a bitmap.
                        return decoder.Frames[0];
                    }
                }
                catch 
                { 
                    return null; 
                }
            }
        }
    
    /// <summary>
    /// Представляет правило фильтрации параметров для поиска элементов в Revit.
    /// Включает имя параметра, оператор сравнения и значение.
    /// </summary>
        public class FilterRule
        {
            /// <summary>
            /// MatchesFilterRules first compares this against the fixed pseudo-names (ID, Модель,
            /// Категория and the others) and otherwise treats it as a parameter name; the empty
            /// default keeps DisplayString free of null text.
            /// </summary>
            public string ParameterName { get; set; } = string.Empty;
            /// <summary>
            /// Read by EvaluateRule, where any value outside the handled cases makes the rule pass
            /// every element.
            /// </summary>
            public FilterOperator Operator { get; set; }
            /// <summary>
            /// Compared as text, or as a number for GreaterThan and LessThan when both sides parse.
            /// </summary>
            public string Value { get; set; } = string.Empty;

            /// <summary>
            /// Joins the three properties into one readable line, for example Mark равно '12'.
            /// </summary>
            public string DisplayString
            {
                get
                {
                    string opStr = GetOperatorString(Operator);
                    return $"{ParameterName} {opStr} '{Value}'";
                }
            }

            private string GetOperatorString(FilterOperator op)
            {
                switch (op)
                {
                    case FilterOperator.Equals: return "равно";
                    case FilterOperator.DoesNotEqual: return "не равно";
                    case FilterOperator.Contains: return "содержит";
                    case FilterOperator.DoesNotContain: return "не содержит";
                    case FilterOperator.GreaterThan: return "больше";
                    case FilterOperator.LessThan: return "меньше";
                    case FilterOperator.BeginsWith: return "начинается с";
                    // Operators without a label of their own are shown with the 'равно' text.
                    default: return "равно";
                }
            }
        }
    /// <summary>
    /// Внешняя команда Revit для массовой выгрузки параметров выбранных категорий и спецификаций.
    /// Предоставляет возможность задавать правила фильтрации, извлекать значения родительских помещений
    /// через свойства FromRoom/ToRoom/Room/Space элементов, отбирать параметры из привязанных RVT-связей моделей
    /// и экспортировать результаты в локальный Excel или визуальную таблицу.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
        public class ExportCommand : IExternalCommand
        {
            /// <summary>
            /// Both values are used as BuiltInParameter ids: the first is compared with the chosen
            /// phase's id and read per element as a phase id, and the second is searched for among
            /// a schedule's fields.
            /// </summary>
            private const BuiltInParameter PhaseCreatedParameter = (BuiltInParameter)(-1012100);
            private const BuiltInParameter ScheduleHelperFieldParameter = (BuiltInParameter)(-1002100);

            /// <summary>
            /// Returns Succeeded when the user leaves the selection window without confirming, and
            /// Failed after any logged error; a schedule export or an empty result brings the
            /// window back instead of ending the command.
            /// </summary>
            public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
            {
                try
                {
                    // Проверка лицензионной аутентификации
                    try
                    {
                        // A false result ends the command as Cancelled with nothing logged here,
                        // while an exception from the check is logged and ends it as Failed.
                        if (!LicenseManager.CheckLicenseAndLog("Callavio_Export"))
                        {
                            return Result.Cancelled;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogError("Ошибка при проверке лицензии", ex);
                        return Result.Failed;
                    }

                    UIApplication uiapp = commandData.Application;
                    // This is the host model: the selected phase and the link instances both come
                    // from it.
                    Document doc = uiapp.ActiveUIDocument.Document;

                    // These start empty, are replaced by the window's last choices in parameter
                    // mode, and are passed back into each new SelectionWindow together with
                    // lastPhase.
                    List<BuiltInCategory> selectedCats = new List<BuiltInCategory>();
            List<string> selectedParams = new List<string>();

            Phase lastPhase = null;

            // Открываем окно выбора с логикой циклического возврата назад
            while (true)
            {
                SelectionWindow window;
                try
                {
                    // A failure while building the window ends the command, because there is
                    // nothing left to show.
                    window = new SelectionWindow(doc, selectedCats, selectedParams, lastPhase);
                }
                catch (Exception ex)
                {
                    LogError("Ошибка при инициализации окна выбора (SelectionWindow)", ex);
                    return Result.Failed;
                }

                bool? dialogResult = window.ShowDialog();

                // Anything other than an explicit true, such as closing or cancelling, ends the
                // command as Succeeded.
                if (dialogResult != true)
                {
                    return Result.Succeeded;
                }

                // === РЕЖИМ СПЕЦИФИКАЦИЙ ===
                if (window.IsScheduleMode)
                {
                    // ExportSchedules shows its own message for errors while writing the workbook,
                    // so control normally comes back here and the window reopens.
                    ExportSchedules(doc, window.SelectedScheduleIds);
                    continue; // Повторно открываем окно выбора после завершения (пользователь может выгрузить другие категории)
                }

                // === РЕЖИМ ПАРАМЕТРОВ ===
                try
                {
                    // The choices are kept outside the window so the next pass of the loop can
                    // hand them back to the new window.
                    selectedCats = window.SelectedBuiltInCategories;
                    selectedParams = window.SelectedParameters ?? new List<string>();
                    lastPhase = window.SelectedPhase;
                    List<FilterRule> definedRules = window.DefinedRules;
                    bool includeLinks = window.IncludeLinkedModels;

                    // With no category or no parameter chosen there is nothing to collect, so the
                    // window is shown again.
                    if (!selectedCats.Any() || !selectedParams.Any())
                    {
                        continue;
                    }

                    // The table is named after the chosen category name and gets one text column
                    // per chosen name, in the window's order; repeated names are skipped because
                    // DataTable rejects duplicate column names.
                    DataTable dataTable = new DataTable(window.SelectedCategoryName);
                    
                    foreach (var param in selectedParams)
                    {
                        if (!dataTable.Columns.Contains(param))
                            dataTable.Columns.Add(param, typeof(string));
                    }

                    // Keyed by Document, so a link placed several times is read once, under the
                    // name of the first instance met; the value is the text that the Модель column
                    // and the Модель rule see.
                    Dictionary<Document, string> modelsToProcess = new Dictionary<Document, string>();
                    modelsToProcess.Add(doc, "Текущая модель");

                    if (includeLinks)
                    {
                        var linkInstances = new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance));
                        foreach (RevitLinkInstance linkInstance in linkInstances)
                        {
                            // GetLinkDocument gives null for a link that is not loaded, and such a
                            // link is skipped.
                            Document linkDoc = linkInstance.GetLinkDocument();
                            if (linkDoc != null)
                            {
                                // The instance name labels the model; the linked document's title
                                // is used when that name is empty.
                                string linkName = linkInstance.Name;
                                if (string.IsNullOrEmpty(linkName))
                                    linkName = linkDoc.Title;
                                if (!modelsToProcess.ContainsKey(linkDoc))
                                    modelsToProcess.Add(linkDoc, linkName);
                            }
                        }
                    }

                    foreach (KeyValuePair<Document, string> kvp in modelsToProcess)
                    {
                        Document currentDoc = kvp.Key;
                        string modelName = kvp.Value;

                        // Collects instances, not types, of every chosen category in the model
                        // being read; a category missing from a link just yields no elements.
                        ElementMulticategoryFilter mcFilter = new ElementMulticategoryFilter(selectedCats);
                        FilteredElementCollector collector = new FilteredElementCollector(currentDoc)
                            .WherePasses(mcFilter)
                            .WhereElementIsNotElementType();

                        // Нативная фильтрация Фазы создания в движке Revit (ТОЛЬКО для текущей модели)
                        if (lastPhase != null && currentDoc.Equals(doc))
                        {
                            // The rule keeps elements whose value at this parameter id equals the
                            // selected phase's id. Host phase ids do not identify phases inside a
                            // link, so linked models are not filtered by phase.
                            ParameterValueProvider phaseProvider = new ParameterValueProvider(new ElementId(PhaseCreatedParameter));
                            FilterNumericEquals equals = new FilterNumericEquals();
                            ElementParameterFilter phaseFilter = new ElementParameterFilter(
                                new FilterElementIdRule(phaseProvider, equals, lastPhase.Id)
                            );
                            collector = collector.WherePasses(phaseFilter);
                        }

                        foreach (Element e in collector)
                        {
                            // Rules are checked in the element's own document and with its model
                            // label, so a Модель rule can keep or drop whole links.
                            if (!MatchesFilterRules(e, definedRules, currentDoc, modelName))
                            {
                                continue;
                            }

                            DataRow row = dataTable.NewRow();
                            // The type is looked up in the element's own document; an element
                            // without a type gets null, and the Семейство and Тип семейства
                            // shortcuts then do not apply to it.
                            ElementType type = (e.GetTypeId() != ElementId.InvalidElementId)
                                ? currentDoc.GetElement(e.GetTypeId()) as ElementType
                                : null;

                            foreach (var param in selectedParams)
                            {
                                if (!dataTable.Columns.Contains(param))
                                    continue;

                                // The fixed names below take priority over any real parameter with
                                // the same name; each Russian and Chinese pair fills the same
                                // value.
                                if (param == "Модель")
                                {
                                    row[param] = modelName;
                                    continue;
                                }
                                if (param == "Категория" || param == "类别")
                                {
                                    row[param] = e.Category?.Name ?? "Нет категории";
                                    continue;
                                }
                                if (param == "ID")
                                {
                                    row[param] = e.Id.ToString();
                                    continue;
                                }
                                // With no type, Семейство and Тип семейства fall through to the
                                // room and parameter lookups below.
                                if ((param == "Семейство" || param == "族名称") && type != null)
                                {
                                    row[param] = type.FamilyName;
                                    continue;
                                }
                                if ((param == "Тип семейства" || param == "类型名称") && type != null)
                                {
                                    row[param] = type.Name;
                                    continue;
                                }
                                // An element with no level also falls through, so Уровень then
                                // comes from a parameter of that name if the element or its type
                                // has one.
                                if (param == "Уровень" && e.LevelId != ElementId.InvalidElementId)
                                {
                                    Level lvl = currentDoc.GetElement(e.LevelId) as Level;
                                    row[param] = lvl?.Name ?? "Нет уровня";
                                    continue;
                                }

                                // Обработка родительских ссылок помещений
                                // The selected phase belongs to the host model; a linked element's room is
                                // found by the element's own phase created.
                                string parentSpaceVal = GetParentSpaceValue(e, param, phaseOverride: currentDoc.Equals(doc) ? lastPhase : null, arcDoc: currentDoc);
                                if (parentSpaceVal != null)
                                {
                                    row[param] = parentSpaceVal;
                                    continue;
                                }

                                // Instance parameters win over type parameters of the same name;
                                // if neither has the parameter, the cell gets an empty string.
                                Parameter p = e.LookupParameter(param);
                                if (p == null && type != null)
                                {
                                    p = type.LookupParameter(param);
                                }

                                row[param] = GetParameterValueAsString(p, currentDoc);
                            }

                            dataTable.Rows.Add(row);
                        }
                    }

                    // With no rows the user is told so and sent back to the window, rather than
                    // shown an empty preview.
                    if (dataTable.Rows.Count == 0)
                    {
                        TaskDialog.Show("Нет данных", "Элементы выбранной категории с учетом примененного фильтра не найдены.");
                        continue;
                    }

                    // Пре-просмотр и окончательный экспорт в Excel из их визуального окна
                    DataDisplayWindow displayWindow = new DataDisplayWindow(dataTable);
                    // Shown modally; when the preview closes, the loop reopens the selection
                    // window with the same choices.
                    displayWindow.ShowDialog();
                }
                catch (Exception ex)
                {
                    // Any exception while collecting or previewing ends the whole command as
                    // Failed after it has been logged.
                    LogError("Ошибка при обработке элементов и выгрузке данных", ex);
                    return Result.Failed;
                }
                }
            }
            catch (Exception ex)
            {
                LogError("Критическая ошибка выполнения команды Revit команды (Execute)", ex);
                return Result.Failed;
            }
        }

        private void LogError(string context, Exception ex)
        {
            try
            {
                // Each call replaces the log file's contents, so the file holds only the latest
                // error with its message and stack trace.
                string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                string logFile = Path.Combine(desktopPath, "Callavio_Debug.txt");
                string logMsg = $"{Environment.NewLine}[{DateTime.Now}] {context}{Environment.NewLine}Сообщение: {ex.Message}{Environment.NewLine}StackTrace: {ex.StackTrace}{Environment.NewLine}";
                File.WriteAllText(logFile, logMsg);

                TaskDialog taskDialog = new TaskDialog("Ошибка в плагине (Callavio)");
                taskDialog.MainInstruction = "Произошла ошибка:";
                taskDialog.MainContent = "Подробности записаны на Рабочий стол в файл 'Callavio_Debug.txt'.\nПовторите действие. При возникновении ошибки найдите на рабочем столе файл 'Callavio_Debug.txt' и отправьте его разработчику.";
                taskDialog.ExpandedContent = ex.Message;
                taskDialog.MainIcon = TaskDialogIcon.TaskDialogIconError;
                taskDialog.Show();
            }
            catch
            {
                // If writing the file or showing the dialog throws, the full exception text is
                // shown in a plain dialog instead.
                TaskDialog.Show("Критическая ошибка", ex.ToString());
            }
        }

        /// <summary>
        /// Выгружает тело выбранных спецификаций (ViewSchedule) в файл Excel, по листу на спецификацию,
        /// и расширяет все ячейки по ширине.
        /// Имена листов очищаются от запрещенных символов и обрезаются до 31 символа согласно требованиям Excel.
        /// Временные изменения полей спецификаций выполняются в группе транзакций Revit и затем откатываются.
        /// </summary>
        private void ExportSchedules(Document doc, List<ElementId> scheduleIds)
        {
            // Nothing is asked for or written when no schedule was chosen.
            if (scheduleIds == null || !scheduleIds.Any()) return;

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "Excel Files (*.xlsx)|*.xlsx",
                Title = "Сохранить спецификации как...",
                FileName = $"Спецификации_{DateTime.Now:yyyyMMdd}"
            };

            // Cancelling the save dialog returns before any transaction starts, so the model is
            // left untouched.
            if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // EPPlus 4.5 has no licence context and needs none: ExcelPackage.License.SetNonCommercialPersonal("ExportCommand");

            using (TransactionGroup tg = new TransactionGroup(doc, "Промежуточна выгрузка спецификаций"))
            {
                // The group starts before the inner transaction, and its rollback in finally runs
                // only after the workbook is saved, so the table text is read while the temporary
                // fields still exist.
                tg.Start();
                try
                {
                    // Добавление и отображение служебного поля в каждой спецификации
                    using (Transaction trans = new Transaction(doc, "Разгруппировка спецификаций для выгрузки"))
                    {
                        trans.Start();
                        foreach (ElementId schdId in scheduleIds)
                        {
                            ViewSchedule schd = doc.GetElement(schdId) as ViewSchedule;
                            if (schd == null) continue;

                            try
                            {
                                ScheduleField parentField = null;
                                bool foundGrouped = false;
                                // Searches the schedule's current fields for one bound to the
                                // helper parameter id; if none exists, it is added from the
                                // schedulable fields, and a schedule that cannot take it is
                                // exported as it stands.
                                foreach (ScheduleFieldId fieldId in schd.Definition.GetFieldOrder())
                                {
                                    ScheduleField f = schd.Definition.GetField(fieldId);
                                    if (f.ParameterId == new ElementId(ScheduleHelperFieldParameter))
                                    {
                                        parentField = f;
                                        foundGrouped = true;
                                        break;
                                    }
                                }

                                if (parentField == null)
                                {
                                    var schedulable = schd.Definition.GetSchedulableFields()
                                                                     .FirstOrDefault(sf => sf.ParameterId == new ElementId(ScheduleHelperFieldParameter));
                                    if (schedulable != null)
                                    {
                                        parentField = schd.Definition.AddField(schedulable);
                                        foundGrouped = true;
                                    }
                                }

                                // A helper field that exists but is hidden is made visible, so its
                                // column appears in the body text read later.
                                if (parentField != null && parentField.IsHidden)
                                {
                                    parentField.IsHidden = false;
                                }
                            }
                            catch
                            {
                                // Игнорируем, если поле недоступно для спецификации
                            }
                        }
                        // Regenerating before Commit makes the schedules' table data reflect the
                        // added or unhidden fields when it is read below.
                        doc.Regenerate();
                        trans.Commit();
                    }

                    using (ExcelPackage ep = new ExcelPackage())
                    {
                        foreach (ElementId schdId in scheduleIds)
                        {
                            ViewSchedule schd = doc.GetElement(schdId) as ViewSchedule;
                            if (schd == null) continue;

                            // Исправление имени листа Excel согласно ограничениям (запрещенные символы и до 31 символа)
                            char[] invalidSheetChars = System.IO.Path.GetInvalidFileNameChars().Concat(new[] { '[', ']' }).ToArray();
                            string safeSheetName = string.Join("_", schd.Name.Split(invalidSheetChars));
                            // Excel limits sheet names to 31 characters, so longer names are cut.
                            string sheetName = safeSheetName.Length > 31 ? safeSheetName.Substring(0, 31) : safeSheetName;

                            int dup = 1;
                            // Names are compared case-insensitively. A clash appends (1), (2) and
                            // so on, cutting the base to 31 minus the suffix length, so a second
                            // 'Spec' becomes 'Spec(1)' and a third becomes 'Spec(2)'.
                            while (ep.Workbook.Worksheets.Any(w => w.Name.Equals(sheetName, StringComparison.OrdinalIgnoreCase)))
                            {
                                string suffix = $"({dup++})";
                                int maxLen = 31 - suffix.Length;
                                sheetName = safeSheetName.Substring(0, Math.Min(safeSheetName.Length, maxLen)) + suffix;
                            }

                            ExcelWorksheet ws = ep.Workbook.Worksheets.Add(sheetName);

                            // Only the body section is read, so the schedule's title and header
                            // sections are not written.
                            TableData tableData = schd.GetTableData();
                            TableSectionData bodySection = tableData.GetSectionData(SectionType.Body);

                            for (int r = 0; r < bodySection.NumberOfRows; r++)
                            {
                                for (int c = 0; c < bodySection.NumberOfColumns; c++)
                                {
                                    // EPPlus cells are 1-based, hence r + 1 and c + 1; GetCellText
                                    // returns the text as the schedule displays it, so every cell
                                    // is written as a string.
                                    ws.Cells[r + 1, c + 1].Value = schd.GetCellText(SectionType.Body, r, c);
                                }
                            }

                            // A body with no cells leaves Dimension null; that sheet stays empty.
                            if (ws.Dimension != null) ws.Cells[ws.Dimension.Address].AutoFitColumns();
                        }

                        // An exception while saving is caught below, and the rollback in finally
                        // still runs.
                        ep.SaveAs(new System.IO.FileInfo(saveFileDialog.FileName));
                        TaskDialog.Show("Выгрузка завершена", "Выбранные спецификации Revit успешно выгружены в файл Excel.");
                    }
                }
                catch (Exception ex)
                {
                    // Export errors are shown to the user but not written to the log file, and the
                    // command goes back to the selection window.
                    TaskDialog.Show("Ошибка при выгрузке спецификаций", "Не удалось создать выгрузку Excel: " + ex.Message);
                }
                finally
                {
                    // Откат временных изменений спецификаций
                    tg.RollBack();
                }
            }
        }

        /// <summary>
        /// Извлекает значение параметра родительского помещения через
        /// свойства FromRoom, ToRoom, Room или Space объекта FamilyInstance.
        /// </summary>
        private string GetParentSpaceValue(Element element, string paramName, Phase phaseOverride = null, Document arcDoc = null)
        {
            // Only family instances carry the room properties used below; any other element gives
            // null, so the caller reads that element's own parameters.
            FamilyInstance fi = element as FamilyInstance;
            if (fi == null) return null;

            // A hyphen or an en dash, each with spaces around it, is accepted as the separator,
            // and the first one found is used.
            string[] splitCandidates = new string[] { " - ", " – " };
            string roomPropName = "";
            string actualParamName = "";
            bool matchedSplit = false;

            foreach (string candidate in splitCandidates)
            {
                int splitIdx = paramName.IndexOf(candidate);
                // splitIdx > 0 requires a non-empty prefix; 'ToRoom - Number' gives roomPropName
                // 'ToRoom' and actualParamName 'Number'.
                if (splitIdx > 0)
                {
                    roomPropName = paramName.Substring(0, splitIdx);
                    actualParamName = paramName.Substring(splitIdx + candidate.Length);
                    matchedSplit = true;
                    break;
                }
            }

            if (!matchedSplit)
                return null;

            // Host elements use the caller's phase. For linked elements that phase is null, so the
            // phase is read from the element through the phase parameter id and resolved in
            // arcDoc.
            Phase phase = phaseOverride;
            if (phase == null && arcDoc != null)
            {
                Parameter phaseParam = element.get_Parameter(PhaseCreatedParameter);
                if (phaseParam != null)
                {
                    ElementId phId = phaseParam.AsElementId();
                    phase = arcDoc.GetElement(phId) as Phase;
                }
            }

            // Without a phase the result is an empty string, whatever the prefix.
            if (phase == null) return "";

            Element parentRoom = null;

            // Prefixes are matched case-insensitively; FromRoom, ToRoom and Room are asked for the
            // given phase, while Space takes no phase.
            if (roomPropName.Equals("FromRoom", StringComparison.OrdinalIgnoreCase))
            {
                parentRoom = fi.get_FromRoom(phase);
            }
            else if (roomPropName.Equals("ToRoom", StringComparison.OrdinalIgnoreCase))
            {
                parentRoom = fi.get_ToRoom(phase);
            }
            else if (roomPropName.Equals("Room", StringComparison.OrdinalIgnoreCase))
            {
                parentRoom = fi.get_Room(phase);
            }
            else if (roomPropName.Equals("Space", StringComparison.OrdinalIgnoreCase))
            {
                parentRoom = fi.Space;
            }

            // An unrecognised prefix leaves parentRoom null and gives an empty string, so for
            // family instances the element's own parameter of that full name is not read.
            if (parentRoom != null)
            {
                // A real parameter of the room is tried first and read in arcDoc, so 'Room - Name'
                // uses a Name parameter if the room has one and the Name property otherwise.
                Parameter spaceParam = parentRoom.LookupParameter(actualParamName);
                if (spaceParam != null)
                    return GetParameterValueAsString(spaceParam, arcDoc);

                if (actualParamName.Equals("Name", StringComparison.OrdinalIgnoreCase))
                    return parentRoom.Name;

                // Number is read from the Room or Space object when no parameter of that name
                // exists; any other missing name gives null, and the caller falls back to the
                // element's own parameters.
                if (actualParamName.Equals("Number", StringComparison.OrdinalIgnoreCase))
                {
                    Autodesk.Revit.DB.Architecture.Room arcRoom = parentRoom as Autodesk.Revit.DB.Architecture.Room;
                    if (arcRoom != null)
                        return arcRoom.Number;
                    Autodesk.Revit.DB.Mechanical.Space mepSpace = parentRoom as Autodesk.Revit.DB.Mechanical.Space;
                    if (mepSpace != null)
                        return mepSpace.Number;
                }
            }
            else if (matchedSplit)
            {
                return "";
            }

            return null;
        }

        /// <summary>
        /// Проверяет соответствие элемента всем заданным правилам фильтрации.
        /// </summary>
        private bool MatchesFilterRules(Element element, List<FilterRule> rules, Document doc, string modelName)
        {
            // No rules means every element passes; otherwise all rules must hold, and the first
            // failing rule stops the checks.
            if (rules == null || !rules.Any())
            {
                return true;
            }

            ElementType type = (element.GetTypeId() != ElementId.InvalidElementId)
                ? doc.GetElement(element.GetTypeId()) as ElementType
                : null;

            foreach (FilterRule rule in rules)
            {
                string actualValue = "";

                // Pseudo-names resolve much as the table columns do, except that a missing
                // category or level gives an empty string here, Уровень is never looked up as a
                // parameter, and room prefixes are not recognised.
                if (rule.ParameterName == "ID")
                {
                    actualValue = element.Id.ToString();
                }
                else if (rule.ParameterName == "Модель")
                {
                    // The name of the model the element is read from, as in the "Модель" column.
                    actualValue = modelName;
                }
                else if (rule.ParameterName == "Категория" || rule.ParameterName == "类别")
                {
                    actualValue = element.Category?.Name ?? "";
                }
                else if ((rule.ParameterName == "Семейство" || rule.ParameterName == "族名称") && type != null)
                {
                    actualValue = type.FamilyName;
                }
                else if ((rule.ParameterName == "Тип семейства" || rule.ParameterName == "类型名称") && type != null)
                {
                    actualValue = type.Name;
                }
                else if (rule.ParameterName == "Уровень")
                {
                    Level lvl = (element.LevelId != ElementId.InvalidElementId) ? doc.GetElement(element.LevelId) as Level : null;
                    actualValue = lvl?.Name ?? "";
                }
                else
                {
                    // Instance first, then type, as for the table cells; a parameter found on
                    // neither reads as an empty string, which an Equals rule with an empty value
                    // matches.
                    Parameter p = element.LookupParameter(rule.ParameterName);
                    if (p == null && type != null)
                        p = type.LookupParameter(rule.ParameterName);

                    actualValue = GetParameterValueAsString(p, doc);
                }

                if (!EvaluateRule(actualValue, rule.Operator, rule.Value))
                {
                    return false;
                }
            }

            return true;
        }

        private bool EvaluateRule(string actual, FilterOperator op, string expected)
        {
            // Null on either side is treated as empty text.
            actual = actual ?? "";
            expected = expected ?? "";

            double actualNumber = 0;
            double expectedNumber = 0;
            // Both strings must parse for a numeric comparison. TryParse uses the current culture,
            // so a different decimal separator or a unit suffix from AsValueString forces a text
            // comparison.
            bool isNumeric = double.TryParse(actual, out actualNumber) && double.TryParse(expected, out expectedNumber);

            switch (op)
            {
                // Text operators ignore case, and an empty expected value is contained in, and
                // begins, every string.
                case FilterOperator.Equals:
                    return actual.Equals(expected, StringComparison.OrdinalIgnoreCase);
                case FilterOperator.DoesNotEqual:
                    return !actual.Equals(expected, StringComparison.OrdinalIgnoreCase);
                case FilterOperator.Contains:
                    return actual.IndexOf(expected, StringComparison.OrdinalIgnoreCase) >= 0;
                case FilterOperator.DoesNotContain:
                    return actual.IndexOf(expected, StringComparison.OrdinalIgnoreCase) < 0;
                case FilterOperator.BeginsWith:
                    return actual.StartsWith(expected, StringComparison.OrdinalIgnoreCase);
                case FilterOperator.GreaterThan:
                    // For '10' GreaterThan '9' the numeric path gives true, while the ordinal text
                    // path, used when either side is not a number, would give false because '1'
                    // sorts before '9'.
                    if (isNumeric) return actualNumber > expectedNumber;
                    return string.Compare(actual, expected, StringComparison.OrdinalIgnoreCase) > 0;
                case FilterOperator.LessThan:
                    if (isNumeric) return actualNumber < expectedNumber;
                    return string.Compare(actual, expected, StringComparison.OrdinalIgnoreCase) < 0;
                // An operator not handled here lets every element pass.
                default:
                    return true;
            }
        }

        private string GetParameterValueAsString(Parameter param, Document doc)
        {
            // A missing parameter gives empty text, so absent parameters show as blank cells and
            // compare as blank in rules.
            if (param == null || doc == null)
                return "";

            switch (param.StorageType)
            {
                case StorageType.Double:
                    // Revit formats doubles in the document's display units, so the text may carry
                    // a unit symbol and is not the raw internal value.
                    return param.AsValueString() ?? "";
                case StorageType.ElementId:
                    ElementId id = param.AsElementId();
                    // -1 is the invalid id value, meaning the parameter refers to nothing.
                    if (id == null || id.Value == -1)
                        return "";
                    // The referenced element is resolved in the given document, which is the link
                    // document for linked elements; if it is not found there, the numeric id is
                    // written instead.
                    Element e = doc.GetElement(id);
                    return e?.Name ?? id.ToString();
                case StorageType.Integer:
                    // Integers are written raw, so Yes/No parameters appear as 0 or 1 and
                    // enumerated values as their numbers.
                    return param.AsInteger().ToString();
                case StorageType.String:
                    return param.AsString() ?? "";
                default:
                    return "";
            }
        }
    }
}
