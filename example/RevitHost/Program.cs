// The start: does the host's part and no more. RevitHost.exe MODEL COMMAND
//   1. reads RevitPlugin.addin in the add-in folder, loads the add-in and calls each registered
//      application's OnStartup (a failure is reported and the host goes on);
//   2. opens MODEL (raising DocumentOpening/DocumentOpened);
//   3. runs the command class COMMAND as its ribbon button would (availability class, Execute)
//      and prints the Result and message;
//   4. saves MODEL when the command succeeded, closes the documents (DocumentClosing/Closed)
//      and calls each application's OnShutdown.
// The add-in folder is $REVITHOST_ADDIN_DIR, else 002_RevitPlugin/bin/Debug/net48 of this repo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    internal static class Program
    {
        /// <summary>
        /// Returns 2 for a wrong argument count, and 1 when the model cannot be opened or the
        /// command ends other than Succeeded. It returns 0 only when the command returns Succeeded,
        /// so a save or close that fails afterwards is printed but does not change the exit code.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: RevitHost.exe MODEL COMMAND   (e.g. model.json RevitPlugin.Program)");
                return 2;
            }
            // The fallback climbs five folders up from the host's own base directory, so it finds
            // the add-in only when the host runs from its build output inside this repository;
            // GetFullPath then resolves the ".." parts.
            string addinDir = Environment.GetEnvironmentVariable("REVITHOST_ADDIN_DIR")
                ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "002_RevitPlugin", "bin", "Debug", "net48");
            addinDir = Path.GetFullPath(addinDir);
            // The add-in's dependencies do not sit beside the host. This handler must be
            // registered before the add-in loads so that any assembly the runtime cannot find is
            // taken from the add-in folder by its simple name; returning null leaves the failure
            // to the runtime.
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string file = Path.Combine(addinDir, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };

            var application = new Application();
            var uiApplication = new UIApplication(application);

            // 1. the add-ins' applications
            var started = new List<(IExternalApplication app, UIControlledApplication ui)>();
            // Holds the last assembly that LoadFrom returned in the loop, even if creating its
            // application failed afterwards; step 3 looks up the command type only in this
            // assembly.
            Assembly addin = null;
            foreach (XElement entry in XDocument.Load(Path.Combine(addinDir, "RevitPlugin.addin")).Root.Elements("AddIn")
                         .Where(a => (string)a.Attribute("Type") == "Application"))
            {
                string className = (string)entry.Element("FullClassName");
                var ui = new UIControlledApplication(new ControlledApplication(application), new AddInId(Guid.Parse((string)entry.Element("AddInId"))));
                try
                {
                    addin = Assembly.LoadFrom(Path.Combine(addinDir, (string)entry.Element("Assembly")));
                    var app = (IExternalApplication)Activator.CreateInstance(addin.GetType(className, true));
                    Result result = app.OnStartup(ui);
                    Console.WriteLine($"{className}.OnStartup: {result}");
                    // Only applications whose OnStartup returned, whatever its Result, are kept,
                    // so only these get OnShutdown; their UIControlledApplication is also kept
                    // because step 3 searches its ribbon panels.
                    started.Add((app, ui));
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"{className}: could not start: {Reason(ex)}");
                }
            }

            // 2. the model
            Document document;
            try
            {
                document = uiApplication.OpenAndActivateDocument(args[0]).Document;
                Console.WriteLine($"Opened {document.PathName}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Could not open {args[0]}: {Reason(ex)}");
                // Applications that already started are still shut down before the host exits with
                // 1.
                Shutdown(started);
                return 1;
            }

            // 3. the command, as its ribbon button runs it
            Result commandResult = Result.Failed;
            string message = "";
            try
            {
                // The add-in is null when the .addin file has no Application entry or none of its
                // assemblies loaded.
                if (addin == null) throw new InvalidOperationException("the add-in assembly was not loaded");
                Type commandType = addin.GetType(args[1], true);
                // Searches the panels of every started application for a push button bound to this
                // command class; Distinct drops a panel reached through more than one application.
                // The first such button with an availability class decides, and without one the
                // command runs unconditionally.
                string availability = started.SelectMany(s => s.ui.AllRibbonPanels).Distinct().SelectMany(p => p.PushButtons)
                    .FirstOrDefault(b => b.ClassName == args[1] && !string.IsNullOrEmpty(b.AvailabilityClassName))?.AvailabilityClassName;
                // Behaves as the button would: an availability class that answers false gives
                // Cancelled and Execute is never called. An empty CategorySet is passed as the
                // categories.
                if (availability != null && !((IExternalCommandAvailability)Activator.CreateInstance(addin.GetType(availability, true)))
                        .IsCommandAvailable(uiApplication, new CategorySet()))
                {
                    Console.WriteLine($"{args[1]} is not available now ({availability}).");
                    commandResult = Result.Cancelled;
                }
                else
                {
                    var command = (IExternalCommand)Activator.CreateInstance(commandType);
                    commandResult = command.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet());
                }
            }
            catch (Exception ex)
            {
                // commandResult keeps its initial Failed here, and the unwrapped reason replaces
                // any message the command set.
                message = Reason(ex);
            }
            Console.WriteLine($"{args[1]}: {commandResult}" + (string.IsNullOrEmpty(message) ? "" : $" ({message})"));

            // 4. save, close, shut down
            try
            {
                if (commandResult == Result.Succeeded && document.IsValidObject)
                {
                    document.Save();
                    Console.WriteLine($"Saved {document.PathName}");
                }
                // Closes every open document, not only MODEL, without saving. Reverse buffers the
                // whole sequence first, so closing documents does not disturb the walk. A throw
                // here skips the remaining closes, but Shutdown below still runs.
                foreach (Document open in application.Documents.Cast<Document>().Reverse())
                    open.Close(false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Could not save or close the model: {Reason(ex)}");
            }
            Shutdown(started);
            return commandResult == Result.Succeeded ? 0 : 1;
        }

        private static void Shutdown(List<(IExternalApplication app, UIControlledApplication ui)> started)
        {
            // Applications are shut down in start order. Each call has its own try, so one failing
            // OnShutdown does not stop the others.
            foreach (var (app, ui) in started)
            {
                try
                {
                    Console.WriteLine($"{app.GetType().FullName}.OnShutdown: {app.OnShutdown(ui)}");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"{app.GetType().FullName}.OnShutdown failed: {Reason(ex)}");
                }
            }
        }

        /// <summary>
        /// Strips the wrappers that reflection and static constructors add, including nested ones.
        /// For example, a TargetInvocationException around a TypeInitializationException around an
        /// IOException prints as "IOException: " followed by the IOException's message.
        /// </summary>
        private static string Reason(Exception ex)
        {
            while ((ex is TargetInvocationException || ex is TypeInitializationException) && ex.InnerException != null) ex = ex.InnerException;
            return ex.GetType().Name + ": " + ex.Message;
        }
    }
}
