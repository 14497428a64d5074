/*
 * Holds the add-in's export choices as public fields that callers read and assign directly, with
 * no checks. The constructor sets only the five flags, and the five lists stay null until
 * something assigns them, so any reader must check for null or fill them first.
 */
using System;
using System.Collections.Generic;
using SelectIdInExcel.AppSettingsModels;

namespace SelectIdInExcel
{
    /// <summary>
    /// Class used to store initial Settings and save/read from the SelectIdInExcel.ini file
    /// </summary>
    class SettingsInfo
    {
        /// <summary>
        /// List of checked and unchkeced Type Parameteres
        /// </summary>
        public List<KeyValuePair<string, string>> TypeParameters;

        /// <summary>
        /// List of checked and unchkeced Instance Parameteres
        /// </summary>
        public List<KeyValuePair<string, string>> InstanceParameters;

        /// <summary>
        /// Two Compared Type Parameters 
        /// </summary>
        public List<string> Type2Parameters;

        /// <summary>
        /// Two Compared Instance Parameters
        /// </summary>
        public List<string> Instance2Parameters;

        /// <summary>
        /// List of ExportProfile that store selected Parameters for a specific profile
        /// </summary>
        public List<ExportProfile> ExportToExcelProfiles;

        /// <summary>
        /// ID True or False
        /// </summary>
        public bool ID;

        /// <summary>
        /// Name True or False
        /// </summary>
        public bool Name;

        /// <summary>
        /// Family Name True or False
        /// </summary>
        public bool FamilyName;

        /// <summary>
        /// Type Name True or False
        /// </summary>
        public bool TypeName;

        /// <summary>
        /// Show if an error occurs True or False
        /// </summary>
        public bool ShowErrorBox;

        /// <summary>
        /// Indicate if the .ini settings file is afterV1_0_7Settings
        /// </summary>
        public bool afterV1_0_7Settings;

        /// <summary>
        /// Set default settings for ID, Name, FamilyName, TypeName and ShowErrorBox
        /// </summary>
        public SettingsInfo()
        {
            // Of the four basic columns, only the identifier starts selected, so a new instance
            // begins with one column chosen.
            ID = true;
            Name = false;
            FamilyName = false;
            TypeName = false;
            // Error dialogs start enabled, while afterV1_0_7Settings is not set here and keeps the
            // bool default of false.
            ShowErrorBox = true;
        }
    }
}
