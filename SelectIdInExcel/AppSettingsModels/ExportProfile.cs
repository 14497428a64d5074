/*
 * Plain data classes for a saved export profile: a name, a Guid ID and a template path, plus a
 * list of parameter entries, each holding a name and two flags.
 */
using System;
using System.Collections.Generic;

namespace SelectIdInExcel.AppSettingsModels
{
    public class ExportProfile
    {
        public ExportProfile() {}
        public string Name { get; set; }
        public Guid ID { get; set; }
        public string TemplatePath { get; set; }
        public List<Parameter> Parameters { get; set; }
    }

    public class Parameter {

        public Parameter() { }

        public string ParameterName { get; set; }
        public bool BIP { get; set; }
        public bool Instance { get; set; }

    }
}
