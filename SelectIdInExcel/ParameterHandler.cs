/*
 * Works on the Revit API in a fixed order. It makes sure a shared parameter file exists, finds or
 * creates the group and the definition, and then binds the definition to the document unless it is
 * already bound.
 */
using System;
using System.IO;
using Autodesk.Revit.DB;

namespace SelectIdInExcel
{
    public static class ParameterHandler
    {
        /// <summary>
        /// Makes the shared parameter exist in the application's shared parameter file (a file
        /// under the user's folder is created when none is set) and binds it as an instance
        /// parameter to walls, doors and windows; does nothing when it is bound already.
        /// </summary>
        public static void AddSharedParameter(Document doc, string parameterName, string groupName, ParameterType parameterType, BuiltInParameterGroup parameterGroup)
        {
            var app = doc.Application;
            // Also covers a set path whose file no longer exists; the add-in's own file replaces
            // it.
            if (string.IsNullOrEmpty(app.SharedParametersFilename) || !File.Exists(app.SharedParametersFilename))
            {
                var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BelvezoQTO");
                Directory.CreateDirectory(dir);
                var fileName = Path.Combine(dir, "SharedParameters.txt");
                // The empty file is written only when absent, so definitions added on earlier runs
                // are kept.
                if (!File.Exists(fileName)) File.WriteAllText(fileName, "");
                app.SharedParametersFilename = fileName;
            }
            LogCrap.LogFront.Log.Information("shared parameter file: " + app.SharedParametersFilename);

            DefinitionFile defFile = app.OpenSharedParameterFile();
            // get_Item returns null for a missing name, so ?? creates the group, and below the
            // definition, only the first time. Later calls reuse them.
            DefinitionGroup defGroup = defFile.Groups.get_Item(groupName) ?? defFile.Groups.Create(groupName);
            Definition definition = defGroup.Definitions.get_Item(parameterName)
                ?? defGroup.Definitions.Create(new ExternalDefinitionCreationOptions(parameterName, parameterType));

            // Contains checks the document's bindings, not the file. A parameter already in the
            // file is therefore still bound in each new document.
            if (doc.ParameterBindings.Contains(definition))
            {
                LogCrap.LogFront.Log.Information(parameterName + " is bound already.");
                return;
            }

            CategorySet categories = app.Create.NewCategorySet();
            categories.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_Walls));
            categories.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_Doors));
            categories.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_Windows));
            // Changing the document needs an open Revit transaction from the caller. Insert's bool
            // result is only logged: false leaves the parameter unbound without an exception.
            var bound = doc.ParameterBindings.Insert(definition, app.Create.NewInstanceBinding(categories), parameterGroup);
            LogCrap.LogFront.Log.Information($"bound {parameterName}: {bound}");
        }
    }
}
