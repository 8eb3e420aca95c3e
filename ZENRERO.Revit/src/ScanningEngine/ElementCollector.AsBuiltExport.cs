using System;
using System.Collections.Generic;
using ZENRERO.Revit;
using ZENRERO.Revit.Business;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Reporting.WinForms;
using System.Linq;
using static ZENRERO.Revit.API.Utils;
using Autodesk.Revit.DB;

#region Additional Namespaces
using PCSettings = ZENRERO.Revit.Properties.Settings;
using System.Xml;
using System.Text;
using ZENRERO.Revit.API.Models;
using Autodesk.Revit.DB.ExtensibleStorage;
using ZENRERO.Revit.Helpers;
using static ZENRERO.Revit.API.Utils.Adaptors;
using Autodesk.Revit.UI;
#endregion

namespace ZENRERO.Revit.ScanningEngine
{
    public partial class ElementCollector
    {
        #region XML Generation for As.Built
        /// <summary>
        /// Generates and saves the as built xml.
        /// </summary>
        public void SaveSolve_AsBuiltXML(Stream stream_out, ref Document doc, Configuration configuration)
        {
            // Every overload logs under the same method name, so the debug line does not show
            // which overload was called.
            Logger.LogDebug($"{nameof(ElementCollector)}.{nameof(SaveSolve_AsBuiltXML)}");

            // House name and code are read from the project, series is empty, source is
            // PCSettings.Default.QtySrc and version is "1.0.2"; the single configuration carries
            // the current _products and the options of the configuration passed in.
            CreateAsBuiltXML(ref doc, stream_out, getHouseNameFromProject(doc), getHouseCodeFromProject(doc), "",
                PCSettings.Default.QtySrc,
                        "1.0.2",
                        new List<asbuilthouseConfiguration>
                        {
                            createConfiguration(configuration.name, configuration.options)
                        }
            );

            // Only this overload runs PipelineExport, after CreateAsBuiltXML has returned; it
            // passes the same stream, the configuration and this collector under the label "As
            // Built".
            PipelineExport(ref doc, configuration, this, stream_out, "As Built");
        }

        /// <summary>
        /// Takes the house name and code from the caller instead of the project; series stays
        /// empty, source comes from QtySrc, version is "1.0.2", and PipelineExport is not called.
        /// </summary>
        public void SaveSolve_AsBuiltXML(Stream stream_out, ref Document doc, Configuration configuration, string houseName, string houseCode)
        {
            Logger.LogDebug($"{nameof(ElementCollector)}.{nameof(SaveSolve_AsBuiltXML)}");

            CreateAsBuiltXML(ref doc, stream_out, houseName, houseCode, "", 
                PCSettings.Default.QtySrc,
                        "1.0.2",
                    new List<asbuilthouseConfiguration>
                    {
                        createConfiguration(configuration.name, configuration.options)
                    }
            );
        }

        /// <summary>
        /// The caller also supplies series and source; only the version is still fixed at "1.0.2".
        /// </summary>
        public void SaveSolve_AsBuiltXML(Stream stream_out, ref Document doc, Configuration configuration, string houseName, string houseCode, string series, string source)
        {
            Logger.LogDebug($"{nameof(ElementCollector)}.{nameof(SaveSolve_AsBuiltXML)}");

            CreateAsBuiltXML(ref doc, stream_out, houseName, houseCode, series, source, "1.0.2",
                        new List<asbuilthouseConfiguration>
                        {
                            createConfiguration(configuration.name, configuration.options)
                        }
            );
        }

        /// <summary>
        /// Every header value comes from the caller, so nothing is read from the project or the
        /// settings.
        /// </summary>
        public void SaveSolve_AsBuiltXML(Stream stream_out, ref Document doc, Configuration configuration, string houseName, string houseCode, string series, string source, string version)
        {
            Logger.LogDebug($"{nameof(ElementCollector)}.{nameof(SaveSolve_AsBuiltXML)}");

            CreateAsBuiltXML(ref doc, stream_out, houseName, houseCode, series, source, version,
                        new List<asbuilthouseConfiguration>
                        {
                            createConfiguration(configuration.name, configuration.options)
                        }
            );
        }

        /// <summary>
        /// Create an object structure representing the as-built.
        /// </summary>
        /// <returns>As Built object.</returns>
        public asbuilthouse SaveSolve_AsBuiltVirtual(ref Document doc, string configurationName)
        {
            Logger.LogDebug($"{nameof(ElementCollector)}.{nameof(SaveSolve_AsBuiltVirtual)}");

            // Options come from the document's primary design options through
            // GetLotSpecificDesignOptions, and each code is wrapped in an OptionInformation with
            // only code set. If no option qualifies, that list holds the single code BASE.
            return CreateAsBuiltVirtual(ref doc, getHouseNameFromProject(doc), getHouseCodeFromProject(doc), "",
                PCSettings.Default.QtySrc,
                        "1.0.2",
                new List<asbuilthouseConfiguration>
                    {
                        createConfiguration(configurationName, GetLotSpecificDesignOptions(ref doc).Select(
                            item => new OptionInformation
                            {
                                code = item
                            }).ToList())
                    }
            );
        }

