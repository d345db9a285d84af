/*
 * Registers a ribbon button at Revit startup and runs the command it launches. Program1.OnStartup
 * creates a ribbon panel with a push button bound to RevitPlugin.Program in this assembly, loading
 * icons from the assembly's folder. Program.Execute opens one transaction on the active document,
 * hands it to MainForm, and commits it on OK unless the form already ended it, or rolls it back
 * otherwise. After a commit it may prompt the user to place the form's family symbols.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitPlugin.Base;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;

namespace RevitPlugin
{
    /// <summary>
    /// Manual transaction mode lets Execute create and manage its own Transaction instead of Revit
    /// wrapping the command in one.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Journaling(JournalingMode.UsingCommandData)]
    [Regeneration(RegenerationOption.Manual)]
    public class Program : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Transaction transaction = null;
            try
            {
                // The transaction is started before MainForm is shown and passed to it, so changes
                // the form makes fall inside it.
                transaction = new Transaction(commandData.Application.ActiveUIDocument.Document, EnumTransactionName.transaction.ToString());
                transaction.Start();

                using (MainForm frm = new MainForm(commandData.Application))
                {
                    frm.transactionMain = transaction;

                    if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // The form holds the transaction and may already have committed or rolled
                        // it back, so Commit runs only while it is still open.
                        if (!transaction.HasEnded())
                        {
                            transaction.Commit();
                        }
                        if (frm.familySymbols != null)
                        {
                            PromptForFamilyInstancePlacementOptions options = new PromptForFamilyInstancePlacementOptions();
                            options.PlaceAirTerminalOnDuct = false;
                            try
                            {
                                // Any exception from the placement prompt, for example when the
                                // user ends placement, is swallowed so the command still returns
                                // Succeeded.
                                commandData.Application.ActiveUIDocument.PromptForFamilyInstancePlacement(frm.familySymbols);
                            }
                            catch
                            {
                            }
                        }
                        return Result.Succeeded;
                    }
                    else
                        transaction.RollBack();

                }
            }
            catch (Exception ex)
            {
                // transaction is null if its constructor threw; otherwise it is rolled back only
                // if still open, and the exception text goes back to Revit through message.
                if (transaction != null)
                {
                    if (!transaction.HasEnded())
                    {
                        transaction.RollBack();
                    }
                }
                message = ex.ToString();
                return Result.Failed;
            }
            finally
            {
                // Disposal runs on every path, including the returns inside the try block.
                transaction?.Dispose();
            }

            // Reached only when the dialog result is not OK, after the rollback.
            return Result.Cancelled;
        }

        public Result OnStartup(Autodesk.Revit.ApplicationServices.ControlledApplication a)
        {
            return Result.Succeeded;
        }

    }

    public class Program1 : IExternalApplication
    {
        

        /// <summary>
        /// The assembly path is resolved once; the button's command target and every icon path
        /// derive from it and its folder.
        /// </summary>
        static String AddInPath = typeof(Program1).Assembly.Location;
        static String ButtonIconsFolder = Path.GetDirectoryName(AddInPath);

        public Result OnStartup(UIControlledApplication application)
        {
            try
            {
                string strTabName = "Ventora";
                // The single-argument CreateRibbonPanel places the panel on the Add-Ins tab under
                // this name rather than creating a new tab.
                RibbonPanel ribbonPanel = application.CreateRibbonPanel(strTabName);
                PushButton pushButton = ribbonPanel.AddItem(new PushButtonData("Ventora Revit Plugin", "Ventora Revit Plugin",
                    AddInPath, "RevitPlugin.Program")) as PushButton;
                pushButton.LargeImage = new BitmapImage(new Uri(Path.Combine(ButtonIconsFolder, "CreateWall.jpg"), UriKind.Absolute));
                pushButton.Image = new BitmapImage(new Uri(Path.Combine(ButtonIconsFolder, "CreateWall-S.jpg"), UriKind.Absolute));
                pushButton.ToolTip = "Ventora Revit Plugin";
                pushButton.ToolTipImage = new BitmapImage(new Uri(Path.Combine(ButtonIconsFolder, "CreateWallTooltip.jpg"), UriKind.Absolute));

                return Result.Succeeded;
            }
            catch
            {
                // Any exception while building the panel, button or images makes startup return
                // Failed.
                return Result.Failed;
            }
        }

        public Result OnShutdown(UIControlledApplication a)
        {
            return Result.Succeeded;
        }
    }
}
