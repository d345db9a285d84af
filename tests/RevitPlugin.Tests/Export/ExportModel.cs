/*
 * Writes the Json element list into a new temp folder and opens it as a Revit Document through
 * Application.OpenDocumentFile. The export tests then fetch elements from it by the ids in Json.
 * The folder also takes whatever files the tests write, and Dispose deletes it with all its
 * contents.
 */
using System;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace RevitPlugin.Tests.Export
{
    /// <summary>A stand-in model for the export: two phases, a level, a door type, two doors, rooms
    /// of both phases, a space, three door schedules (one with its helper field hidden) and a window schedule with an empty body.</summary>
    public sealed class ExportModel : IDisposable
    {
        /// <summary>
        /// Elements link by id: typeId, levelId and phaseCreated point at other entries. A door
        /// finds its rooms and space by number text ('101', '102', 'S1'). Rooms 20 and 21 share
        /// number 101 in different phases, which shows which phase was read. Door 30 carries one
        /// parameter of each storage type, plus ElementIds of -1 and of 999, which matches no
        /// element. Schedules 40 and 41 differ only in the case of their names, and 42's name is
        /// too long and holds characters a sheet name cannot take.
        /// </summary>
        public const string Json = @"{ ""elements"": [
  { ""class"": ""Phase"", ""id"": 1, ""name"": ""Existing"" },
  { ""class"": ""Phase"", ""id"": 2, ""name"": ""New Construction"" },
  { ""class"": ""Level"", ""id"": 3, ""name"": ""Level 1"" },
  { ""class"": ""FamilySymbol"", ""id"": 10, ""name"": ""900x2100"", ""category"": ""Doors"", ""family"": ""Single Door"",
    ""parameters"": [ { ""name"": ""Fire Rating"", ""storage"": ""String"", ""value"": ""EI30"" } ] },
  { ""class"": ""Room"", ""id"": 20, ""name"": ""Office"", ""category"": ""Rooms"", ""number"": ""101"", ""phaseCreated"": 2,
    ""parameters"": [ { ""name"": ""Department"", ""storage"": ""String"", ""value"": ""Admin"" } ] },
  { ""class"": ""Room"", ""id"": 21, ""name"": ""Store"", ""category"": ""Rooms"", ""number"": ""101"", ""phaseCreated"": 1 },
  { ""class"": ""Room"", ""id"": 22, ""name"": ""Hall"", ""category"": ""Rooms"", ""number"": ""102"", ""phaseCreated"": 2 },
  { ""class"": ""Space"", ""id"": 23, ""name"": ""Supply"", ""category"": ""MEP Spaces"", ""number"": ""S1"" },
  { ""class"": ""FamilyInstance"", ""id"": 30, ""name"": ""Door"", ""category"": ""Doors"", ""typeId"": 10, ""levelId"": 3, ""phaseCreated"": 2,
    ""fromRoom"": ""101"", ""toRoom"": ""102"", ""space"": ""S1"",
    ""parameters"": [
      { ""name"": ""Mark"", ""storage"": ""String"", ""value"": ""D10"" },
      { ""name"": ""Width"", ""storage"": ""Double"", ""value"": 900.0 },
      { ""name"": ""Leaves"", ""storage"": ""Integer"", ""value"": 2 },
      { ""name"": ""Host Level"", ""storage"": ""ElementId"", ""value"": 3 },
      { ""name"": ""Unset"", ""storage"": ""ElementId"", ""value"": -1 },
      { ""name"": ""Elsewhere"", ""storage"": ""ElementId"", ""value"": 999 },
      { ""name"": ""Helper field"", ""storage"": ""String"", ""value"": ""H30"", ""builtIn"": -1002100 } ] },
  { ""class"": ""FamilyInstance"", ""id"": 31, ""name"": ""Door"", ""category"": ""Doors"", ""typeId"": 10, ""phaseCreated"": 1,
    ""parameters"": [
      { ""name"": ""Mark"", ""storage"": ""String"", ""value"": ""D9"" },
      { ""name"": ""Helper field"", ""storage"": ""String"", ""value"": ""H31"", ""builtIn"": -1002100 } ] },
  { ""class"": ""ViewSchedule"", ""id"": 40, ""name"": ""Door Schedule"", ""scheduleCategory"": ""Doors"",
    ""fields"": [ { ""name"": ""Mark"" }, { ""name"": ""Fire Rating"", ""fieldType"": ""ElementType"" } ] },
  { ""class"": ""ViewSchedule"", ""id"": 41, ""name"": ""door schedule"", ""scheduleCategory"": ""Doors"",
    ""fields"": [ { ""name"": ""Mark"" }, { ""name"": ""Helper field"", ""builtIn"": -1002100, ""hidden"": true } ] },
  { ""class"": ""ViewSchedule"", ""id"": 42, ""name"": ""Doors [all]/Level 1 and every other level too"", ""scheduleCategory"": ""Doors"",
    ""fields"": [ { ""name"": ""Mark"" } ] },
  { ""class"": ""ViewSchedule"", ""id"": 43, ""name"": ""Window Schedule"", ""scheduleCategory"": ""Windows"" }
] }";

        /// <summary>
        /// A GUID in the name keeps tests that run in parallel from sharing a folder.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"));
        public readonly Document Document;

        public ExportModel()
        {
            Directory.CreateDirectory(Folder);
            string path = Path.Combine(Folder, "model.json");
            File.WriteAllText(path, Json);
            // Application here is the Revit API type; the document is read from the file just
            // written.
            Document = new Application().OpenDocumentFile(path);
        }

        /// <summary>
        /// A recursive delete removes model.json and any workbook a test saved beside it.
        /// </summary>
        public void Dispose() => Directory.Delete(Folder, true);
    }
}