        /// <summary>
        /// Create an object structure representing the as-built.
        /// </summary>
        /// <returns>As Built object.</returns>
        public asbuilthouse SaveSolve_AsBuiltVirtual(ref Document doc, Configuration configuration)
        {
            Logger.LogDebug($"{nameof(ElementCollector)}.{nameof(SaveSolve_AsBuiltVirtual)}");

            // Uses the same header defaults as the first SaveSolve_AsBuiltXML overload, but the
            // result is returned in memory, and no settings are read and no file is written or
            // deleted.
            return CreateAsBuiltVirtual(ref doc, getHouseNameFromProject(doc), getHouseCodeFromProject(doc), "",
                PCSettings.Default.QtySrc,
                        "1.0.2",
                        new List<asbuilthouseConfiguration>
                        {
                            createConfiguration(configuration.name, configuration.options)
                        }
            );
        }

        /// <summary>
        /// Takes the house name and code from the caller; series is empty, source comes from QtySrc
        /// and version is "1.0.2".
        /// </summary>
        public asbuilthouse SaveSolve_AsBuiltVirtual(ref Document doc, Configuration configuration, string houseName, string houseCode)
        {
            Logger.LogDebug($"{nameof(ElementCollector)}.{nameof(SaveSolve_AsBuiltVirtual)}");

            return CreateAsBuiltVirtual(ref doc, houseName, houseCode, "",
                PCSettings.Default.QtySrc,
                        "1.0.2",
                        new List<asbuilthouseConfiguration>
                        {
                            createConfiguration(configuration.name, configuration.options)
                        }
            );
        }

        /// <summary>
        /// The caller supplies series and source; only the version stays fixed.
        /// </summary>
        public asbuilthouse SaveSolve_AsBuiltVirtual(ref Document doc, Configuration configuration, string houseName, string houseCode, string series, string source)
        {
            Logger.LogDebug($"{nameof(ElementCollector)}.{nameof(SaveSolve_AsBuiltVirtual)}");

            return CreateAsBuiltVirtual(ref doc, houseName, houseCode, series, source, "1.0.2",
                        new List<asbuilthouseConfiguration>
                        {
                            createConfiguration(configuration.name, configuration.options)
                        }
            );
        }
        /// <summary>
        /// All header values pass straight through to CreateAsBuiltVirtual.
        /// </summary>
        public asbuilthouse SaveSolve_AsBuiltVirtual(ref Document doc, Configuration configuration, string houseName, string houseCode, string series, string source, string version)
        {
            Logger.LogDebug($"{nameof(ElementCollector)}.{nameof(SaveSolve_AsBuiltVirtual)}");

            return CreateAsBuiltVirtual(ref doc, houseName, houseCode, series, source, version,
                        new List<asbuilthouseConfiguration>
                        {
                            createConfiguration(configuration.name, configuration.options)
                        }
            );
        }


        /// <summary>
        /// This allows objects to be properly passed into the as-built structure.
        /// </summary>
        internal asbuilthouseConfiguration createConfiguration(string configurationName, List<OptionInformation> options)
        {
            // Products are not a parameter: they are read from the _products field at call time
            // and run through convertProductTypes, while the passed options go through
            // convertOptionNames.
            Logger.LogDebug($"{nameof(ElementCollector)}.{nameof(createConfiguration)}");

            // Both converted sequences are materialized with ToArray, so products added to or
            // removed from _products after this call do not reach the configuration.
            return new asbuilthouseConfiguration
            {
                name = configurationName,
                products = convertProductTypes(_products).ToArray(),
                options = convertOptionNames(options).ToArray()
            };
        }


