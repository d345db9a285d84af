/*
 * Runs a WPF dialog where a Revit user picks model categories, a phase and an ordered list of
 * parameter columns for export, or picks whole schedules instead, and it can also write edited
 * values from an Excel sheet back into the model. Each change to the category selection restarts a
 * 500 ms timer, and when the timer fires the parameter lists are rebuilt from temporary schedules
 * created inside a transaction that is rolled back. Presets kept as JSON in the user's
 * application-data folder, and existing schedules, can both reload those choices; a flag stops the
 * timer from overwriting what they load. Confirm copies the choices into the public properties and
 * sets DialogResult, so callers should read those properties only after ShowDialog returns true.
 */
using Autodesk.Revit.DB;
using Microsoft.Win32;
using Newtonsoft.Json;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RevitPlugin
{
    public partial class SelectionWindow : Window
    {
        /// <summary>
        /// Host document that every scan, collector and import transaction runs against; it is set
        /// once in the constructor.
        /// </summary>
        private readonly Document _doc;
        /// <summary>
        /// Debounce timer for category changes: each change restarts it, and its tick stops it, so
        /// one rescan runs 500 ms after the last change.
        /// </summary>
        private DispatcherTimer _previewTimer;
        public Phase SelectedPhase { get; private set; }

        // 导出预设文件路径
        private string PresetsFilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RevitExportPro_Presets.json");

        /// <summary>
        /// Items the Available list box shows; FilterAvailableParams rebuilds this list from
        /// _rawParameters whenever the search text or category filter changes.
        /// </summary>
        public ObservableCollection<ParameterInfo> AvailableParameters { get; set; } = new ObservableCollection<ParameterInfo>();
        /// <summary>
        /// Ordered export columns bound to the Selected list box; the move buttons reorder it and
        /// Confirm copies its names in this order.
        /// </summary>
        public ObservableCollection<ParameterInfo> SelectedParametersCollection { get; set; } = new ObservableCollection<ParameterInfo>();

        /// <summary>
        /// Full set of parameters not yet selected, kept apart from the shown list so that
        /// filtering can narrow the shown items without losing any of them.
        /// </summary>
        private List<ParameterInfo> _rawParameters = new List<ParameterInfo>();
        /// <summary>
        /// Every non-template schedule in the document sorted by name; it backs the schedule list
        /// box, its text filter and the lookup from a schedule name to its id.
        /// </summary>
        private List<ScheduleInfo> _rawSchedules = new List<ScheduleInfo>();
        /// <summary>
        /// Set while a preset or schedule is being applied, so the selection changes made in code
        /// do not start the debounce rescan.
        /// </summary>
        private bool _isLoadingPreset = false;

        /// <summary>
        /// Export results, filled by Confirm_Click; these defaults stay in place if the dialog is
        /// closed without confirming.
        /// </summary>
        public string SelectedCategoryName { get; private set; } = "明细表数据";
        public List<string> SelectedParameters { get; private set; } = new List<string>();
        public List<BuiltInCategory> SelectedBuiltInCategories { get; private set; } = new List<BuiltInCategory>();
        public List<FilterRule> DefinedRules { get; private set; } = new List<FilterRule>();
        public bool IncludeLinkedModels { get; private set; } = false;
        public bool IsScheduleMode { get; private set; } = false;
        public List<ElementId> SelectedScheduleIds { get; private set; } = new List<ElementId>();

        /// <summary>
        /// The order of steps matters: the timer exists before the selectors are filled, the
        /// category list is filled before the first parameter refresh reads its selection, and
        /// LoadScheduleList fills _rawSchedules before the names are copied into the combo box.
        /// </summary>
        public SelectionWindow(Document doc, List<BuiltInCategory> preSelectedCats, List<string> preSelectedParams, Phase preSelectedPhase)
        {
            InitializeComponent();
            _doc = doc;
            AvailableList.ItemsSource = AvailableParameters;
            SelectedList.ItemsSource = SelectedParametersCollection;

            _previewTimer = new DispatcherTimer();
            _previewTimer.Interval = TimeSpan.FromMilliseconds(500);
            _previewTimer.Tick += PreviewTimer_Tick;

            FilterOpCombo.ItemsSource = Enum.GetValues(typeof(FilterOperator));
            FilterOpCombo.SelectedIndex = 0;

            InitializeCategorySelector(preSelectedCats);
            InitializePhaseSelector(preSelectedPhase);
            LoadScheduleList();
            RefreshPresetCombo();

            ScheduleListCombo.ItemsSource = _rawSchedules.Select(s => s.Name).ToList();

            // The initial scan runs only when categories were preselected; otherwise the lists
            // stay empty until the user picks a category.
            if (preSelectedCats != null && preSelectedCats.Any()) RefreshPreviewParameters(preSelectedParams);
        }

        /// <summary>
        /// Opens the dialog with no preselected categories, parameters or phase.
        /// </summary>
        public SelectionWindow(Document doc) : this(doc, new List<BuiltInCategory>(), new List<string>(), null) { }

        // --- 交互逻辑 ---

        private void OnTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also bubbles up from the combo boxes and list boxes inside the
            // tabs, and those events carry the inner control as Source, so only the tab control's
            // own events are handled here.
            if (e.Source is TabControl tc)
            {
                // Schedule mode is cleared on every tab switch and set again only for the fourth
                // tab, so Confirm_Click follows whichever tab is showing.
                IsScheduleMode = false;
                if (tc.SelectedIndex == 1)
                {
                    // Refreshes the filter parameter choices from the current columns, since they
                    // may have changed on the first tab.
                    UpdateFilterParamCombo();
                    AddToScheduleBtn.Visibility = Visibility.Visible;
                    LinkCountInfo.Text = "注：修改会自动同步，重命名列将覆盖修改。";
                }
                else if (tc.SelectedIndex == 2)
                {
                    AddToScheduleBtn.Visibility = Visibility.Collapsed;
                    LinkCountInfo.Text = "请先导入表格，系统将按ID自动定位构件。";
                }
                else if (tc.SelectedIndex == 3)
                {
                    IsScheduleMode = true;
                    AddToScheduleBtn.Visibility = Visibility.Visible;
                    LinkCountInfo.Text = "请顶部选择明细表，点击左侧按钮确认。";
                }
                else
                {
                    AddToScheduleBtn.Visibility = Visibility.Visible;
                    LinkCountInfo.Text = "注：修改会自动同步，重命名列将覆盖修改。";
                }
            }
        }

        private void AddParam_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied into a list first, because removing items from the bound
            // collection changes AvailableList.SelectedItems while the loop would still be reading
            // it.
            var itemsToMove = AvailableList.SelectedItems.Cast<ParameterInfo>().ToList();
            foreach (var item in itemsToMove)
            {
                AvailableParameters.Remove(item);
                SelectedParametersCollection.Add(item);
                // The item is also taken out of the master list; otherwise the refilter below
                // would show it again on the available side.
                _rawParameters.Remove(item);
            }
            FilterAvailableParams(null, null);
        }

        private void RemoveParam_Click(object sender, RoutedEventArgs e)
        {
            var itemsToMove = SelectedList.SelectedItems.Cast<ParameterInfo>().ToList();
            foreach (var item in itemsToMove)
            {
                // Mandatory columns stay selected: the user is told why, and the remaining
                // selected items are still moved back.
                if (item.IsMandatory)
                {
                    MessageBox.Show("内置关键列 [" + item.Name + "] 为系统必需，无法移除。", "提示");
                    continue;
                }
                SelectedParametersCollection.Remove(item);
                AvailableParameters.Add(item);
                _rawParameters.Add(item);
            }
            // Rebuilds the available list in name order, because returned items were appended at
            // its end.
            var sorted = AvailableParameters.OrderBy(x => x.Name).ToList();
            AvailableParameters.Clear();
            foreach (var p in sorted) AvailableParameters.Add(p);
        }

        private void MoveUp_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedList.SelectedItem == null) return;
            int index = SelectedList.SelectedIndex;
            // The first item cannot move up and the last cannot move down; Move keeps the item in
            // the bound collection and only changes its position.
            if (index > 0) SelectedParametersCollection.Move(index, index - 1);
        }

        private void MoveDown_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedList.SelectedItem == null) return;
            int index = SelectedList.SelectedIndex;
            if (index < SelectedParametersCollection.Count - 1) SelectedParametersCollection.Move(index, index + 1);
        }

        // --- 逻辑处理 ---

        private void RefreshPreviewParameters(List<string> savedSelectedParams)
        {
            // Rebuilds both lists from scratch on each call; savedSelectedParams is null for an
            // ordinary rescan, or a list of column names from a preset or schedule to select
            // again.
            AvailableParameters.Clear();
            SelectedParametersCollection.Clear();
            _rawParameters.Clear();

            // The filter combo always begins with the all-categories label, followed by the
            // selected category names in alphabetical order.
            var selectedCats = CategoryListBox.SelectedItems.Cast<CategoryOption>().ToList();
            var catNames = new List<string> { "全部类别" };
            catNames.AddRange(selectedCats.Select(c => c.Name).OrderBy(n => n));
            FilterCategoryCombo.ItemsSource = catNames;
            FilterCategoryCombo.SelectedIndex = 0;

            if (!selectedCats.Any()) return;

            // Keyed by parameter name, so a field that several categories share becomes one entry
            // that records each category it came from.
            var paramDict = new Dictionary<string, ParameterInfo>();

            // 添加内置参数
            AddBuiltInParam(paramDict, "族与类型", "文本");
            // These three built-in columns are mandatory and tagged for all categories; the next
            // three are added read-only and tagged the same way, but no IsMandatory flag is set
            // for them here.
            AddBuiltInParam(paramDict, "类别", "文本");
            AddBuiltInParam(paramDict, "主体名称", "文本");
            AddParamInfo(paramDict, "类型名称", "数值", true, "(系统关键列)");
            AddParamInfo(paramDict, "ID", "数值", true, "(系统关键列)");
            AddParamInfo(paramDict, "族名称", "文本", true, "(系统关键列)");

            // 扫描明细表字段 (包含类型参数)
            using (Transaction t = new Transaction(_doc, "TempScan"))
            {
                // Creating a schedule changes the document, so the scan runs inside a transaction
                // that is always rolled back, and none of the temporary schedules are kept.
                t.Start();
                foreach (var cat in selectedCats)
                {
                    try
                    {
                        // A temporary schedule for the category gives its schedulable fields, type
                        // parameters included; instance fields get the first type label and every
                        // other field type gets the second.
                        ViewSchedule vs = ViewSchedule.CreateSchedule(_doc, cat.Category.Id);
                        foreach (SchedulableField sf in vs.Definition.GetSchedulableFields())
                        {
                            string fieldName = sf.GetName(_doc);
                            string type = (sf.FieldType == ScheduleFieldType.Instance) ? "文本" : "数值";
                            AddParamInfo(paramDict, fieldName, type, false, cat.OriginalName);
                        }
                    }
                    catch
                    {
                        // For a category that cannot be scheduled, the parameters of its first
                        // instance element are used instead, with their read-only state; if the
                        // category has no instance elements, it adds nothing.
                        var el = new FilteredElementCollector(_doc).OfCategoryId(cat.Category.Id).WhereElementIsNotElementType().FirstOrDefault();
                        if (el != null) foreach (Parameter p in el.Parameters) AddParamInfo(paramDict, p.Definition.Name, "文本", p.IsReadOnly, cat.OriginalName);
                    }
                }
                t.RollBack();
            }

            // Sorted by name; when the same name came from several sources, the entry stored first
            // keeps its type and read-only state.
            var sortedParams = paramDict.Values.OrderBy(p => p.Name).ToList();
            if (savedSelectedParams != null && savedSelectedParams.Any())
            {
                foreach (var name in savedSelectedParams)
                {
                    // Saved names are selected in saved order; a name that the current categories
                    // do not provide is skipped without notice.
                    if (paramDict.ContainsKey(name)) { SelectedParametersCollection.Add(paramDict[name]); sortedParams.Remove(paramDict[name]); }
                }
                var missingMandatory = paramDict.Values.Where(p => p.IsMandatory && !SelectedParametersCollection.Contains(p));
                // Mandatory columns missing from a preset are inserted at the top, one at a time,
                // so together they end up in reverse of their dictionary order ahead of the saved
                // ones; like the saved hits they are taken out of sortedParams.
                foreach (var p in missingMandatory) { SelectedParametersCollection.Insert(0, p); sortedParams.Remove(p); }
                foreach (var p in sortedParams) _rawParameters.Add(p);
            }
            else
            {
                // Without saved names, mandatory columns are selected in name order and every
                // other parameter goes to the available side.
                foreach (var p in sortedParams) { if (p.IsMandatory) SelectedParametersCollection.Add(p); else _rawParameters.Add(p); }
            }

            foreach (var p in _rawParameters) AvailableParameters.Add(p);

            UpdateFilterParamCombo();
        }

        // 更新过滤条件的参数下拉框
        private void UpdateFilterParamCombo()
        {
            // The source is a sorted query over the selected columns, so with selected columns ID,
            // Width and Area the combo lists Area, ID and Width and preselects Area.
            FilterParamCombo.ItemsSource = SelectedParametersCollection.Select(p => p.Name).OrderBy(n => n);
            if (SelectedParametersCollection.Any())
                FilterParamCombo.SelectedIndex = 0;
        }

        private void AddBuiltInParam(Dictionary<string, ParameterInfo> dict, string name, string type)
        {
            // Replaces any existing entry of the same name; because the built-ins are added before
            // any scan, the scanned fields later only add categories to them.
            dict[name] = new ParameterInfo { Name = name, ParameterType = type, IsReadOnly = true, IsMandatory = true };
            dict[name].BelongsToCategories.Add("全部类别");
        }

        private void AddParamInfo(Dictionary<string, ParameterInfo> dict, string name, string type, bool isReadOnly, string catName)
        {
            // Only the first call for a name creates the entry; later calls with the same name
            // ignore type and isReadOnly and only add a category tag.
            if (!dict.ContainsKey(name)) dict[name] = new ParameterInfo { Name = name, ParameterType = type, IsReadOnly = isReadOnly };
            // The marker string in place of a category name tags the parameter for all categories,
            // so it passes every category filter.
            if (catName != "(系统关键列)") dict[name].BelongsToCategories.Add(catName);
            else dict[name].BelongsToCategories.Add("全部类别");
        }

        private void FilterCategoryCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) => FilterAvailableParams(null, null);

        private void FilterAvailableParams(object sender, TextChangedEventArgs e)
        {
            AvailableParameters.Clear();
            // A missing combo selection counts as all categories; the search matches any part of
            // the name, ignoring case, so "wid" matches "Width".
            string selectedCat = FilterCategoryCombo.SelectedItem as string ?? "全部类别";
            string searchText = FilterParamBox.Text?.Trim() ?? "";
            var filtered = _rawParameters.Where(p => {
                if (!string.IsNullOrEmpty(searchText) && p.Name.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) < 0) return false;
                if (selectedCat == "全部类别") return true;
                // Parameters tagged for all categories stay visible whichever single category is
                // picked.
                if (p.BelongsToCategories.Contains("全部类别")) return true;
                return p.BelongsToCategories.Contains(selectedCat);
            });
            foreach (var p in filtered) AvailableParameters.Add(p);
        }

        private void SavePreset_Click(object sender, RoutedEventArgs e)
        {
            string presetName = PresetNameBox.Text.Trim();
            if (string.IsNullOrEmpty(presetName)) { MessageBox.Show("请输入预设名称"); return; }
            var selectedParamNames = SelectedParametersCollection.Select(p => p.Name).ToList();
            // Categories are stored by their plain names, without the link-only suffix, and
            // LoadPreset_Click matches them by those names.
            var selectedCatNames = CategoryListBox.SelectedItems.Cast<CategoryOption>().Select(c => c.OriginalName).ToList();
            try
            {
                List<ExportPreset> presets = new List<ExportPreset>();
                if (File.Exists(PresetsFilePath))
                {
                    string json = File.ReadAllText(PresetsFilePath);
                    presets = JsonConvert.DeserializeObject<List<ExportPreset>>(json) ?? new List<ExportPreset>();
                }
                // Saving under a name that already exists, compared ignoring case, replaces that
                // preset instead of adding a second entry.
                presets.RemoveAll(p => p.Name.Equals(presetName, StringComparison.OrdinalIgnoreCase));
                presets.Add(new ExportPreset { Name = presetName, Categories = selectedCatNames, Parameters = selectedParamNames });
                string newJson = JsonConvert.SerializeObject(presets, Formatting.Indented);
                File.WriteAllText(PresetsFilePath, newJson);
                RefreshPresetCombo();
                // Selects the new name in the combo box once it has been refilled from the
                // rewritten file.
                PresetCombo.SelectedItem = presetName;
                MessageBox.Show("配置已保存！");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        private void RefreshPresetCombo()
        {
            try
            {
                // When the file is missing or cannot be read, the combo box keeps its current
                // items and no error is shown.
                if (File.Exists(PresetsFilePath))
                {
                    string json = File.ReadAllText(PresetsFilePath);
                    var presets = JsonConvert.DeserializeObject<List<ExportPreset>>(json) ?? new List<ExportPreset>();
                    PresetCombo.ItemsSource = presets.Select(p => p.Name).ToList();
                }
            }
            catch { }
        }

        private void LoadPreset_Click(object sender, RoutedEventArgs e)
        {
            string selectedName = PresetCombo.SelectedItem as string;
            if (string.IsNullOrEmpty(selectedName)) return;
            if (!File.Exists(PresetsFilePath)) return;
            try
            {
                var presets = JsonConvert.DeserializeObject<List<ExportPreset>>(File.ReadAllText(PresetsFilePath));
                // Looks the preset up by exact, case-sensitive name.
                var targetPreset = presets.FirstOrDefault(p => p.Name == selectedName);
                if (targetPreset != null)
                {
                    // The flag and the timer stop keep the category changes made below from
                    // starting a rescan with no saved names, which would replace the preset's
                    // columns with the defaults.
                    _isLoadingPreset = true;
                    _previewTimer.Stop();
                    var allCats = CategoryListBox.ItemsSource as List<CategoryOption>;
                    CategoryListBox.SelectedItems.Clear();
                    // Categories missing from the current document and its links are skipped, so a
                    // preset selects only the names that match.
                    foreach (var cat in allCats) if (targetPreset.Categories.Contains(cat.OriginalName)) CategoryListBox.SelectedItems.Add(cat);
                    RefreshPreviewParameters(targetPreset.Parameters);
                    _isLoadingPreset = false;
                    MessageBox.Show("预设加载成功！");
                }
            }
            catch (Exception ex) { _isLoadingPreset = false; MessageBox.Show(ex.Message); }
        }

        private void DeletePreset_Click(object sender, RoutedEventArgs e)
        {
            string selectedName = PresetCombo.SelectedItem as string;
            if (string.IsNullOrEmpty(selectedName)) return;
            if (MessageBox.Show($"确定删除预设 [{selectedName}] 吗？", "确认删除", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                try
                {
                    // Deletes by exact name match, rewrites the whole file and clears the combo
                    // box text; a read or write error is shown in a message box.
                    string json = File.ReadAllText(PresetsFilePath);
                    var presets = JsonConvert.DeserializeObject<List<ExportPreset>>(json) ?? new List<ExportPreset>();
                    presets.RemoveAll(p => p.Name == selectedName);
                    File.WriteAllText(PresetsFilePath, JsonConvert.SerializeObject(presets, Formatting.Indented));
                    RefreshPresetCombo();
                    PresetCombo.Text = "";
                }
                catch (Exception ex) { MessageBox.Show(ex.Message); }
            }
        }

        private void LoadScheduleList()
        {
            // Leaves out view templates, keynote legends and revision schedules, so only ordinary
            // schedules can be picked.
            var schedules = new FilteredElementCollector(_doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>()
                            .Where(v => !v.IsTemplate && !v.IsInternalKeynoteSchedule && !v.IsTitleblockRevisionSchedule)
                            .OrderBy(v => v.Name).Select(v => new ScheduleInfo { Name = v.Name, Id = v.Id }).ToList();
            _rawSchedules = schedules;
            ScheduleListBox.ItemsSource = _rawSchedules;
        }

        private void FilterScheduleBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            string filter = FilterScheduleBox.Text?.Trim() ?? "";
            // An empty filter restores the full list; otherwise the shown schedules are those
            // whose names contain the text, ignoring case.
            if (string.IsNullOrEmpty(filter)) ScheduleListBox.ItemsSource = _rawSchedules;
            else ScheduleListBox.ItemsSource = _rawSchedules.Where(s => s.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        }

        private void InitializePhaseSelector(Phase currentPhase)
        {
            // Phases are listed by name; a preselected phase is matched by id, so a phase missing
            // from the list leaves no selection.
            var phases = _doc.Phases.Cast<Phase>().OrderBy(p => p.Name).ToList();
            PhaseCombo.ItemsSource = phases;
            if (currentPhase != null) PhaseCombo.SelectedItem = phases.FirstOrDefault(p => p.Id == currentPhase.Id);
        }

        private void InitializeCategorySelector(List<BuiltInCategory> preSelectedCats)
        {
            var allCategories = new Dictionary<ElementId, Category>();
            var modelCategoryIds = new HashSet<ElementId>();

            // 1. 扫描当前模型
            var collector = new FilteredElementCollector(_doc).WhereElementIsNotElementType();
            // Only model categories that accept bound parameters are collected; modelCategoryIds
            // records which ones appear in the host model itself.
            foreach (var el in collector)
            {
                if (el.Category != null && el.Category.AllowsBoundParameters && el.Category.CategoryType == CategoryType.Model)
                {
                    if (!allCategories.ContainsKey(el.Category.Id)) allCategories[el.Category.Id] = el.Category;
                    modelCategoryIds.Add(el.Category.Id);
                }
            }

            // 2. 扫描链接模型 (无论导出与否都扫描类别，以便界面显示)
            var links = new FilteredElementCollector(_doc).OfClass(typeof(RevitLinkInstance));
            // Categories from loaded links are merged in by id, so a category in both the host and
            // a link appears once; links that are not loaded return a null document and are
            // skipped.
            foreach (RevitLinkInstance link in links)
            {
                Document linkDoc = link.GetLinkDocument();
                if (linkDoc != null)
                {
                    var linkCollector = new FilteredElementCollector(linkDoc).WhereElementIsNotElementType();
                    foreach (var el in linkCollector)
                    {
                        if (el.Category != null && el.Category.AllowsBoundParameters && el.Category.CategoryType == CategoryType.Model)
                        {
                            if (!allCategories.ContainsKey(el.Category.Id)) allCategories[el.Category.Id] = el.Category;
                        }
                    }
                }
            }

            var displayItems = new List<CategoryOption>();
            foreach (var kvp in allCategories)
            {
                var cat = kvp.Value;
                // A category found only in links gets a suffix on its display name, while
                // OriginalName keeps the plain name that presets and schedule matching compare
                // against.
                var item = new CategoryOption { OriginalName = cat.Name, Category = cat, IsFromLinkOnly = !modelCategoryIds.Contains(cat.Id) };
                if (item.IsFromLinkOnly) item.Name = cat.Name + " (仅链接)";
                else item.Name = cat.Name;
                displayItems.Add(item);
            }

            var sortedItems = displayItems.OrderBy(c => c.Name).ToList();
            CategoryListBox.ItemsSource = sortedItems;

            if (preSelectedCats != null && preSelectedCats.Count > 0)
            {
                foreach (var item in sortedItems)
                {
                    // Only category ids that are defined BuiltInCategory values can match the
                    // preselection; the id is narrowed from long to int for this check.
                    if (Enum.IsDefined(typeof(BuiltInCategory), (int)item.Category.Id.Value))
                    {
                        if (preSelectedCats.Contains((BuiltInCategory)item.Category.Id.Value)) CategoryListBox.SelectedItems.Add(item);
                    }
                }
            }
        }

        private void CategorySelection_Changed(object sender, RoutedEventArgs e)
        {
            // Restarting the timer on each change means a quick run of clicks causes one rescan,
            // 500 ms after the last click.
            if (!_isLoadingPreset) { _previewTimer.Stop(); _previewTimer.Start(); }
        }

        private void PreviewTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each burst of changes rescan only once.
            _previewTimer.Stop();
            RefreshPreviewParameters(null);
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // Schedule mode returns only the chosen schedule ids; the category, column, phase and
            // link results keep their earlier values.
            if (IsScheduleMode)
            {
                var selected = ScheduleListBox.SelectedItems.Cast<ScheduleInfo>().ToList();
                if (!selected.Any()) { MessageBox.Show("请至少选择一个明细表"); return; }
                SelectedScheduleIds = selected.Select(s => s.Id).ToList();
            }
            else
            {
                if (SelectedParametersCollection.Count == 0) { MessageBox.Show("请至少选择一个参数"); return; }
                var selectedCatItems = CategoryListBox.SelectedItems.Cast<CategoryOption>().ToList();
                SelectedBuiltInCategories.Clear();
                // Each selected category id is cast directly to BuiltInCategory.
                foreach (var item in selectedCatItems) SelectedBuiltInCategories.Add((BuiltInCategory)item.Category.Id.Value);
                // A single category passes its plain name on; several categories get one fixed
                // combined label.
                if (selectedCatItems.Count == 1) SelectedCategoryName = selectedCatItems.First().OriginalName;
                else SelectedCategoryName = "混合导出接口";
                SelectedParameters = SelectedParametersCollection.Select(p => p.Name).ToList();
                SelectedPhase = PhaseCombo.SelectedItem as Phase;
                IncludeLinkedModels = LinkCheckBox.IsChecked == true;
            }
            // Setting DialogResult ends ShowDialog with true, which tells the caller the
            // properties above are ready.
            DialogResult = true;
            Close();
        }

        private void LoadScheduleToWizard_Click(object sender, RoutedEventArgs e)
        {
            string selectedName = ScheduleListCombo.SelectedItem as string;
            if (string.IsNullOrEmpty(selectedName)) return;
            var targetInfo = _rawSchedules.FirstOrDefault(s => s.Name == selectedName);
            if (targetInfo == null) return;
            var vs = _doc.GetElement(targetInfo.Id) as ViewSchedule;
            if (vs == null) return;
            try
            {
                _isLoadingPreset = true; _previewTimer.Stop();
                // Collecting with the schedule's view id returns the elements that schedule shows;
                // their category names decide which categories get selected.
                var collector = new FilteredElementCollector(_doc, vs.Id).WhereElementIsNotElementType();
                var elements = collector.ToElements();
                var modelCatNames = new HashSet<string>();
                foreach (var el in elements) if (el.Category != null) modelCatNames.Add(el.Category.Name);
                // An empty schedule falls back to the category in its definition, when it has one,
                // so the category list still gets a selection.
                if (modelCatNames.Count == 0 && vs.Definition.CategoryId != ElementId.InvalidElementId)
                {
                    var scheduleCat = Category.GetCategory(_doc, vs.Definition.CategoryId);
                    if (scheduleCat != null) modelCatNames.Add(scheduleCat.Name);
                }

                var allCats = CategoryListBox.ItemsSource as List<CategoryOption>;
                CategoryListBox.SelectedItems.Clear();
                if (allCats != null) foreach (var cat in allCats) if (modelCatNames.Contains(cat.OriginalName)) CategoryListBox.SelectedItems.Add(cat);

                // The host-name column is always placed first, followed by the visible fields that
                // are bound to a parameter, in the schedule's column order; hidden and computed
                // fields are left out.
                var visibleParams = new List<string> { "主体名称" };
                var fieldOrder = vs.Definition.GetFieldOrder();
                foreach (var id in fieldOrder)
                {
                    var field = vs.Definition.GetField(id);
                    if (!field.IsHidden && field.ParameterId != ElementId.InvalidElementId) visibleParams.Add(field.GetName());
                }

                // Rebuilds the lists once, using the schedule's columns as the saved names, so
                // they become the selection in that order.
                RefreshPreviewParameters(visibleParams);
                _isLoadingPreset = false;
                MessageBox.Show($"已加载模版 [{selectedName}] 的设置！");
            }
            catch (Exception ex) { _isLoadingPreset = false; MessageBox.Show(ex.Message); }
        }

        private void SelectImportFile_Click(object sender, RoutedEventArgs e)
        {
            var ofd = new OpenFileDialog { Filter = "Excel 工作簿|*.xlsx" };
            if (ofd.ShowDialog() == true) ImportFilePathBox.Text = ofd.FileName;
        }

        private void ExecuteImport_Click(object sender, RoutedEventArgs e)
        {
            string filePath = ImportFilePathBox.Text;
            // Rejects an empty path or a file that no longer exists before EPPlus tries to open
            // it.
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                System.Windows.MessageBox.Show("请先选择有效的 Excel 文件！", "校验", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // EPPlus 4.5 has no licence context and needs none: OfficeOpenXml.ExcelPackage.License.SetNonCommercialPersonal("RevitPlugin");
            StringBuilder logInfo = new StringBuilder();
            int successCount = 0;
            int rowCount = 0;
            try
            {
                using (var package = new OfficeOpenXml.ExcelPackage(new FileInfo(filePath)))
                {
                    // Only the first worksheet is read; row 1 is the header row, and an empty
                    // sheet has a null Dimension, so reading it throws and the outer catch reports
                    // the error.
                    var worksheet = package.Workbook.Worksheets.FirstOrDefault();
                    if (worksheet == null) throw new Exception("无法读取 Excel 的工作表。");
                    int idColIndex = -1;
                    Dictionary<string, int> headerMap = new Dictionary<string, int>();
                    for (int c = 1; c <= worksheet.Dimension.End.Column; c++)
                    {
                        string headerText = worksheet.Cells[1, c].Text;
                        if (string.IsNullOrEmpty(headerText)) continue;
                        // The column headed with the host-name label, ignoring case, holds the
                        // element ids; every other non-blank header maps to its column index, and
                        // a header that appears twice makes Add throw.
                        if (headerText.Equals("主体名称", StringComparison.OrdinalIgnoreCase)) idColIndex = c;
                        else headerMap.Add(headerText, c);
                    }
                    if (idColIndex == -1) throw new Exception("在 Excel 中找不到名为 '主体名称' 的列，无法定位构件！");

                    using (Transaction t = new Transaction(_doc, "批量导入参数"))
                    {
                        t.Start();
                        // All rows are written in one transaction that is committed after the last
                        // row; an exception before the commit goes to the outer catch, and the
                        // using block then rolls back what had been written.
                        for (int r = 2; r <= worksheet.Dimension.End.Row; r++)
                        {
                            rowCount++;
                            string idStr = worksheet.Cells[r, idColIndex].Text;
                            // rowCount counts every data row, skipped rows included; a row whose
                            // id does not parse as a long, or names no element, is logged and
                            // skipped.
                            if (!long.TryParse(idStr, out long id)) { logInfo.AppendLine($"第 {r} 行: ID 格式错误。"); continue; }
                            Element el = _doc.GetElement(new ElementId(id));
                            if (el == null) { logInfo.AppendLine($"第 {r} 行: 未找到 ID 为 {idStr} 的构件。"); continue; }
                            bool elementModified = false;
                            foreach (var kvp in headerMap)
                            {
                                string paramName = kvp.Key;
                                // Columns headed with the category label or ID are never written
                                // back, even when they are in the sheet.
                                if (paramName == "类别" || paramName == "ID") continue;
                                string cellText = worksheet.Cells[r, kvp.Value].Text;
                                Parameter p = el.LookupParameter(paramName);
                                // A name that is not found on the instance is looked up on the
                                // element's type, so type parameters are written too and change
                                // every instance of that type.
                                if (p == null) { ElementType et = _doc.GetElement(el.GetTypeId()) as ElementType; if (et != null) p = et.LookupParameter(paramName); }
                                // Read-only parameters, and names found on neither the instance
                                // nor its type, are skipped without a log entry.
                                if (p != null && !p.IsReadOnly)
                                {
                                    // Every writable value, blank cells included, is written: text as a
                                    // string, numbers as the display text they were exported as; a write
                                    // the parameter refuses is logged, and an element counts as modified
                                    // if any one write succeeds.
                                    try { if (!(p.StorageType == StorageType.String ? p.Set(cellText) : p.SetValueString(cellText))) throw new InvalidOperationException(); elementModified = true; } catch { logInfo.AppendLine($"第 {r} 行: 参数 [{paramName}] 写入错误。"); }
                                }
                            }
                            // Counts elements rather than cells: with three data rows, one bad id
                            // and two rows that each get at least one write, the result reads 3
                            // rows and 2 elements.
                            if (elementModified) successCount++;
                        }
                        t.Commit();
                    }
                }
                string resultMsg = $"处理完毕：共扫描 {rowCount} 行数据，成功修改 {successCount} 个构件。";
                // Only the first 500 characters of the warning log are shown, so long logs are cut
                // off.
                if (logInfo.Length > 0) resultMsg += "\n\n警告日志:\n" + logInfo.ToString().Substring(0, Math.Min(logInfo.Length, 500)) + "\n(详细请检查并修正)";
                Autodesk.Revit.UI.TaskDialog.Show("批量导入结果", resultMsg);
            }
            catch (Exception ex) { Autodesk.Revit.UI.TaskDialog.Show("导入失败", "发生系统级错误: " + ex.Message); }
        }

        // --- 过滤器逻辑 ---
        private void FilterParamCheckBox_Changed(object sender, RoutedEventArgs e) { UpdateFilterParamCombo(); }

        private void FilterParamCombo_Changed(object sender, SelectionChangedEventArgs e) { }

        private void AddFilterRule_Click(object sender, RoutedEventArgs e)
        {
            string paramName = FilterParamCombo.SelectedItem as string;
            if (string.IsNullOrEmpty(paramName)) return;
            // Each click adds one rule using the selected column name, the selected operator and
            // the raw text value, and clears the value box afterwards.
            DefinedRules.Add(new FilterRule
            {
                ParameterName = paramName,
                Operator = (FilterOperator)FilterOpCombo.SelectedItem,
                Value = FilterValueBox.Text
            });
            RefreshRuleList();
            FilterValueBox.Text = "";
        }

        private void RemoveRule_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // Each rule row's remove button carries its rule in Tag, so the exact rule object is
            // removed from the list.
            if (btn?.Tag is FilterRule rule)
            {
                DefinedRules.Remove(rule);
                RefreshRuleList();
            }
        }

        private void RefreshRuleList()
        {
            // DefinedRules is a plain list that sends no change notifications, so the source is
            // set to null and back to make the list box read it again.
            RuleListBox.ItemsSource = null;
            RuleListBox.ItemsSource = DefinedRules;
        }
    }
}
