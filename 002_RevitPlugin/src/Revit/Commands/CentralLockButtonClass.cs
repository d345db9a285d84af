/*
 * Toggles a cloud-side lock on a workshared central model from a ribbon button. When the button
 * reads "Lock Central", it locks the central file and then its delta (dat) file. When it reads
 * "Unlock Central", it uploads the delta files and releases both locks. A granted lock starts a
 * shared static Stopwatch and attaches an Idling handler, which warns near expiry and then posts a
 * custom ribbon command or calls LockExpire. Static fields keep the last executing instance and
 * UIApplication so that CleanUp can detach that handler and reset the timer state.
 */
using Autodesk.Revit.Attributes;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitPlugin.Utility;
using System.Diagnostics;
using RevitPlugin.Revit;
using RevitPlugin.Revit.Helpers;
using System;



namespace RevitPlugin.Revit.Commands
{
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class CentralLockButtonClass : IExternalCommand
	{
		readonly LogManager log = LogManager.Instance;
		/// <summary>
		/// Shared lock timer. IsRunning acts as the "lock is live" flag: the Idling handler and
		/// LockExpire do nothing once it has been reset.
		/// </summary>
		public static Stopwatch stopWatch = new Stopwatch();
		/// <summary>
		/// Makes the expiry warning appear at most once per lock. Execute and CleanUp clear it.
		/// </summary>
		public static bool remember = false;
		static CentralLockButtonClass _centralLockButtonClass = null;
		public static UIApplication _uiapp = null;
		/// <summary>
		/// All values are in seconds. The warning window runs from 6900 to 7200 (115 to 120
		/// minutes). lockDuration is also the lock length requested from LockWithData. If the
		/// handler first sees the lock between 7200 and 7230, it posts a command; from 7230 on, it
		/// calls LockExpire instead. Only LockUpdateChecker reads lockCheckThreshold.
		/// </summary>
		public static int lockExpiry = 7200, lockWarning = 6900, lockDuration = 7230, lockCheckThreshold = 7190;
		public CentralLockButtonClass()
		{

		}
		/// <summary>
		/// Returns the instance from the latest Execute, or null before any run and after CleanUp.
		/// </summary>
		public static CentralLockButtonClass Instance
		{
			get
			{
				return _centralLockButtonClass;
			}
		}

		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			try
			{
				// Kept so that callers can reach the instance whose CentralLockExpiryCheck
				// delegate was attached. Removing a handler only matches when it is built on that
				// same instance.
				_centralLockButtonClass = this;
				remember = false;

				UIApplication revit = commandData.Application;
				_uiapp = revit;
				Autodesk.Revit.ApplicationServices.Application app = revit.Application;
				Document doc = revit.ActiveUIDocument.Document;
				log.UploadDownloadSuccessEntry("CentralLockButtonClass.Execute");
				// While the central file itself is open, the lock cannot be toggled here, so the
				// user is only offered Synchronize Now.
				if (Utilis.Instance.isCentralOpen)
				{
					TaskDialog task = new TaskDialog("Open Central");
					task.MainInstruction = "Please Synchronize First";
					task.MainContent = "Since you are in the central file you must synchronize and close the model to unlock. Do you want to want to synchronize now?";
					task.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
					if (task.Show() == TaskDialogResult.Yes)
					{
						revit.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.SynchronizeNow));
					}
					return Result.Succeeded;
				}
				// The command only acts on workshared documents for which IsEgnyteEnabled holds;
				// any other document just returns Succeeded.
				if (doc != null && (doc.IsWorkshared && Utilis.Instance.IsEgnyteEnabled(doc)))
				{
					string token = RegistryHelper.Instance.GetToken();


					// An empty token is treated as not signed in.
					if (token.Equals(""))
					{
						log.UploadDownloadSuccessEntry("Lock Central\t:\tNot signed in.");
						TaskDialog taskDialog = new TaskDialog("Lock Central");
						taskDialog.MainInstruction = "Failed";
						taskDialog.MainContent = "You are not logged in to Egnyte Connect. Please login first.";
						taskDialog.TitleAutoPrefix = false;
						taskDialog.Show();
						return Result.Succeeded;
					}
					if (!NetworkHelper.TestInternet())
					{
						TaskDialog taskDialog = new TaskDialog("Lock Central");
						taskDialog.MainInstruction = StringResources.noInternet;
						taskDialog.MainContent = StringResources.noInternetMc;
						taskDialog.TitleAutoPrefix = false;
						taskDialog.Show();
						return Result.Succeeded;
					}

					if (Utilis.Instance.uploadingLinks)
					{
						TaskDialog.Show("Lock Central", "We cannot lock the central model now as the linked files are getting uploaded at the backgound. You will be notified onle the upload is completed. Please try again after that.");
						return Result.Succeeded;
					}
					RevitHelper revitHelper = new RevitHelper();
					LockUnlock lockUnlock = new LockUnlock();
					EgnyteHelper egnyteHelper = new EgnyteHelper();
					BasicLocalPaths localPaths = BasicLocalPaths.Extract(doc.PathName);
					BasicCloudPaths cloudPaths = BasicCloudPaths.Extract(doc.PathName);
					string LockedBy = "";
					// The button label selects the branch, and ToggleCentralLockButton flips it
					// once a branch succeeds.
					if (ExternalApplication.Instance.GetCentralLockButton.Equals("Lock Central"))
					{
						log.UploadDownloadSuccessEntry("CentralLockButtonClass.Execute  :   Lock Central");
						// Three status strings are handled. "Locked" means someone else holds the
						// lock, and LockedBy names them. "Disconnected" shows a no-internet
						// dialog. "OK" means the lock was granted. Any other string leaves the
						// command doing only the backup steps at the end.
						string CentralRes = lockUnlock.LockWithData(cloudPaths.CentralFilePath, ref LockedBy, lockDuration);
						if (CentralRes.Equals("Locked"))
						{
							log.UploadDownloadSuccessEntry("CentralLockButtonClass.Execute  :   Locked");
							TaskDialog td = new TaskDialog("Central Lock");
							td.MainInstruction = StringResources.centralLocked;
							td.MainContent = "The central model is locked by "+LockedBy;
							td.Show();
						}
						else if (CentralRes.Equals("Disconnected"))
						{
							log.UploadDownloadSuccessEntry("CentralLockButtonClass.Execute  :   Disconnected");
							egnyteHelper.ShowTaskDialog(StringResources.syncFailed, StringResources.noInternetMi, StringResources.noInternetMc);
						}
						if (CentralRes.Equals("OK"))
						{
							log.UploadDownloadSuccessEntry("CentralLockButtonClass.Execute  :   Central Lock granted");
							bool deltaLocked = false;
							// The delta lock is tried up to 10 times with no pause in between. On
							// the 11th pass, the central lock is released so that it is not left
							// held alone. For example, 10 failed attempts give i = 11, then unlock
							// and a dialog.
							int i = 0;
							while (!deltaLocked)
							{
								i++;
								if (i > 10)
								{
									lockUnlock.UnLock(cloudPaths.CentralFilePath);
									TaskDialog td = new TaskDialog("Delta Locked");
									td.MainInstruction = StringResources.centralBusy;
									td.MainContent = "Delta files are locked by " + LockedBy;
									td.Show();
									break;
								}
								// LockedBy is cleared before each attempt so that it reflects only
								// the latest LockWithData result.
								LockedBy = "";
								deltaLocked = lockUnlock.LockWithData(cloudPaths.DatFilePath, ref LockedBy, lockDuration).Equals("OK");
							}
							if (deltaLocked)
							{
								string currentUser = RegistryHelper.Instance.GetUserName();
								// When the holder reported by the delta lock differs from the
								// stored user name, the delta files are downloaded before editing
								// starts.
								if (!LockedBy.Equals(currentUser))
								{
									revitHelper.DownloadDatFiles(doc.PathName);
								}
								log.UploadDownloadSuccessEntry("CentralLockButtonClass.Execute  :   delta lock granted");
								// The button label and the per-session edit flags are reset before
								// the timer starts. The handler is attached before the Stopwatch
								// restarts from zero.
								ExternalApplication.Instance.ToggleCentralLockButton();
								Utilis.Instance.isCentralLocked = true;
								Utilis.Instance.executing = false;
								Utilis.Instance.undo = false;
								Utilis.Instance.redo = false;
								Utilis.Instance.deltaError = 0;
								Utilis.Instance.lockedInUpdater = false;
								Utilis.Instance.familyLoaded = false;
								Utilis.Instance.familyLoading = false;
								revit.Idling += new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(CentralLockExpiryCheck);
								stopWatch.Reset();
								stopWatch.Start();
							}
						}
					}
					else if (ExternalApplication.Instance.GetCentralLockButton.Equals("Unlock Central"))
					{
						// The same edit flags are cleared before unlocking as after locking.
						Utilis.Instance.executing = false;
						Utilis.Instance.undo = false;
						Utilis.Instance.redo = false;
						Utilis.Instance.deltaError = 0;
						Utilis.Instance.lockedInUpdater = false;
						Utilis.Instance.familyLoaded = false;
						Utilis.Instance.familyLoading = false;
						log.UploadDownloadSuccessEntry("CentralLockButtonClass.Execute  :   Unlock Central pressed");
						bool deltaUploaded = false;
						int i = 0;
						// Upload is tried at most 9 times: i runs 1 to 9, and i = 10 breaks before
						// a tenth call.
						while (!deltaUploaded)
						{
							i++;
							if (i >= 10)
							{
								break;
							}
							deltaUploaded = revitHelper.DatFilesUpload(doc.PathName);
						}
						if (deltaUploaded)
						{
							log.UploadDownloadSuccessEntry("CentralLockButtonClass.Execute  :   delta uploaded");
							// The delta lock is released before the central lock, the reverse of
							// the locking order.
							lockUnlock.UnLock(cloudPaths.DatFilePath);
							lockUnlock.UnLock(cloudPaths.CentralFilePath);
							ExternalApplication.Instance.ToggleCentralLockButton();
							Utilis.Instance.isCentralLocked = false;
							// With the button toggled back to "Lock Central", the still-attached
							// Idling handler detaches itself on its next call.
							stopWatch.Stop();
							stopWatch.Reset();
							revitHelper.ListElements(doc);
							// This flag is set by the expiry handler before it posts a command, so
							// the user is told here that the lock timed out.
							if (Utilis.Instance.centralLockTimeout)
							{
								log.UploadDownloadSuccessEntry("CentralLockButtonClass.Execute  :   lock expired");
								Utilis.Instance.centralLockTimeout = false;
								TaskDialog.Show("Lock Central", "The Central Model lock expired.");
							}
						}
						else
						{
							log.UploadDownloadSuccessEntry("CentralLockButtonClass.Execute  :   Unable to unlock");
							var unlockTask = new TaskDialog("Unlock Central");
							unlockTask.MainInstruction = StringResources.unblToSave;
							unlockTask.TitleAutoPrefix = false;
							unlockTask.Show();
						}
					}
					// Runs after either branch, whatever its outcome. It records the local backup
					// date and makes a temporary backup of the local central file.
					LocalDate localDate = new LocalDate();
					localDate.setLocalDate(localPaths.BackupFolderPath);
					Utilis.Instance.localDateBefore = localDate;
					new RevertChanges().TempBackUp(localPaths.CentralFilePath);
				}
			}
			catch (Exception exce)
			{
				LogManager.Instance.AddExceptionInLog(exce);
			}
			return Result.Succeeded;
		}

		private void LockUpdateChecker()
		{
			// Loops with no wait until unlocked or past lockCheckThreshold; it is private and nothing shown
			// calls it.
			while (true)
			{
				try
				{


					if (Utilis.Instance.isCentralLocked)
					{
						if (stopWatch.Elapsed.TotalSeconds > lockCheckThreshold)
						{
							EgnyteHelper egnyteHelper = new EgnyteHelper();
							egnyteHelper.GetEgnyteClient();
							string deltaDocName = Utilis.Instance.deltaLockDocName;
							string deltaServerPath = Utilis.Instance.deltaLockServerPath;
							Utilis.Instance.deltaLockPath = "";
							break;
						}
					}
					else
					{
						break;
					}
				}
				catch(Exception exce)
				{
					log.AddExceptionInLog(exce);
				}

			}
		}

		/// <summary>
		/// Runs on every Revit idle while attached. It compares the elapsed lock time against the
		/// thresholds in field order: warning, then expiry, then the hard limit.
		/// </summary>
		private void CentralLockExpiryCheck(object sender, Autodesk.Revit.UI.Events.IdlingEventArgs e)
		{
			try
			{
				UIApplication uiApp = sender as UIApplication;
				// If the lock is already released, the handler detaches itself and resets the
				// timer, which skips everything below.
				if ((ExternalApplication.Instance.GetCentralLockButton.Equals("Lock Central")) || !Utilis.Instance.isCentralLocked)
				{
					uiApp.Idling -= new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(CentralLockExpiryCheck);
					stopWatch.Reset();
				}
				if (stopWatch.IsRunning)
				{
					Double time = stopWatch.Elapsed.TotalSeconds;
					// For example, at time = 6950 the difference is 250 s, and diff.Minutes gives
					// "4". remember keeps later idles in the window from asking again.
					if (time > lockWarning && (time < lockExpiry) && !remember)
					{
						remember = true;
						TimeSpan diff = TimeSpan.FromSeconds(lockExpiry) - TimeSpan.FromSeconds(time);
						string minutes = diff.Minutes.ToString();
						var relockTask = new TaskDialog("Unlock Central");
						relockTask.MainInstruction = string.Format("The Lock on the central model is going to expire in about {0} minutes. Do you want to extend the lock time?", minutes);
						relockTask.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
						TaskDialogResult tResult = relockTask.Show();
						// Yes detaches the handler, resets the timer and toggles the button, then
						// posts a custom ribbon command.
						if (TaskDialogResult.Yes == tResult)
						{
							log.UploadDownloadSuccessEntry("CentralLockButtonClass.CentralLockExpiryCheck  :   relock");
							ExternalApplication.Instance.ToggleCentralLockButton();
							uiApp.Idling -= new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(CentralLockExpiryCheck);
							stopWatch.Reset();
							uiApp.PostCommand(RevitCommandId.LookupCommandId("CustomCtrl_%CustomCtrl_%Egnyte%Egnyte Panel%ToggleLock"));
						}
					}
					if (time >= lockExpiry)
					{
						// Inside the 30-second gap, the timeout is flagged for Execute's unlock
						// branch and a command is posted. The reset keeps the next idle from
						// repeating this. Past the gap, LockExpire ends the lock directly.
						if (time < lockDuration)
						{
							stopWatch.Reset();
							uiApp.Idling -= new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(CentralLockExpiryCheck);
							Utilis.Instance.centralLockTimeout = true;
							uiApp.PostCommand(RevitCommandId.LookupCommandId("CustomCtrl_%CustomCtrl_%Egnyte%Egnyte Panel%ToggleLock"));
						}
						else
						{
							LockExpire(uiApp, "CentralLockExpiryCheck");
						}
					}
				}

			}
			catch (Exception exce)
			{
				LogManager.Instance.AddExceptionInLog(exce);
			}
		}

		/// <summary>
		/// Does nothing unless the Stopwatch is running, so a second call after the reset has no
		/// effect. The delta files are uploaded once, the result is only logged, and the expiry
		/// dialog is always shown.
		/// </summary>
		public void LockExpire(UIApplication uiApp, string from)
		{
			try
			{
				if (stopWatch.IsRunning)
				{
					log.UploadDownloadSuccessEntry("CentralLockButtonClass.LockExpire  :   From " + from);
					stopWatch.Reset();
					uiApp.Idling -= new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(CentralLockExpiryCheck);
					ExternalApplication.Instance.ToggleCentralLockButton();
					Utilis.Instance.isCentralLocked = false;
					EgnyteHelper egnyteHelper = new EgnyteHelper();
					egnyteHelper.GetEgnyteClient();
					string deltaDocName = Utilis.Instance.deltaLockDocName;
					string deltaServerPath = Utilis.Instance.deltaLockServerPath;
					RevitHelper revitHelper = new RevitHelper();
					var uploaded = revitHelper.DatFilesUpload(uiApp.ActiveUIDocument.Document.PathName);
					log.UploadDownloadSuccessEntry("CentralLockButtonClass.CentralLockExpiryCheck  :   uploaded :   " + uploaded.ToString());
					TaskDialog.Show("Lock Central", "The Central Model lock expired.");
				}

			}
			catch (Exception exce)
			{
				LogManager.Instance.AddExceptionInLog(exce);
			}
		}

		/// <summary>
		/// Must be called on the instance that attached the handler (see Instance) for the detach
		/// to match. It replaces the shared Stopwatch with a new one and clears the statics.
		/// </summary>
		public void CleanUp()
		{
			try
			{
				_uiapp.Idling -= new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(CentralLockExpiryCheck);
				stopWatch = new Stopwatch();
				remember = false;
				_centralLockButtonClass = null;
				_uiapp = null;
			}
			catch (Exception exce)
			{
				LogManager.Instance.AddExceptionInLog(exce);
			}
		}
	}
}