        /// <summary>
        /// Create the As-Built xml and save it.
        /// </summary>
        private void CreateAsBuiltXML(ref Document _doc, Stream stream_out, string houseName, string houseCode, string series, string source, string version, List<asbuilthouseConfiguration> configurations)
        {
            Logger.LogDebug($"{nameof(ElementCollector)}.{nameof(CreateAsBuiltXML)}");

            // Both formats start enabled, so a project with no stored file-type settings gets both
            // XML and Excel output.
            bool fileTypeXML = true;
            bool fileTypeExcel = true;

            // The project information element carries the stored file-type choices.
            FilteredElementCollector collector = new FilteredElementCollector(_doc);
            collector.OfCategory(BuiltInCategory.OST_ProjectInformation);
            // Takes the first project information element found in the document.
            Element theProjInfo = collector.ToList()[0];

            try
            {
                // Reads the entity for the file-generation schema; when the element has none,
                // IsValid is false and both switches keep their defaults.
                Entity entity = theProjInfo.GetEntity(MySchemas.FileGenerationTypesSchema());
                if (entity.IsValid())
                {
                    // Each sub-entity pairs a FileType name with an IsChecked flag. Only the names
                    // XML and Excel are recognised, other names fall through the empty else, and a
                    // later entry with the same name overrides an earlier one.
                    foreach (Entity entxFileTypes in entity.Get<IList<Entity>>("FileTypes"))
                    {
                        if (entxFileTypes.Get<string>(MySchemas.FileTypeSchema().GetField("FileType")) == "XML")
                        {
                            fileTypeXML = entxFileTypes.Get<bool>(MySchemas.FileTypeSchema().GetField("IsChecked"));
                        }
                        else if (entxFileTypes.Get<string>(MySchemas.FileTypeSchema().GetField("FileType")) == "Excel")
                        {
                            fileTypeExcel = entxFileTypes.Get<bool>(MySchemas.FileTypeSchema().GetField("IsChecked"));
                        }
                        else
                        {

                        }
                    }
                }

            }
            catch (Exception e)
            {
                // A failure while reading settings is only logged: any switch already read keeps
                // its stored value and the others stay true.
                Logger.LogWarning(e);
            }

            if (fileTypeXML)
            {
                try
                {
                    // Wraps the header values and the configurations in the root object that
                    // XmlSerializer writes.
                    var virtualHouse = new asbuilthouse
                    {
                        housecode = houseCode,
                        housename = houseName,
                        series = series,
                        source = source,
                        version = version,
                        configuration = configurations.ToArray()
                    };

                    // The using block disposes stream_out as soon as serialization ends, so the
                    // caller's stream is closed after this step.
                    using (stream_out)
                    {
                        // XmlSerializer writes asbuilthouse according to its public members and
                        // any serialization attributes on that type.
                        XmlSerializer serializer = new(typeof(asbuilthouse));
                        serializer.Serialize(stream_out, virtualHouse);
                    }
                }
                catch (Exception ex) { Logger.LogWarning(ex); }
            }
            else //if fileTypeXML
            {
                try
                {
                    // With XML switched off, the stream is treated as a FileStream: it is closed
                    // and its file deleted, so no empty XML file is left. Any error here is only
                    // logged.
                    FileStream stream_outFile = stream_out as FileStream;
                    stream_outFile.Close();
                    // The path is read after Close; closing does not clear FileStream.Name.
                    var fileToDelete = stream_outFile.Name.ToString();
                    FileInfo extFile = new FileInfo(fileToDelete);
                    extFile.Delete();
                }
                catch (Exception ex) { Logger.LogWarning(ex); }
            }

            // The Excel report goes to a separate .xls file next to the stream's file, not into
            // stream_out itself.
            if (fileTypeExcel)
            {
                try
                {
                    // A failure while rendering or writing the report is logged and does not
                    // affect the XML already written.
                    CreateAsBuiltXLS(ref _doc, stream_out);
                }
                catch (Exception ex) { Logger.LogWarning(ex); }
            }
            else
            {
                // With Excel switched off, a leftover .xls with the same base name beside the
                // output file is deleted. This branch has no try/catch, so an error here reaches
                // the caller.
                FileStream stream_outFile = stream_out as FileStream;
                var pathFileToDelete = stream_outFile.Name.ToString();
                FileInfo extFile = new FileInfo(pathFileToDelete);
                DirectoryInfo dirParent = new DirectoryInfo(extFile.DirectoryName);
                // For a stream on C:\out\house.xml, this builds C:\out\house.xls.
                string newPath = String.Concat(dirParent.FullName, "\\", Path.GetFileNameWithoutExtension(extFile.FullName), ".xls");
                FileInfo extFileToDelete = new FileInfo(newPath);
                if (extFileToDelete.Exists)
                    extFileToDelete.Delete();
            }
        }

        private void CreateAsBuiltXLS(ref Document _doc, Stream stream_out)
        {
            Logger.LogDebug($"{nameof(ElementCollector)}.{nameof(CreateAsBuiltXLS)}");

            // Binds the _products list as the data set named DataSet1; the embedded report
            // definition must use that name for its data source.
            ReportDataSource rds = new ReportDataSource { Name = "DataSet1", Value = _products };
            ReportViewer viwer = new ReportViewer();
            Warning[] warnings;
            string[] streamids;
            string mimeType = string.Empty;
            string encoding = string.Empty;
            string filenameExtension = string.Empty;

            // A LocalReport renders in process, without a report server.
            LocalReport report = new LocalReport();
            report.DataSources.Clear();
            report.DataSources.Add(rds);
            // The layout is loaded from a resource embedded in the assembly, so the .rdlc must be
            // built in under exactly this name.
            report.ReportEmbeddedResource = "ZENRERO.Revit.Reports.LotSpecific.rdlc";
            report.Refresh();
            // Renders the report to the Excel format in memory. The mime type, encoding,
            // extension, stream ids and warnings are returned but not used.
            byte[] bytes = report.Render("EXCEL", null, out mimeType, out encoding, out filenameExtension, out streamids, out warnings);
            // Only the stream's file name is used here, to place the report beside it with the
            // extension changed.
            FileStream stream_outFile = stream_out as FileStream;
            var fileToConvert = stream_outFile.Name.ToString();
            FileInfo extFile = new FileInfo(fileToConvert);
            DirectoryInfo dirParent = new DirectoryInfo(extFile.DirectoryName);
            // For example, C:\out\house.xml gives C:\out\house.xls;
            // Path.GetFileNameWithoutExtension drops only the last extension.
            string newPath = String.Concat(dirParent.FullName, "\\", Path.GetFileNameWithoutExtension(extFile.FullName), ".xls");
            // FileMode.Create overwrites any report left by an earlier run.
            using (FileStream fs = new FileStream(newPath, FileMode.Create))
            {
                fs.Write(bytes, 0, bytes.Length);
                fs.Close();
            }
        }

