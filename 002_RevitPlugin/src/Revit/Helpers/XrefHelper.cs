/*
 * Repoints a document's Revit and CAD links at copies placed in one link folder. ReloadLinks walks
 * every external file reference and copies each existing Revit link file, or CAD file, into that
 * folder before reloading it from there. An IFC-based Revit link brings its IFC source along. It
 * also turns absolute Revit link paths into relative ones and finally unpins import instances.
 * SAT, SKP and DXF links are replaced rather than reloaded, using a placeholder DWG from the
 * embedded resources, and GetNewElementId supplies the ids that path checks for. All work is on
 * the document given to the constructor, mostly with one transaction per change.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitPlugin.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace RevitPlugin.Revit.Helpers
{
    internal class XrefHelper
    {
        #region properties
        /// <summary>
        /// The document every method reads and changes; set once by the constructor.
        /// </summary>
        private Document doc;
        public int linkReloadCounter = 0;
        #endregion
        #region Constructor
        public XrefHelper(Document doc)
        {
            this.doc = doc;
        }

        #endregion
        #region methods
        /// <summary>
        /// Returns one file name for each Revit or CAD reference whose file exists, whether it was
        /// copied or already sat in linkFolder; an IFC link adds the IFC file name, not its .RVT
        /// cache. A reference whose file is missing is skipped and not listed. An error on one
        /// reference is logged and the loop moves on, but a null id in the placeholder path returns
        /// an empty list.
        /// </summary>
        public List<string> ReloadLinks(string linkFolder)
        {
            List<string> fileNames = new List<string>();
            try
            {
                ICollection<ElementId> FileReferences = ExternalFileUtils.GetAllExternalFileReferences(doc);

                foreach (ElementId id in FileReferences)
                {
                    try
                    {
                        Element element = doc.GetElement(id);

                        ExternalFileReference refMgr = element.GetExternalFileReference();
                        // Only RevitLink and CADLink references are handled; every other type is
                        // passed over.
                        if (refMgr.ExternalFileReferenceType == ExternalFileReferenceType.RevitLink)
                        {
                            string linkPath = ModelPathUtils.ConvertModelPathToUserVisiblePath(refMgr.GetAbsolutePath());
                            if (File.Exists(linkPath) && (refMgr.GetLinkedFileStatus() != LinkedFileStatus.Loaded || File.Exists(linkPath)))
                            {
                                RevitLinkType link = element as RevitLinkType;
                                // EndsWith is case-sensitive, so only an upper-case .RVT suffix
                                // marks the link as an IFC cache. Example: "C:\\L\\site.ifc.RVT"
                                // gives path "C:\\L\\site.ifc" and fileName "site.ifc".
                                if (linkPath.EndsWith("ifc.RVT") || linkPath.EndsWith("ifcxml.RVT") || linkPath.EndsWith("ifczip.RVT"))
                                {
                                    string path = (linkPath).Replace(".RVT", "");
                                    string fileName = System.IO.Path.GetFileName(path);
                                    fileNames.Add(fileName);
                                    string newPath = System.IO.Path.Combine(linkFolder, fileName);
                                    // The copied cache keeps its original file name, for example
                                    // linkFolder\\site.ifc.RVT beside linkFolder\\site.ifc.
                                    ModelPath modelNewPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(System.IO.Path.Combine(linkFolder, System.IO.Path.GetFileName(linkPath)));
                                    // When the IFC file already sits in linkFolder, nothing is
                                    // copied or reloaded, but its name is still listed and the
                                    // path-type step below still runs.
                                    if (!path.Equals(newPath))
                                    {
                                        Extensions.FileCopy(linkPath, System.IO.Path.Combine(linkFolder, System.IO.Path.GetFileName(linkPath)));
                                        Extensions.FileSetLastWriteTimeUtc(System.IO.Path.Combine(linkFolder, System.IO.Path.GetFileName(linkPath)), DateTime.UtcNow);
                                        Extensions.FileCopy(path, newPath);
                                        Extensions.FileSetLastWriteTimeUtc(newPath, DateTime.UtcNow);
                                        using (Transaction t = new Transaction(doc, "Updating Link from IFC"))
                                        {
                                            t.Start();
                                            // The link is updated from the copied IFC inside a
                                            // transaction before LoadFrom, which runs outside any
                                            // transaction. The regenerated model goes to the copy in
                                            // linkFolder, the file LoadFrom then loads.
                                            link.UpdateFromIFC(doc, newPath, System.IO.Path.Combine(linkFolder, System.IO.Path.GetFileName(linkPath)), true);
                                            t.Commit();
                                        }
                                        link.LoadFrom(modelNewPath, null);

                                    }
                                }
                                else
                                {
                                    string name = System.IO.Path.GetFileName(linkPath);
                                    string newPath = System.IO.Path.Combine(linkFolder, name);
                                    fileNames.Add(name);
                                    ModelPath modelPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(newPath);
                                    // A link already loaded from linkFolder is left as it is and
                                    // only listed.
                                    if (!linkPath.Equals(newPath))
                                    {
                                        Extensions.FileCopy(linkPath, newPath);
                                        Extensions.FileSetLastWriteTimeUtc(newPath, DateTime.UtcNow);
                                        link.LoadFrom(modelPath, null);
                                    }
                                }

                                // Runs for every existing Revit link, copied or not. Setting
                                // PathType changes the model, so it gets its own transaction,
                                // separate from LoadFrom above.
                                if (link.PathType == PathType.Absolute)
                                {
                                    using (Transaction t = new Transaction(doc, "Updating PathType"))
                                    {
                                        t.Start();
                                        link.PathType = PathType.Relative;
                                        t.Commit();
                                    }
                                }
                            }
                        }
                        else if (refMgr.ExternalFileReferenceType == ExternalFileReferenceType.CADLink)
                        {
                            string linkPath = ModelPathUtils.ConvertModelPathToUserVisiblePath(refMgr.GetAbsolutePath());
                            ICollection<ElementId> Resources = ExternalResourceUtils.GetAllExternalResourceReferences(doc);
                            if (System.IO.File.Exists(linkPath))
                            {
                                // A CAD file missing at its absolute path never reaches this
                                // point, so it is neither copied nor listed.
                                if ((refMgr.GetLinkedFileStatus() != LinkedFileStatus.Loaded) || System.IO.File.Exists(linkPath))
                                {
                                    string fileName = System.IO.Path.GetFileName(linkPath);
                                    fileNames.Add(fileName);
                                    string newPath = System.IO.Path.Combine(linkFolder, fileName);
                                    if (!linkPath.Equals(newPath))
                                    {
                                        Extensions.FileCopy(linkPath, newPath);
                                        Extensions.FileSetLastWriteTimeUtc(newPath, DateTime.UtcNow);
                                        // A SAT, SKP or DXF link cannot be reloaded in place (the
                                        // extension in any case). It is replaced: a placeholder
                                        // DWG is linked, the old link is deleted, then the
                                        // placeholder is deleted, and the copied file is linked
                                        // fresh.
                                        string extension = System.IO.Path.GetExtension(newPath).ToLowerInvariant();
                                        if (extension == ".sat" || extension == ".skp" || extension == ".dxf")
                                        {
                                            string resourceName = "RevitPlugin.Resources.placeholder.dwg";
                                            // The embedded DWG is written beside the plug-in
                                            // assembly so that Link can read it from disk, and it
                                            // is deleted once the relink is done.
                                            Assembly resources = Assembly.GetExecutingAssembly();
                                            string assemblyFolder = System.IO.Path.GetDirectoryName(resources.Location);
                                            using (Stream stream = resources.GetManifestResourceStream(resourceName))
                                            {
                                                byte[] bytes = new byte[stream.Length];
                                                stream.Read(bytes, 0, bytes.Length);
                                                File.WriteAllBytes(assemblyFolder + "\\placeholder.dwg", bytes);
                                            }

                                            // The random id is only checked for null here; Link
                                            // then overwrites oldId through its out parameter with
                                            // the placeholder's id, and that is the id deleted
                                            // below.
                                            ElementId oldId = GetNewElementId();
                                            if (oldId == null)
                                            {
                                                TaskDialog.Show("Reload Link", "New element id cannot br created");
                                                // Returning here stops the walk, so the remaining
                                                // references are not handled and the names gathered
                                                // so far are discarded.
                                                return new List<string>();
                                            }
                                            using (Transaction t = new Transaction(doc, "placeholder"))
                                            {
                                                t.Start();
                                                // The placeholder goes into the active view, as does
                                                // the relinked file below.
                                                doc.Link(assemblyFolder + "\\placeholder.dwg", new DWGImportOptions(), doc.ActiveView, out oldId);
                                                t.Commit();
                                            }
                                            using (Transaction t = new Transaction(doc, "delete link"))
                                            {
                                                t.Start();
                                                doc.Delete(element.Id);
                                                t.Commit();
                                            }
                                            using (Transaction t = new Transaction(doc, "delete placeholder"))
                                            {
                                                t.Start();
                                                doc.Delete(oldId);
                                                t.Commit();
                                            }
                                            // Drawn again only for the null check before
                                            // relinking; the DXF branch passes it as an out
                                            // parameter that Link overwrites, while SAT and SKP
                                            // use overloads without one.
                                            oldId = GetNewElementId();
                                            if (oldId == null)
                                            {
                                                TaskDialog.Show("Reload Link", "New element id cannot be created");
                                                return new List<string>();
                                            }
                                            using (Transaction t = new Transaction(doc, "re-link"))
                                            {
                                                t.Start();
                                                // Each extension that takes this path is relinked
                                                // with its own import options.
                                                if (extension == ".sat")
                                                {
                                                    doc.Link(newPath, new SATImportOptions(), doc.ActiveView);
                                                }
                                                else if (extension == ".skp")
                                                {
                                                    doc.Link(newPath, new SKPImportOptions(), doc.ActiveView);
                                                }
                                                else if (extension == ".dxf")
                                                {
                                                    doc.Link(newPath, new DWGImportOptions(), doc.ActiveView, out oldId);
                                                }
                                                t.Commit();
                                            }
                                            Extensions.FileDelete(assemblyFolder + "\\placeholder.dwg");
                                        }
                                        else
                                        {
                                            // DWG links (and any other format) reload in place
                                            // through LoadFrom on the existing link type; a failure
                                            // is logged and leaves the link as it was.
                                            CADLinkType link = element as CADLinkType;
                                            using (Transaction t = new Transaction(doc, "Reload Cad"))
                                            {
                                                t.Start();
                                                // Unlike the Revit link LoadFrom above, this CAD
                                                // LoadFrom is wrapped in a transaction.
                                                link.LoadFrom(newPath);
                                                t.Commit();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    catch (Exception exc)
                    {
                        LogManager.Instance.AddExceptionInLog(exc);
                    }

                }

                try
                {
                    // Runs once after the loop, and only if the document has any external
                    // references. It unpins every ImportInstance in the document, not just the
                    // links handled above, one transaction each. A failure stops the unpinning and
                    // is logged, but the file names are still returned.
                    if (FileReferences.Count > 0)
                    {
                        FilteredElementCollector collector = new FilteredElementCollector(doc).OfClass(typeof(ImportInstance));
                        foreach (ImportInstance inst in collector)
                        {
                            using (Transaction trans = new Transaction(doc, "unpin"))
                            {
                                trans.Start();
                                inst.Pinned = false;
                                trans.Commit();
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    LogManager.Instance.AddExceptionInLog(exc);
                }
            }
            catch (Exception exc)
            {
                LogManager.Instance.AddExceptionInLog(exc);
            }
            return fileNames;
        }

        /// <summary>
        /// Returns an ElementId built from a random integer from 0 to 9,999,998 that no element id
        /// in the document uses, or null only if collecting the ids throws.
        /// </summary>
        public Autodesk.Revit.DB.ElementId GetNewElementId()
        {
            Autodesk.Revit.DB.ElementId newId = null;
            try
            {

                FilteredElementCollector collectorFamily = new FilteredElementCollector(doc);
                collectorFamily.WherePasses(
                  new LogicalOrFilter(
                    new ElementIsElementTypeFilter(false),
                    new ElementIsElementTypeFilter(true)));

                ICollection<ElementId> elementIds = collectorFamily.ToElementIds();
                // The ids go into a List, so each Contains call scans all of them: with n
                // elements, every draw costs up to n comparisons.
                List<int> usedIds = new List<int>();
                foreach (ElementId element in elementIds)
                {
                    usedIds.Add(element.IntegerValue);
                }
                Stopwatch SW = new Stopwatch();
                SW.Start();
                Random rand = new Random();
                int number = rand.Next(9999999);
                while (usedIds.Contains(number))
                {
                    number = rand.Next(9999999);
                    // After ten seconds of collisions the loop stops, and the last number drawn is
                    // used whether or not an element already has it.
                    if (SW.Elapsed > TimeSpan.FromSeconds(10))
                    {
                        break;
                    }
                }
                newId = new ElementId(number);
            }
            catch (Exception exc)
            {
                LogManager.Instance.AddExceptionInLog(exc);
            }
            return newId;
        }
        #endregion
    }
}
