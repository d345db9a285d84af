/*
 * Static helpers that each create a single straight pipe in a Revit document at fixed coordinates.
 * The first overload takes the system type and level from the caller, uses the first pipe type in
 * the document, and leaves the transaction to the caller. The second looks up a domestic hot or
 * cold water system type and the active view's level itself. It returns null whenever one of these
 * is missing and wraps the creation in its own transaction.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RevitPlugin.Service
{
    [Transaction(TransactionMode.Manual)]
    public class CreatePipeService
    {
        void Module_Startup(object sender, EventArgs e)
        {
        }

        void Module_Shutdown(object sender, EventArgs e)
        {
        }

        public static Pipe CreatePipe(Document document, ElementId systemTypeId, ElementId levelId)
        {

            // The as-cast yields null when the active view is not a plan, and the level is then
            // null; it is not used below.
            ViewPlan activeView = document.ActiveView as ViewPlan;
            Level level = activeView?.GenLevel;

            FilteredElementCollector collector
              = new FilteredElementCollector(document);
            collector.OfClass(typeof(PipingSystemType));
            ElementId systemTypeIdentifier = collector.FirstElementId();

            FilteredElementCollector pipeTypeCollector
              = new FilteredElementCollector(document);
            pipeTypeCollector.OfClass(typeof(PipeType));

            // FirstElement returns whichever pipe type the collector yields first. It gives null
            // when the document has none, and then no pipe is made.
            PipeType pipeType
              = pipeTypeCollector.FirstElement() as PipeType;

            Pipe pipe = null;
            if (null != pipeType)
            {
                // Coordinates are in Revit internal units (feet). The pipe runs from X = 100 to X
                // = 1000 and rises 1000 along Z.
                XYZ startPoint = new XYZ(0 + 100, 0, 0);
                XYZ endPoint = new XYZ(0 + 1000, 0, 0 + 1000);

                // This overload opens no transaction, so one must already be started by the
                // caller.
                pipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(document, systemTypeId, pipeType.Id, levelId, startPoint, endPoint);
            }

            return pipe;

        }

        public static Pipe CreatePipe(Document document, MEPSystemClassification eMEPSystemClassification)
        {
            // Any classification other than domestic hot or cold water gives null without touching
            // the document.
            if (eMEPSystemClassification != MEPSystemClassification.DomesticHotWater
               && eMEPSystemClassification != MEPSystemClassification.DomesticColdWater)
            {
                return null;
            }

            List<PipingSystemType> pipingSystemTypeCollector
                        = new FilteredElementCollector(document)
                        .OfClass(typeof(PipingSystemType)).OfType<PipingSystemType>().ToList();

            // The system type is chosen by classification, so the first domestic hot water type
            // found is used even if several exist.
            PipingSystemType pipingSystemType = pipingSystemTypeCollector.FirstOrDefault(st => st.SystemClassification == eMEPSystemClassification);
            if (pipingSystemType == null)
            {
                string s = "Could not found " + eMEPSystemClassification.ToString() + " System Type";
                return null;
            }

            List<PipeType> pipeTypeCollector = new FilteredElementCollector(document)
                            .OfClass(typeof(PipeType)).OfType<PipeType>().ToList();

            PipeType pipeType
              = pipeTypeCollector.FirstOrDefault();



            if (pipeType == null)
            {
                return null;
            }

            // GenLevel is null for views that have no associated level, such as 3D views, and the
            // method then returns null.
            Level level = document.ActiveView.GenLevel;
            if (level == null)
            {
                return null;
            }

            // The pipe runs 100 feet along the X axis from the origin.
            var startPoint = new XYZ(0, 0, 0);
            var endPoint = new XYZ(0 + 100, 0, 0);

            // A transaction is started here, so this overload cannot be called while another
            // transaction is open on the document.
            using (var t = new Autodesk.Revit.DB.Transaction(document))
            {
                t.Start("Create pipe using Pipe.Create");
                Pipe pipe = Pipe.Create(document, pipingSystemType.Id, pipeType.Id, level.Id, startPoint, endPoint);
                t.Commit();
                return pipe;
            }

        }
    }
}