        /// <summary>
        /// Create an object representing an as-built once it is generated locally.
        /// </summary>
        private asbuilthouse CreateAsBuiltVirtual(ref Document _doc, string houseName, string houseCode, string series, string source, string version, List<asbuilthouseConfiguration> configurations)
        {
            Logger.LogDebug($"{nameof(ElementCollector)}.{nameof(CreateAsBuiltVirtual)}");

            // Builds the same root object as the XML branch of CreateAsBuiltXML, but returns it
            // without reading settings or touching any file.
            return new asbuilthouse
            {
                housecode = houseCode,
                housename = houseName,
                series = series,
                source = source,
                version = version,
                configuration = configurations.ToArray()
            };
        }
        #endregion

        #region Build our list of Design Options
        /// <summary>
        /// Returns the codes of the document's primary design options with duplicates removed and
        /// default skipped in any letter case, or the single code BASE when none remain.
        /// </summary>
        public List<string> GetLotSpecificDesignOptions(ref Document doc)
        {
            Logger.LogDebug($"{nameof(ElementCollector)}.{nameof(GetLotSpecificDesignOptions)}");

            List<string> options = new List<string>();

            //Collect design options
            ElementCategoryFilter DesignOptionFilter = new ElementCategoryFilter(BuiltInCategory.OST_DesignOptions);
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            // Collects design option instances, not types, from the whole document; the foreach
            // below casts each one to DesignOption.
            IList<Element> optionlist = collector.WherePasses(DesignOptionFilter).WhereElementIsNotElementType().ToElements();
            
            // optionAdded records whether any code was kept, which decides the BASE fallback.
            bool optionAdded = false;

            List<string> printOptions = new List<string> { };

            //add the primary design options to the result list
            foreach (Autodesk.Revit.DB.DesignOption opt in optionlist)
            {
                bool exit = false;
                // Only primary options count; secondary options in each set are ignored.
                if (opt.IsPrimary == true)
                {
                    // ProductXML.getOptionCodeBasic reduces the option name to a code, and all
                    // comparisons below use that code rather than the raw name.
                    string name = ProductXML.getOptionCodeBasic(opt.Name, true);

                    // ToLower makes this test skip Default, DEFAULT and any other casing.
                    if (name.ToLower() != "default")
                    {
                        if (printOptions.Count > 0)
                        {
                            // A linear scan over the codes already kept. A match sets exit but
                            // does not stop the loop, so primary options whose codes come out as
                            // A, A, B yield A, B.
                            for (int i = 0; i < printOptions.Count; ++i)
                            {
                                if (printOptions[i] == name)
                                {
                                    exit = true;
                                }
                            }
                        }
                        if (!exit)
                        {
                            options.Add(name);
                            // printOptions receives the same codes as options and serves only the
                            // duplicate check.
                            printOptions.Add(name);
                            optionAdded = true;
                        }
                    }
                }
            }

            //add base to the option list if no options were added
            if (!optionAdded)
            {
                // BASE is added only when no code was kept, so a document with no primary options,
                // or only default ones, yields exactly BASE.
                options.Add("BASE");
            }
            return options;
        }
        #endregion

