/*
 * Opens the About view. Any exception is logged, and the command still reports Succeeded, so Revit
 * shows no failure.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitPlugin.Revit.Commands
{
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	class CmdAbout : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			try
			{
				UI.View.About about = new UI.View.About();
				about.Show();
			}
			catch (Exception exception)
			{
				RevitPlugin.Utility.LogManager.Instance.AddExceptionInLog(exception);
			}
			return Result.Succeeded;
		}
	}
}
