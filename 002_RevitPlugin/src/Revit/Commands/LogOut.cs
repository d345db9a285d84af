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
		/// Signs the user out through NetworkHelper.LogOut (the stored user and token are removed).
		/// An exception is logged and the command fails with its message.
		/// </summary>
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			try
			{
				NetworkHelper.LogOut();
			}
			catch (Exception ex)
			{
				RevitPlugin.Utility.LogManager.Instance.AddExceptionInLog(ex);
				message = ex.Message;
				return Result.Failed;
			}
			return Result.Succeeded;
		}
	}
}