        #region ProductsXML
        /// <summary>
        /// Generate project data file as xml and save it to directory.
        /// </summary>
        private bool _sendProductsToJobXML(string saveLocation, out string fileName, ref Document _doc)
        {
            Logger.LogDebug($"{nameof(ElementCollector)}.{nameof(_sendProductsToJobXML)}");
            // Writes a jobstart XML file under saveLocation only when _collectConditionedData is
            // set; otherwise it shows an error dialog and returns false. fileName starts empty so
            // it is defined on that early return.
            fileName = string.Empty;
            
            if (_collectConditionedData)
            {
                try
                {
                    //Construct File Path
                    var nowDate = DateTime.Now;
                    // The timestamp has the form yyyy-MM-dd--HH-mm-ss, with hyphens instead of
                    // colons so it can appear in a file name.
                    string branchDate = nowDate.ToString("yyyy'-'MM'-'dd");
                    branchDate = branchDate + "--" + nowDate.ToString("HH'-'mm'-'ss");

                    string fileFullPath = "";
                    string houseName = "";
                    string lotNum = "";
                    string jobCode = "";
                    string communityCode = "";

                    // Only the house name lookup is unguarded, so an exception from it reaches the
                    // outer catch and no file is written.
                    houseName = getHouseNameFromProject(_doc);

                    // Job and community codes fall back to empty strings when their lookups throw,
                    // and the file is still written.
                    try { jobCode = getJobCodeFromProject(_doc); }
                    catch (Exception e) { Logger.LogWarning(e); }

                    try { communityCode = getCommunityCodeFromProject(_doc); }
                    catch (Exception e) { Logger.LogWarning(e); }

                    //Create File Name
                    string filename = Helpers.Utils.Formatting.RemoveIllegalCharacters(jobCode).Replace("\"", "") + "_" + branchDate + ".xml";
                    // The name is the cleaned job code with double quotes removed, an underscore,
                    // the timestamp and .xml. Job code J100 gives J100_yyyy-MM-dd--HH-mm-ss.xml,
                    // and a failed job code lookup leaves a name that starts with the underscore.
                    fileFullPath = saveLocation + "\\" + filename;

                    //save the full path of the last file generated for uploads
                    _lastFileGenerated = fileFullPath;

                    //set the results so calling methods know what the file name is for uploads
                    fileName = filename;

                    // XmlTextWriter creates or overwrites the file at fileFullPath in UTF-8.
                    // _lastFileGenerated and fileName are already set at this point, so they hold
                    // this path even if writing fails below.
                    var xmlTextWriter = new XmlTextWriter(fileFullPath, Encoding.UTF8);
                    xmlTextWriter.WriteStartDocument();
                    xmlTextWriter.WriteStartElement("jobstart");
                    // Declares the default namespace on the jobstart root.
                    xmlTextWriter.WriteAttributeString("xmlns", "urn:Pipeline-JobStart.xsd");
                    var sVersion = "1.0.2";
                    xmlTextWriter.WriteAttributeString("version", sVersion);
                    var src = PCSettings.Default.QtySrc;
                    // The version is always "1.0.2" and the source is the QtySrc setting, the same
                    // defaults the as-built overloads use.
                    xmlTextWriter.WriteAttributeString("source", src);
                    xmlTextWriter.WriteElementString("jobcode", jobCode);
                    // housecode is written from lotNum, which stays empty in this method;
                    // communityname and lotcode below are empty as well.
                    xmlTextWriter.WriteElementString("housecode", lotNum);
                    xmlTextWriter.WriteElementString("housename", houseName);
                    xmlTextWriter.WriteElementString("communitycode", communityCode);
                    var sCommunityname = "";
                    xmlTextWriter.WriteElementString("communityname", sCommunityname);
                    var sLotcode = "";
                    xmlTextWriter.WriteElementString("lotcode", sLotcode);
                    // All data that we have from Revit should be treated as LOT-Specific.  Hard code this value to 1. 
                    var sEstimateType = "1";
                    xmlTextWriter.WriteElementString("estimatetype", sEstimateType);

                    #region Insert Options based on Design Options
                    // Applies the same primary-option rules as GetLotSpecificDesignOptions, but
                    // writes each kept code straight out as an option element with an empty
                    // description.
                    xmlTextWriter.WriteStartElement("options");
                    ElementCategoryFilter designoption_filter = new ElementCategoryFilter(BuiltInCategory.OST_DesignOptions);
                    FilteredElementCollector designoptions_collector = new FilteredElementCollector(_doc);
                    IList<Element> designoptionslist = designoptions_collector.WherePasses(designoption_filter).WhereElementIsNotElementType().ToElements();
                    bool optionAdded = false;
                    List<string> printOptions = new List<string>();
                    var optionValue = "";
                    var optionDescription = "";

                    foreach (Autodesk.Revit.DB.DesignOption opt in designoptionslist)
                    {
                        bool exit = false;
                        if (opt.IsPrimary == true)
                        {
                            var value = ProductXML.getOptionCodeBasic(opt.Name, true);

                            if (value.ToLower() != "default")
                            {
                                if (printOptions.Count > 0)
                                {
                                    for (int i = 0; i < printOptions.Count; ++i)
                                    {
                                        if (printOptions[i] == value)
                                        {
                                            exit = true;
                                        }
                                    }
                                }
                                if (!exit)
                                {
                                    xmlTextWriter.WriteStartElement("option");
                                    xmlTextWriter.WriteAttributeString("code", value);
                                    xmlTextWriter.WriteAttributeString("description", optionDescription);
                                    xmlTextWriter.WriteEndElement();
                                    printOptions.Add(value);
                                    optionAdded = true;
                                }
                            }
                        }
                    }

                    //We have not added any options, add "BASE"
                    if (!optionAdded)
                    {
                        // Writes the fallback option BASE when no primary option code was written.
                        xmlTextWriter.WriteStartElement("option");
                        optionValue = "BASE";
                        xmlTextWriter.WriteAttributeString("code", optionValue);
                        xmlTextWriter.WriteAttributeString("description", optionDescription);
                        xmlTextWriter.WriteEndElement();
                    }

                    // Closes options; customitems opens next and wraps the products element.
                    xmlTextWriter.WriteEndElement();
                    #endregion

                    xmlTextWriter.WriteStartElement("customitems");

                    #region Insert Products
                    xmlTextWriter.WriteStartElement("products");
                    // When _products is empty, an empty products element is still written.
                    if (_products.Count > 0)
                    {
                        // Products are copied to a separate list before sorting, so the order of
                        // _products itself is unchanged.
                        List<Product> productlist = new List<Product>();

                        foreach (var product in _products)
                        {
                            productlist.Add(product);
                        }

                        // Output is ordered by Name using string.CompareTo, which is
                        // culture-sensitive.
                        productlist.Sort((c1, c2) => c1.Name.CompareTo(c2.Name));

                        foreach (var product in productlist)
                        {
                            xmlTextWriter.WriteStartElement("product");
                            // Only the product name goes through CleanTextForXML. Description,
                            // quantity, unit and phase are written as they are, with XmlTextWriter
                            // escaping markup characters in element text.
                            var sName = Helpers.Utils.Formatting.CleanTextForXML(product.Name);
                            xmlTextWriter.WriteAttributeString("name", sName);
                            var sProductcode = "";
                            // product_code, product_waste and group_code are always written empty.
                            xmlTextWriter.WriteElementString("product_code", sProductcode);
                            var sProductdescription = product.Desc;
                            xmlTextWriter.WriteElementString("product_description", sProductdescription);
                            var sProductqnt = product.Quantity;
                            xmlTextWriter.WriteElementString("product_qnt", sProductqnt);
                            var sProductunit = product.Unit;
                            xmlTextWriter.WriteElementString("product_unit", sProductunit);
                            var sProductwaste = "";
                            xmlTextWriter.WriteElementString("product_waste", sProductwaste);
                            var sPhasecode = product.Phase;
                            xmlTextWriter.WriteElementString("phase_code", sPhasecode);
                            var sGroupcode = "";
                            xmlTextWriter.WriteElementString("group_code", sGroupcode);

                            string paraValue = "";
                            string paraName = "";
                            // A parameters block with one parameter is written only when the
                            // product has a parameter name; the name goes into the id attribute
                            // and the value into value.
                            if (!string.IsNullOrEmpty(product.ParameterName))
                            {
                                xmlTextWriter.WriteStartElement("parameters");
                                xmlTextWriter.WriteStartElement("parameter");
                                paraValue = Helpers.Utils.Formatting.CleanTextForXML(product.ParameterValue);
                                paraName = Helpers.Utils.Formatting.CleanTextForXML(product.ParameterName);
                                xmlTextWriter.WriteAttributeString("value", paraValue);
                                xmlTextWriter.WriteAttributeString("id", paraName);
                                xmlTextWriter.WriteEndElement();
                                xmlTextWriter.WriteEndElement();
                            }

                            // Closes the product element, whether or not a parameters block was
                            // written.
                            xmlTextWriter.WriteEndElement();
                        }
                    }
                    xmlTextWriter.WriteEndElement();
                    #endregion

                    // Closes customitems; the next end closes the jobstart root.
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteEndElement();
                    xmlTextWriter.WriteEndDocument();
                    // Close flushes and releases the file. true is returned only after the whole
                    // document has been written.
                    xmlTextWriter.Close();
                    return true;
                }
                catch (Exception e)
                {
                    // The error is logged with the method name and the user sees a generic dialog;
                    // the method then returns false.
                    Logger.LogError(nameof(_sendProductsToJobXML), e);
                    TaskDialog.Show("Error", "An unexpected error occurred. Please try again or contact support.");
                    return false;
                }
            }
            else
            {
                // Reached when _collectConditionedData is false; no file is created and fileName
                // stays empty.
                TaskDialog.Show("Error", "Materials are not set to be collected");
                return false;
            }
        }

