/*
 * Locates, loads and saves inspection templates as XML files in the folder given by
 * VdcProject.UserTextureLibraryPath. GetInspectionTemplates deserializes each .xml file in that
 * folder and skips files that fail. SaveTemplate renames a template to match its file name before
 * writing it. The report workbook path is built from the same folder.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace CaldaRel.InspectionTool.InspectionTemplates
{
    public static class InspectionTemplateHelper
    {
        public const string InspectionTemplateExtension = ".xml";
        public const string DefaultSheetName = "Findings";
        public const string ExportAnchor = "StartHere";
        private const string ReportTemplateName = "InspectionReportTemplate.xlsx";
        public const int DescriptionPropertyIndex = 2;
        public const int LastProtectedPropertyIndex = 3;

        /// <summary>
        /// Path to data folder
        /// </summary>
        public static string InspectionTemplatesDir
        {
            get { return VdcProject.UserTextureLibraryPath; }
        }

        public static string ReportTemplate
        {
            get { return Path.Combine(InspectionTemplatesDir, ReportTemplateName); }
        }

        public static InspectionTemplate[] GetInspectionTemplates()
        {
            var result = new List<InspectionTemplate>();
            var files = GetInspectionTemplateFiles();

            var serializer = new XmlSerializer(typeof(InspectionTemplate));
#pragma warning disable S2660 // Restrictions on incorrect type casts should be observed
            foreach (var file in files)
#pragma warning restore S2660 // Restrictions on incorrect type casts should be observed
            {
                // A file removed after the listing is skipped rather than thrown on.
                if (File.Exists(file))
                {
                    // Any read or parse failure is printed to the console and that file is
                    // skipped, so one bad template does not stop the others from loading.
                    try
                    {
                        using (var reader = new StreamReader(file))
                        {
                            result.Add((InspectionTemplate)serializer.Deserialize(reader));
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                }
            }
            return result.ToArray();
        }

        public static string[] GetInspectionTemplateFiles()
        {
            // A missing folder yields an empty array instead of an exception.
            if (!Directory.Exists(InspectionTemplatesDir))
            {
                return new string[0];
            }

            // Returns only top-level files with a .xml extension in any letter case, such as
            // A.XML.
            return Directory.GetFiles(InspectionTemplatesDir)
                .Where(path => Path.GetExtension(path).ToLower() == InspectionTemplateExtension).ToArray();
        }

        public static void SaveTemplate(InspectionTemplate template, string path)
        {
            // Overwrites the template's Name with the file name, changing the caller's object. For
            // example, a path ending in Pump.xml gives Pump.
            template.Name = Path.GetFileNameWithoutExtension(path);
            var serializer = new XmlSerializer(typeof(InspectionTemplate));
            // StreamWriter creates or overwrites the file, and the folder must already exist.
            using (var writer = new StreamWriter(path))
            {
                serializer.Serialize(writer, template);
            }
        }

    }

}
