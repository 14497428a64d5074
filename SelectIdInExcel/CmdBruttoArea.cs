/*
 * Writes each wall's area into the shared "BelvezoArea" parameter, then adds to that value the
 * computed area of every opening and family instance hosted by a "Basic Wall". All of this happens
 * inside one manual transaction. Execute calls CalculateBelvezoArea, which runs two passes. The
 * first pass resets the parameter to the wall's own "Area" value, wherever it can be set. The
 * second pass then sums into it: openings go to HandleOpening, and hosted family instances get
 * their own area set before it is added to the host. Instances whose computed area is zero are
 * listed in a dialog shown before the commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Exceptions;

namespace SelectIdInExcel
{
    [Autodesk.Revit.Attributes.TransactionAttribute(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class CmdBruttoArea : IExternalCommand
    {
        /// <summary>
        /// Name of the shared parameter that is created here and used both as the per-instance area
        /// and as the wall total.
        /// </summary>
        private const string paraName = "BelvezoArea";

        /// <summary>
        /// Returns Succeeded whatever number of elements were updated.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            CalculateBelvezoArea(commandData.Application);
            return Result.Succeeded;
        }

        public static void CalculateBelvezoArea(UIApplication app) {

            LogCrap.LogFront.Log.Information("Calculate brutto area!");
            Document doc = app.ActiveUIDocument.Document;
            // The parameter binding and every later Set call change the document, so the
            // transaction must be started before AddSharedParameter.
            Transaction trans = new Transaction(doc, "Add belvezo parameter");
            trans.Start();
            ParameterHandler.AddSharedParameter(
                doc,
                paraName,
                paraName,
                ParameterType.Area,
                BuiltInParameterGroup.PG_DATA);
            
            // The collector is not limited to instances, so wall types in the category also pass
            // through this loop. They are not Wall, so they skip the stacked check and are added
            // to wallIds.
            FilteredElementCollector col = new FilteredElementCollector(doc);
            col.OfCategory(BuiltInCategory.OST_Walls);
            List<Element> walls = col.ToList();

            ICollection<ElementId> wallIds = new List<ElementId>();

            foreach (Element elem in walls)
            {
                Wall w = elem as Wall;
                if (w != null)
                {
                    // Stacked walls and their member walls get no value and are not counted.
                    if (w.IsStackedWallMember || (w.WallType.Kind == WallKind.Stacked))
                    {
                        continue;
                      
                    }
                }

                // Copies "Area" (internal units, logged as square feet) into BelvezoArea. This
                // resets the wall's total to its bare area before the second pass adds hosted
                // areas onto it.
                Parameter para = elem.LookupParameter("Area");
                Parameter belvezoPara = elem.LookupParameter(paraName);
                if (para != null && belvezoPara != null)
                {
                    // A read-only target is skipped and the element is left out of wallIds.
                    if (belvezoPara.IsReadOnly)
                    {
                        continue;
                    }
                    double sqF = para.AsDouble();
                    belvezoPara.Set(sqF);
                    LogCrap.LogFront.Log.Information(String.Format("elm input area sqF:{0}",sqF));
                }
                // Every non-stacked element that gets this far is recorded, even when it lacks one
                // of the two parameters; the list is only used for the count logged below.
                wallIds.Add(elem.Id);

            }
            LogCrap.LogFront.Log.Information(String.Format("# wall cat stuff found:{0}", wallIds.Count()));

            // The second pass spans every non-type element in the document, not only walls.
            List<Element> instances = new FilteredElementCollector(doc)
                                          .WhereElementIsNotElementType().ToList();

            LogCrap.LogFront.Log.Information(String.Format("# wall instances found:{0}", instances.Count()));


            int count = 0;
            // This header literal is compared again before the dialog to tell whether any element
            // was appended.
            string notFound = "Following elements can't be calculated... \r\n";

            foreach (Element e in instances)
            {

                // Openings are handled separately and never take the family-instance path.
                Opening opening = e as Opening;
                if (opening != null)
                {
                    HandleOpening(opening, doc);

                    continue;
                }

                FamilyInstance famInstance = e as FamilyInstance;
                if (famInstance == null)
                {
                    continue;
                }
                Element host = famInstance.Host;
                if (host == null)
                {
                    continue;
                }
                // Only hosts whose "Family" display string is exactly "Basic Wall" are used; any
                // other host is skipped.
                Parameter hostParametel = host.LookupParameter("Family");
                if (hostParametel == null)
                {
                    continue;
                }
                if (hostParametel.AsValueString() != "Basic Wall")
                {
                    continue;
                }
                // Counts every instance hosted by a Basic Wall, including those that later lack
                // the parameter or geometry.
                count++;

                // If the instance has no BelvezoArea, it contributes nothing to the host's total.
                Parameter subPara = e.LookupParameter(paraName);
                Parameter hostPara = host.LookupParameter(paraName);
                if (subPara == null)
                {
                    continue;
                }


                // Fine detail and non-visible objects are requested, so the geometry passed to
                // CalcArea includes invisible parts.
                Options op = new Options { DetailLevel = ViewDetailLevel.Fine, IncludeNonVisibleObjects=true};
                GeometryElement geo = e.get_Geometry(op);
                if (geo == null)
                {
                    continue;
                }

                double val = CalculateArea.WindowArea.CalcArea(geo ,doc);
                LogCrap.LogFront.Log.Information(String.Format("calcArea, sqF:{0}", val));
                // A zero area leaves the instance's parameter unchanged and appends "id: Family
                // and Type" to the report. The zero is still added to the host below.
                if (val != 0)
                {
                    subPara.Set(val);
                }
                else {
                    Parameter eName = e.LookupParameter("Family and Type");
                    notFound = notFound + e.Id.ToString() + ": ";
                    if (eName != null)
                    {
                        notFound = notFound + eName.AsValueString();
                    }
                    notFound = notFound + "\r\n";
                    LogCrap.LogFront.Log.Warning("No area found for " + (eName != null ? eName.AsValueString() : "") + " " + e.Id.ToString());
                }
                // The instance area is added to the host's current total. For example, a wall
                // reset to 200 sq ft with a 15 sq ft window ends at 215.
                if (hostPara != null)
                {
                    if (hostPara.IsReadOnly)
                    {
                        continue;
                    }
                    double brutto = hostPara.AsDouble();
                    LogCrap.LogFront.Log.Information(String.Format("adding sqF:{0} to brutto:{1}", val,brutto));
                    brutto = brutto + val;
                    hostPara.Set(brutto);
                }
            }
            LogCrap.LogFront.Log.Information(String.Format("Wall count:{0}", count));

            // TaskDialog.Show is modal, so the commit waits until the user closes the report.
            if (notFound != "Following elements can't be calculated... \r\n") {
                TaskDialog.Show("Elements can't be calculated", notFound);
            }

            trans.Commit();
            LogCrap.LogFront.Log.Information("Calculate brutto area is done!");
        }

        /// <summary>
        /// Adds an opening's computed area to its Basic Wall host's BelvezoArea. Unlike family
        /// instances, the opening itself gets no value, and a zero area is neither reported nor
        /// skipped.
        /// </summary>
        private static void HandleOpening(Opening opening, Document doc) {

            LogCrap.LogFront.Log.Information("Found an Opening");
            Element host = opening.Host;
            if (host == null) {
                return;
            }
            // A missing "Family" parameter yields null through the null-conditional, which is not
            // "Basic Wall", so the method returns.
            if (host.LookupParameter("Family")?.AsValueString() != "Basic Wall")
            {
                return;
            }
            Parameter brutto = host.LookupParameter(paraName);
            Options op = new Options
            {
                DetailLevel = ViewDetailLevel.Fine,
                IncludeNonVisibleObjects = true
            };
            GeometryElement geo = opening.get_Geometry(op);
            if (geo == null)
            {
                return;
            }

            double val = CalculateArea.WindowArea.CalcArea(geo, doc);

            if (brutto != null && !brutto.IsReadOnly)
            {
                double tot = brutto.AsDouble();
                LogCrap.LogFront.Log.Information(String.Format("opening, adding {0} to brutto {1}", val, tot));

                brutto.Set(tot + val);
            }
        }
    }
}