        /// <summary>
        /// Writes the same jobstart document as _sendProductsToJobXML, but to stream_out, and
        /// honours the stored XML and Excel switches the way CreateAsBuiltXML does. Excel output is
        /// delegated to _sendProductsToJobXLSTextWriter. Unlike the file variant it shows no dialog
        /// and returns nothing.
        /// </summary>
        internal void _sendProductsToJobXMLTextWriter(Stream stream_out, ref Document _doc)
        {
            Logger.LogDebug($"{nameof(ElementCollector)}.{nameof(_sendProductsToJobXMLTextWriter)}");
            // Uses the same defaults and the same storage lookup as CreateAsBuiltXML: both formats
            // stay on unless the project's stored FileTypes entries switch them off.
            bool fileTypeXML = true;
            bool fileTypeExcel = true;

            FilteredElementCollector collector = new FilteredElementCollector(_doc);
            collector.OfCategory(BuiltInCategory.OST_ProjectInformation);
            // Takes the first project information element, which holds the stored switches.
            Element theProjInfo = collector.ToList()[0];

            try
            {
                Entity entity = theProjInfo.GetEntity(MySchemas.FileGenerationTypesSchema());
                if (entity.IsValid())
                {
                    foreach (Entity entxFileTypes in entity.Get<IList<Entity>>("FileTypes"))
                    {
                        if (entxFileTypes.Get<string>(MySchemas.FileTypeSchema().GetField("FileType")) == "XML")
                        {
                            fileTypeXML = entxFileTypes.Get<bool>(MySchemas.FileTypeSchema().GetField("IsChecked"));
                        }
                        else if (entxFileTypes.Get<string>(MySchemas.FileTypeSchema().GetField("FileType")) == "Excel")
                        {
                            fileTypeExcel = entxFileTypes.Get<bool>(MySchemas.FileTypeSchema().GetField("IsChecked"));
                        }
                        else
                        {

                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Only logged; any switches not yet read stay true.
                Logger.LogWarning(e);
            }

            if (fileTypeXML)
            {
                // With XML enabled but _collectConditionedData false, nothing is written to the
                // stream and no message is shown.
                if (_collectConditionedData)
                {
                    try
                    {
                        string houseName = "";
                        string lotNum = "";
                        string jobCode = "";
                        string communityCode = "";

                        // An exception from the house name lookup goes to the catch below, and
                        // nothing is written.
                        houseName = getHouseNameFromProject(_doc);

                        // Job and community codes fall back to empty strings when their lookups
                        // throw.
                        try { jobCode = getJobCodeFromProject(_doc); }
                        catch (Exception e) { Logger.LogWarning(e); }

                        try { communityCode = getCommunityCodeFromProject(_doc); }
                        catch (Exception e) { Logger.LogWarning(e); }

                        // Writes to the caller's stream instead of a path. The Close call at the
                        // end also closes stream_out, because XmlTextWriter closes its underlying
                        // stream.
                        var xmlTextWriter = new XmlTextWriter(stream_out, Encoding.UTF8);
                        xmlTextWriter.WriteStartDocument();
                        xmlTextWriter.WriteStartElement("jobstart");
                        xmlTextWriter.WriteAttributeString("xmlns", "urn:Pipeline-JobStart.xsd");
                        var sVersion = "1.0.2";
                        xmlTextWriter.WriteAttributeString("version", sVersion);
                        var src = PCSettings.Default.QtySrc;
                        xmlTextWriter.WriteAttributeString("source", src);
                        xmlTextWriter.WriteElementString("jobcode", jobCode);
                        // housecode, communityname and lotcode are written empty here, as in the
                        // file variant.
                        xmlTextWriter.WriteElementString("housecode", lotNum);
                        xmlTextWriter.WriteElementString("housename", houseName);
                        xmlTextWriter.WriteElementString("communitycode", communityCode);
                        var sCommunityname = "";
                        xmlTextWriter.WriteElementString("communityname", sCommunityname);
                        var sLotcode = "";
                        xmlTextWriter.WriteElementString("lotcode", sLotcode);
                        // All data that we have from Revit should be treated as LOT-Specific.  Hard code this value to 1. 
                        var sEstimateType = "1";
                        xmlTextWriter.WriteElementString("estimatetype", sEstimateType);

                        #region Insert Options based on Design Options
                        // Applies the same primary-option rules as GetLotSpecificDesignOptions:
                        // codes are de-duplicated, default in any casing is skipped, and BASE is
                        // written only when nothing else was.
                        xmlTextWriter.WriteStartElement("options");
                        ElementCategoryFilter designoption_filter = new ElementCategoryFilter(BuiltInCategory.OST_DesignOptions);
                        FilteredElementCollector designoptions_collector = new FilteredElementCollector(_doc);
                        IList<Element> designoptionslist = designoptions_collector.WherePasses(designoption_filter).WhereElementIsNotElementType().ToElements();
                        bool optionAdded = false;
                        List<string> printOptions = new List<string>();
                        var optionValue = "";
                        var optionDescription = "";

                        foreach (Autodesk.Revit.DB.DesignOption opt in designoptionslist)
                        {
                            bool exit = false;
                            if (opt.IsPrimary == true)
                            {
                                var value = ProductXML.getOptionCodeBasic(opt.Name, true);

                                if (value.ToLower() != "default")
                                {
                                    if (printOptions.Count > 0)
                                    {
                                        for (int i = 0; i < printOptions.Count; ++i)
                                        {
                                            if (printOptions[i] == value)
                                            {
                                                exit = true;
                                            }
                                        }
                                    }
                                    if (!exit)
                                    {
                                        xmlTextWriter.WriteStartElement("option");
                                        xmlTextWriter.WriteAttributeString("code", value);
                                        xmlTextWriter.WriteAttributeString("description", optionDescription);
                                        xmlTextWriter.WriteEndElement();
                                        printOptions.Add(value);
                                        optionAdded = true;
                                    }
                                }

                            }
                        }

                        //We have not added any options, add "BASE"
                        if (!optionAdded)
                        {
                            xmlTextWriter.WriteStartElement("option");
                            optionValue = "BASE";
                            xmlTextWriter.WriteAttributeString("code", optionValue);
                            xmlTextWriter.WriteAttributeString("description", optionDescription);
                            xmlTextWriter.WriteEndElement();
                        }

                        xmlTextWriter.WriteEndElement();
                        #endregion

                        xmlTextWriter.WriteStartElement("customitems");

                        #region Insert Products
                        // An empty products element is still written when there are no products.
                        xmlTextWriter.WriteStartElement("products");
                        if (_products.Count > 0)
                        {
                            List<Product> productlist = new List<Product>();

                            foreach (var product in _products)
                            {
                                productlist.Add(product);
                            }

                            // Sorts a copy of _products by Name, leaving the field's own order
                            // unchanged.
                            productlist.Sort((c1, c2) => c1.Name.CompareTo(c2.Name));

                            foreach (var product in productlist)
                            {
                                xmlTextWriter.WriteStartElement("product");
                                var sName = Helpers.Utils.Formatting.CleanTextForXML(product.Name);
                                xmlTextWriter.WriteAttributeString("name", sName);
                                var sProductcode = "";
                                xmlTextWriter.WriteElementString("product_code", sProductcode);
                                var sProductdescription = product.Desc;
                                xmlTextWriter.WriteElementString("product_description", sProductdescription);
                                var sProductqnt = product.Quantity;
                                xmlTextWriter.WriteElementString("product_qnt", sProductqnt);
                                var sProductunit = product.Unit;
                                xmlTextWriter.WriteElementString("product_unit", sProductunit);
                                var sProductwaste = "";
                                xmlTextWriter.WriteElementString("product_waste", sProductwaste);
                                var sPhasecode = product.Phase;
                                xmlTextWriter.WriteElementString("phase_code", sPhasecode);
                                var sGroupcode = "";
                                xmlTextWriter.WriteElementString("group_code", sGroupcode);

                                string paraValue = "";
                                string paraName = "";
                                // A single parameter is written only for products that have a
                                // parameter name.
                                if (!string.IsNullOrEmpty(product.ParameterName))
                                {
                                    xmlTextWriter.WriteStartElement("parameters");
                                    xmlTextWriter.WriteStartElement("parameter");
                                    paraValue = Helpers.Utils.Formatting.CleanTextForXML(product.ParameterValue);
                                    paraName = Helpers.Utils.Formatting.CleanTextForXML(product.ParameterName);
                                    xmlTextWriter.WriteAttributeString("value", paraValue);
                                    xmlTextWriter.WriteAttributeString("id", paraName);
                                    xmlTextWriter.WriteEndElement();
                                    xmlTextWriter.WriteEndElement();
                                }

                                xmlTextWriter.WriteEndElement();
                            }
                        }
                        xmlTextWriter.WriteEndElement();
                        #endregion

                        xmlTextWriter.WriteEndElement();

                        xmlTextWriter.WriteEndElement();
                        xmlTextWriter.WriteEndDocument();
                        // A failure anywhere in this block is only logged, and the stream may then
                        // hold a partial document.
                        xmlTextWriter.Close();
                    }
                    catch (Exception ex) { Logger.LogWarning(ex); }
                }
            }
            else //if fileTypeXML
            {
                try
                {
                    // With XML off, the stream is treated as a FileStream: it is closed and its
                    // file deleted, and any error is only logged.
                    FileStream stream_outFile = stream_out as FileStream;
                    stream_outFile.Close();
                    var fileToDelete = stream_outFile.Name.ToString();
                    FileInfo extFile = new FileInfo(fileToDelete);
                    extFile.Delete();
                }
                catch (Exception ex) { Logger.LogWarning(ex); }
            }

            if (fileTypeExcel)
            {
                // Only the document is passed here, not the stream, so
                // _sendProductsToJobXLSTextWriter decides where the Excel output goes.
                _sendProductsToJobXLSTextWriter(ref _doc);
            }
            else
            {
                // With Excel off, a leftover .xls with the same base name beside the stream's file
                // is removed, so C:\out\job.xml leads to C:\out\job.xls being deleted if it
                // exists. This branch has no try/catch, so a failure here reaches the caller.
                FileStream stream_outFile = stream_out as FileStream;
                var pathFileToDelete = stream_outFile.Name.ToString();
                FileInfo extFile = new FileInfo(pathFileToDelete);
                DirectoryInfo dirParent = new DirectoryInfo(extFile.DirectoryName);
                string newPath = String.Concat(dirParent.FullName, "\\", Path.GetFileNameWithoutExtension(extFile.FullName), ".xls");
                FileInfo extFileToDelete = new FileInfo(newPath);
                if (extFileToDelete.Exists)
                    extFileToDelete.Delete();
            }
        }
        #endregion
    }
}
