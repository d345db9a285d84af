/*
 * Describes input files by a path whose name, extension and XML flag are derived on each read. The
 * list type groups them and records whether they came from a zip archive. FileDetails reports an
 * empty or whitespace path as a broken rule through its base class.
 */
using System.IO;
using RevitPlugin.Base;
using System.Collections.Generic;

namespace RevitPlugin.Model
{
    class FileDetails : BaseClass

    {
        internal FileDetails()
        {
            filePath = string.Empty;
        }

        internal string fileName { get { return Path.GetFileName(filePath); } }
        internal string filePath { get; set; }
        internal string fileExtention { get { return Path.GetExtension(filePath); } }
        internal string fileNameWithoutExtension { get { return Path.GetFileNameWithoutExtension(filePath); } }
        /// <summary>
        /// The extension is lowercased before comparing, so "PLAN.XML" counts as XML; a path
        /// without an extension gives an empty string and false.
        /// </summary>
        internal bool isXML { get { return fileExtention.ToLower() == ".xml" ? true : false; } }

        public override void CheckBrokenRules()
        {
            if (string.IsNullOrWhiteSpace(filePath))
                addBrokenRule("FilePath".cannotBeEmpty(), ErrorTypeEnums.File);
        }
    }

    class FileDetailsList : List<FileDetails>
    {
        internal FileDetailsList()
        {
            isZip = false;
            zipPath = string.Empty;
        }

        
        internal FileDetailsList(IEnumerable<FileDetails> pItems) : base(pItems)
        {
            isZip = false;
            zipPath = string.Empty;
        }

        /// <summary>
        /// Only this constructor sets isZip to true; no constructor sets TempPath, so it stays null
        /// until assigned.
        /// </summary>
        internal FileDetailsList(string zipPath)
        {
            isZip = true;
            this.zipPath = zipPath;
        }

        internal void Add(string filePath)
        {
            Add(new FileDetails { filePath = filePath });
        }

        internal bool isZip { get; set; }
        internal string zipPath { get; set; }
        internal string TempPath { get; set; }
    }
}
