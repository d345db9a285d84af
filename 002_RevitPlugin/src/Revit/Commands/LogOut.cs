using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using RevitPlugin.Revit.Helpers;

namespace RevitPlugin.Revit.Commands
{
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	class LogOut : IExternalCommand
	{
		/// <summary>
		/// Opens the About window; assemblyDirectory is computed but not used. Exceptions are
		/// silently swallowed and success is always returned.
		/// </summary>
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			try
			{
				string assemblyDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				UI.View.About about = new UI.View.About();
				about.Show();
			}
			catch (Exception)
			{
			}
			return Result.Succeeded;
		}
	}
}
