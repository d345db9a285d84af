/*
 * Checks Revit's open documents and the local disk before a cloud model is opened.
 * IfCentralExistsInLocal works out where the user's local copy of a central model should be. It
 * turns the user's choice into a mode string, which EgnyteValidate stores as the local open mode.
 * IsAnyActiveEgnyteProject reports whether another open, non-linked project is Egnyte enabled.
 */
using System;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitPlugin.Revit;
using RevitPlugin.Revit.Helpers;
using RevitPlugin.UI.View;
using RevitPlugin.UI.ViewModel;
using RevitPlugin.Utility;
using Document = Autodesk.Revit.DB.Document;

namespace RevitPlugin.Validators
{
    class RevitValidate
    {

        //Check for existing file in Logical Local and give warning
        public string IfCentralExistsInLocal(string docPath)
        {
            try
            {
                // Detach mode skips the local-copy check and returns "".
                if (EgnyteConnectViewModel.GetDataContext().DetachChecked)
                {
                    return "";
                }
                string userPath = RevitHelper.GetUserPath();
                // Takes the file name and strips its four-character extension, e.g. "/P/A.rvt"
                // gives "A". A docPath with no "/" uses the whole string.
                int nameStart = docPath.LastIndexOf("/") + 1;
                string name = docPath.Substring(nameStart);
                name = name.Substring(0, name.Length - 4);

                // Expected local copy, e.g. for user "u": user path\A\A_u.rvt.
                string path = Path.Combine(userPath, name, name + "_" + Utilis.Instance.userName + ".rvt");

                // If that copy is already the active document, the user is told and the open is
                // cancelled.
                if (ExternalApplication.app != null)
                {
                    UIApplication uiApplication = new UIApplication(ExternalApplication.app);
                    if (uiApplication.ActiveUIDocument != null)
                    {
                        if (path == uiApplication.ActiveUIDocument.Document.PathName)
                        {
                            TaskDialog.Show("Revit", "Already Opened");
                            return "cancel";
                        }
                    }
                }



                // Records the found copy for later use, then asks the user only if that copy's
                // central file exists on disk. A copy whose central path is missing falls through
                // and returns "".
                if (File.Exists(path))
                {
                    Utilis.Instance.existingLocalModel = path;
                    if (File.Exists(BasicFileInfo.Extract(path).CentralPath))
                    {
                        TaskDialog CreateLocalDialogue = new TaskDialog("Create Local")
                        {
                            MainInstruction = "You are trying to create a new local copy with the same name as  one already exists. What do you want to do?",
                            MainIcon = TaskDialogIcon.TaskDialogIconWarning,
                            MainContent = Path.GetFileName(path) + "\n" + Path.GetDirectoryName(path)
                        };
                        CreateLocalDialogue.AddCommandLink(TaskDialogCommandLinkId.CommandLink1,
                            "Overwrite existing copy",
                            "Create a new local copy of the central model with the same name.");
                        CreateLocalDialogue.AddCommandLink(TaskDialogCommandLinkId.CommandLink2,
                            "With time stamp",
                            "Create a new local copy of the central model and add the date and time to the existing copy.");
                        CreateLocalDialogue.AddCommandLink(TaskDialogCommandLinkId.CommandLink3, "Open Existing",
                            "Open the existing local copy of the central model.");
                        CreateLocalDialogue.CommonButtons = TaskDialogCommonButtons.Cancel;
                        TaskDialogResult DialogueResult = CreateLocalDialogue.Show();
                        // The three command links map to "overwrite", "timeStamp" and "existing";
                        // Cancel or closing the dialog gives "cancel".
                        if (TaskDialogResult.CommandLink1 == DialogueResult)
                        {
                            return "overwrite";
                        }

                        else if (TaskDialogResult.CommandLink2 == DialogueResult)
                        {
                            return "timeStamp";
                        }
                        else if (TaskDialogResult.CommandLink3 == DialogueResult)
                        {
                            return "existing";
                        }

                        else
                        {
                            return "cancel";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            // Reached when no copy exists, when its central is missing, or after an exception,
            // which is logged.
            return "";
        }
        //Check if any other open project in Revit is Egnyte enabled
        public bool IsAnyActiveEgnyteProject()
        {
            try
            {
                // Skips linked documents and the active one, compared by PathName, so any document
                // sharing the active path is skipped too. The first Egnyte-enabled document found
                // gives true.
                foreach (Document doc in ExternalApplication.app.Documents)
                {
                    bool isActive = new UIApplication(ExternalApplication.app).ActiveUIDocument.Document.PathName == doc.PathName;
                    if (!doc.IsLinked && !isActive)
                    {
                        if (Utilis.Instance.IsEgnyteEnabled(doc))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            // Also false when the loop throws, for example when ExternalApplication.app is null.
            return false;
        }
    }
}
