/*
 * Holds whether a model is central or linked (both default to false) and its central path, link
 * folder and link file paths.
 */
using System.Collections.Generic;

namespace RevitPlugin.Revit.Helpers.CustomMetadata
{
	internal class WorksharedData
	{
		public bool IsCentral { get; set; } = false;

		public bool IsLinked { get; set; } = false;

		public string CentralPath { get; set; }

		public string LinkFolderPath { get; set; }

		public List<string> LinkFilePaths { get; set; }
	}
}
