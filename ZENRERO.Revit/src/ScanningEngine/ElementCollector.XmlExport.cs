/*
 * Writes the collector's gathered products out as XML quantity documents for the open Revit
 * project, and turns a linked chain of element conditions into products. The product list
 * `_products` must be filled before any export, and each writer runs only while
 * `_collectConditionedData` is set. The internal wrappers check the target folder and then hand
 * off to private writers. Each of those writers names a timestamped file after the project's house
 * name, records its path in `_lastFileGenerated`, and writes the products grouped by option name.
 * The three base writers overwrite every shared product's option group and name with "BASE", so
 * later exports from the same collector see those values. The stream writer first reads
 * per-project file-type choices from extensible storage.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using ZENRERO.Revit.API.Models;
using ZENRERO.Revit.Business;
using static ZENRERO.Revit.Helpers.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Point = System.Drawing.Point;
using System.Windows;
using ZENRERO.Revit.Helpers;
namespace ZENRERO.Revit.ScanningEngine
{
    public partial class ElementCollector
    {
        /// <summary>
        /// Walks the linked chain of element/material conditions from its head through each `link`
        /// until it reaches null, and adds one new product per node to `_products`. The new
        /// product's `UniqueId` is the element id's string form. A null head adds nothing. Every
        /// node adds exactly one product whether or not it has a material, so a chain of three
        /// nodes adds three products, with duplicates kept if two nodes share an element. Only
        /// `UniqueId` is set here.
        /// </summary>
        private void GetElementsOnPassedConditionals(string categoryName, ref Document _doc, LL_ElementMaterialCondition elemsAndConditions)
        {
            Logger.LogDebug("ElementCollector.GetElementsOnPassedConditionals");
            LL_ElementMaterialCondition cond;
            // The loop variable starts at the passed head and steps through `link`, so the chain
            // must end in null or the loop never finishes.
            for (cond = elemsAndConditions; cond != null; cond = cond.link)
            {
                string elemCategory = cond.Element.Category.Name;

                // Both branches produce the same product, so a node's material does not change
                // what is recorded here.
                if (cond.material == null)
                {
                    ZENRERO.Revit.Business.Product p = new Business.Product();
                    // The id is stored as the element id's string form, and the XML writers later
                    // copy it into `product_sourceid` or `element_IDs`.
                    p.UniqueId = cond.Element.Id.ToString();
                    _products.Add(p);
                }
                else
                {
                    ZENRERO.Revit.Business.Product p = new Business.Product();
                    p.UniqueId = cond.Element.Id.ToString();
                    _products.Add(p);
                }

            }
        }


        /// <summary>
        /// Entry point for the option-grouped "plusminus" export. An empty or null folder returns
        /// false with an empty file name and shows no dialog. Otherwise the result and the file
        /// name (the bare name, without the folder) come from `_sendProductsToXML`.
        /// </summary>
        internal bool ToXML(string saveLocation, string mainModelKeyword, out string fileName, ref Document _doc)
        {
            Logger.LogDebug("ElementCollector.ToXML");
            // The folder is checked only for null or empty, not for existence. A missing folder
            // surfaces later as a writer exception, which the private method catches and reports.
            if (String.IsNullOrEmpty(saveLocation))
            {
                fileName = ("");
                return false;
            }
            else
                return _sendProductsToXML(saveLocation, mainModelKeyword, out fileName, ref _doc);
        }



        /// <summary>
        /// Job export wrapper. The file name is cleared before the check, so callers get "" on both
        /// the early false return and any path where the job writer leaves it unchanged. A null or
        /// empty folder returns false without calling the writer.
        /// </summary>
        internal bool JobToXML(string saveLocation, out string fileName, ref Document _doc)
        {
            Logger.LogDebug("ElementCollector.JobToXML");
            // The out parameter must be assigned before every return, and assigning it up front
            // covers the early exit.
            fileName = "";
            if (String.IsNullOrEmpty(saveLocation))
            {
                return false;
            }
            else
                return _sendProductsToJobXML(saveLocation, out fileName, ref _doc);
        }

        /// <summary>
        /// Base export wrapper, with the same empty-folder rule as `ToXML`. A valid folder
        /// delegates to `_sendProductsToBaseXML`, which relabels every product as "BASE" before
        /// writing.
        /// </summary>
        internal bool BaseToXML(string saveLocation, string mainModelKeyword, out string fileName, ref Document _doc)
        {
            Logger.LogDebug("ElementCollector.BaseToXML");
            if (String.IsNullOrEmpty(saveLocation))
            {
                fileName = ("");
                return false;
            }
            else
                return _sendProductsToBaseXML(saveLocation, mainModelKeyword, out fileName, ref _doc);
        }

        /// <summary>
        /// LotSpec base export wrapper. It returns false with an empty file name for a null or
        /// empty folder; otherwise it returns the result of `_sendProductsToLSBaseXML`, which
        /// writes an "as-builthouse" document rather than "plusminus".
        /// </summary>
        internal bool LSBaseToXML(string saveLocation, string mainModelKeyword, out string fileName, ref Document _doc)
        {
            Logger.LogDebug("ElementCollector.LSBaseToXML");
            if (String.IsNullOrEmpty(saveLocation))
            {
                fileName = ("");
                return false;
            }
            else
                return _sendProductsToLSBaseXML(saveLocation, mainModelKeyword, out fileName, ref _doc);
        }

        /// <summary>
        /// Base export that also writes each product's element id. Apart from the target method,
        /// `_sendProductsToBaseXMLWithIDs`, it follows the same empty-folder rule as the other
        /// wrappers.
        /// </summary>
        internal bool BaseToXMLWithIDs(string saveLocation, string mainModelKeyword, out string fileName, ref Document _doc)
        {
            Logger.LogDebug("ElementCollector.BaseToXMLWithIDs");

            if (String.IsNullOrEmpty(saveLocation))
            {
                fileName = ("");
                return false;
            }
            else
                return _sendProductsToBaseXMLWithIDs(saveLocation, mainModelKeyword, out fileName, ref _doc);
        }


        /// <summary>
        /// Writes `_products` into a new file inside `saveLocation` as a "plusminus" document with
        /// one `option` element per distinct option name, each holding a `products` list. It
        /// returns true once the writer is closed. Any exception is logged, shown as a generic
        /// error dialog and returned as false. If conditioned data collection is off, a dialog is
        /// shown and false is returned without touching the file system. `fileName` holds the bare
        /// file name only after the name has been built.
        /// </summary>
        private bool _sendProductsToXML(string saveLocation, string mainModelKeyword, out string fileName, ref Document _doc)
        {
            Logger.LogDebug("ElementCollector._sendProductsToXML");
            fileName = "";
            // Gate for all writing. When false, the else branch at the end reports the problem and
            // no file is created.
            if (_collectConditionedData)
            {
                try
                {



                    // A missing keyword becomes "default", which is then used as both the group
                    // and the code of a "main model" option.
                    if (String.IsNullOrEmpty(mainModelKeyword))
                    {
                        mainModelKeyword = "default";
                    }

                    //make sure date format here is 'date' + '--' + '24hr_time'

                    DateTime d = System.DateTime.Now;
                    // The format puts each separator in quotes, so it is taken literally. Together
                    // with the next line this gives a local-time stamp of the form
                    // yyyy-MM-dd--HH-mm-ss, with no characters that are illegal in file names.
                    string curD = d.ToString("yyyy'-'MM'-'dd");
                    curD = curD + "--" + d.ToString("HH'-'mm'-'ss");
                    string XMLFileName = "";
                    string houseName = "";
                    string houseCode = "";
                    houseName = API.Utils.getHouseNameFromProject(_doc);
                    houseCode = API.Utils.getHouseCodeFromProject(_doc);
                    // The house name is cleaned by the helper, and any double quotes left are then
                    // removed. The stamp and ".xml" follow an underscore. Because the stamp stops
                    // at seconds, two exports of the same house within one second produce the same
                    // name.
                    XMLFileName = ZENRERO.Revit.Helpers.Utils.Formatting.RemoveIllegalCharacters(houseName).Replace("\"", "") + "_" + curD + ".xml";

                    // The backslash join assumes `saveLocation` has no trailing separator, and the
                    // full path is what gets stored and opened below.
                    saveLocation = saveLocation + "\\" + XMLFileName;
                    fileName = XMLFileName;
                    // The full path is stored before writing starts, so it is already updated if
                    // the writer later throws.
                    _lastFileGenerated = saveLocation;
                    // Creating the writer with a path creates the file, replacing any existing
                    // file of that name.
                    XmlTextWriter xmlTextWriter = new XmlTextWriter(saveLocation, System.Text.Encoding.UTF8);
                    xmlTextWriter.WriteStartDocument();
                    xmlTextWriter.WriteStartElement("plusminus");
                    // Writing `xmlns` as a plain attribute makes the pipeline URN the default
                    // namespace of the root and every unprefixed child.
                    xmlTextWriter.WriteAttributeString("xmlns", "urn:Pipeline-PlusMinus.xsd");

                    string version = "1.0.2";
                    xmlTextWriter.WriteAttributeString("version", version);

                    // The `source` attribute comes from the add-in's user settings rather than
                    // from the project, so every export on one machine carries the same value
                    // until that setting changes.
                    string source = ZENRERO.Revit.Properties.Settings.Default.QtySrc;
                    xmlTextWriter.WriteAttributeString("source", source);
                    xmlTextWriter.WriteElementString("housecode", houseCode);
                    xmlTextWriter.WriteElementString("housename", houseName);
                    string series = "";
                    xmlTextWriter.WriteElementString("series", series);

                    // With no products only the header elements are written, and the root is
                    // closed below. The grouping loop and its closing logic assume at least one
                    // item.
                    if (_products.Count > 0)
                    {

                        var sortList = new List<Product>();
                        foreach (Product p in _products)
                            sortList.Add(p);

                        // Products are copied into a new list, so the order of `_products` is not
                        // changed, and sorted by option name so equal names sit together.
                        // `List.Sort` is not stable, so products that share an option name can
                        // come out in a different relative order from `_products`.
                        sortList.Sort(delegate (Product c1, Product c2)
                        {
                            return c1.OptionName.CompareTo(c2.OptionName);
                        });


                        // `lastOptionName` starts as "" so the first product always opens a new
                        // option. `sortListIndex` counts items to detect the first one (nothing to
                        // close yet) and the last one (close the open group).
                        string lastOptionName = "";
                        int sortListIndex = 0;

                        foreach (Product p in sortList)
                        {
                            // Trace for sorted names A, A, B: index 0 opens A; index 1 matches, so
                            // nothing changes; index 2 differs and is not first, so `products` and
                            // `option` of A are closed here before B opens.
                            if (lastOptionName != p.OptionName)
                            {
                                // On the first item no option is open yet, so closing here would
                                // end the root element instead.
                                if (sortListIndex != 0)
                                {
                                    xmlTextWriter.WriteEndElement();
                                    xmlTextWriter.WriteEndElement();
                                }
                            }

                            string s_optionDesc;
                            s_optionDesc = "";


                            // Repeats the name test because the closing step above must run before
                            // the new `option` start tag. Both tests compare against the previous
                            // product's name, which is updated only after this block.
                            if (lastOptionName != p.OptionName)
                            {
                                xmlTextWriter.WriteStartElement("option");

                                // The comparison lowercases the name, so "Main Model" and "MAIN
                                // MODEL" also take this branch. Such an option gets an empty
                                // condition, and both group and code are set to the keyword.
                                if (p.OptionName.ToLower() == "main model")
                                {
                                    xmlTextWriter.WriteAttributeString("condition", "");
                                    xmlTextWriter.WriteAttributeString("group", mainModelKeyword);
                                    xmlTextWriter.WriteAttributeString("description", s_optionDesc);
                                    xmlTextWriter.WriteAttributeString("code", mainModelKeyword);
                                }
                                else
                                {
                                    // Any other option gets its condition and code from
                                    // `ProductXML`, both computed from the option name with the
                                    // flag set to true, and its group comes from the product.
                                    xmlTextWriter.WriteAttributeString("condition", ProductXML.getOptionCondition(p.OptionName, true));
                                    xmlTextWriter.WriteAttributeString("group", p.OptionGroup);
                                    xmlTextWriter.WriteAttributeString("description", s_optionDesc);
                                    xmlTextWriter.WriteAttributeString("code", ProductXML.getOptionCode(p.OptionName, true));
                                }

                                xmlTextWriter.WriteStartElement("products");
                            }

                            // Recording the name after the open/close decisions is what lets the
                            // next iteration detect a group change.
                            lastOptionName = p.OptionName;

                            //Now add the reference to the individual product in the option that we are doing
                            xmlTextWriter.WriteStartElement("product");
                            string s_name;
                            // The display name is run through the XML text cleaner and written as
                            // an attribute. The other text fields below (description, quantity,
                            // unit, phase) are written as they are stored.
                            s_name = Utils.Formatting.CleanTextForXML(p.Name);
                            xmlTextWriter.WriteAttributeString("name", s_name);
                            string s_sourceId;
                            s_sourceId = "";
                            // product_code is always written empty.
                            xmlTextWriter.WriteElementString("product_code", s_sourceId);
                            string s_id;
                            s_id = p.UniqueId;
                            // Carries the element id string that `GetElementsOnPassedConditionals`
                            // put in `UniqueId`, which links each line back to the Revit element.
                            xmlTextWriter.WriteElementString("product_sourceid", s_id);
                            string s_desc;
                            s_desc = p.Desc;
                            xmlTextWriter.WriteElementString("product_description", s_desc);
                            string s_qty;
                            s_qty = p.Quantity;
                            xmlTextWriter.WriteElementString("product_qnt", s_qty);
                            string s_unit;
                            s_unit = p.Unit;
                            xmlTextWriter.WriteElementString("product_unit", s_unit);
                            string s_phase;
                            s_phase = p.Phase;
                            xmlTextWriter.WriteElementString("phase_code", s_phase);
                            string s_paramValue;
                            string s_paramName;
                            s_paramValue = "";
                            s_paramName = "";
                            // The `parameters` block is written only when a parameter name exists.
                            // When it does, the value and name are both cleaned and written as the
                            // `value` and `id` attributes of a single `parameter` element.
                            if (!string.IsNullOrEmpty(p.ParameterName))
                            {
                                xmlTextWriter.WriteStartElement("parameters");
                                xmlTextWriter.WriteStartElement("parameter");
                                s_paramValue = Utils.Formatting.CleanTextForXML(p.ParameterValue);
                                s_paramName = Utils.Formatting.CleanTextForXML(p.ParameterName);
                                xmlTextWriter.WriteAttributeString("value", s_paramValue);
                                xmlTextWriter.WriteAttributeString("id", s_paramName);
                                xmlTextWriter.WriteEndElement(); //parameter
                                xmlTextWriter.WriteEndElement(); //parameters
                            }
                            xmlTextWriter.WriteEndElement();//product

                            // After the final product the open `products` and `option` elements
                            // are closed, which leaves only the root open. This matches the
                            // closing done on a group change, so every option is closed exactly
                            // once.
                            if (sortListIndex == (sortList.Count - 1))
                            { // last one
                                xmlTextWriter.WriteEndElement();
                                xmlTextWriter.WriteEndElement();
                            }

                            sortListIndex++;
                        }
                    }

                    // Closes the root "plusminus" element. Because the last-item step already
                    // closed the final option, this call ends the root whether or not any products
                    // were written.
                    xmlTextWriter.WriteEndElement();
                    xmlTextWriter.WriteEndDocument();
                    // Closing flushes the writer and releases the file. On an exception this call
                    // is skipped.
                    xmlTextWriter.Close();




                    return true;
                }
                catch (Exception ex)
                {
                    // The full exception goes to the log, while the user sees only a generic
                    // message. The method then returns false, though a partial file may already
                    // exist at `_lastFileGenerated`.
                    Logger.LogError("_sendProductsToXML", ex);
                    TaskDialog.Show("Error", "An unexpected error occurred. Please try again or contact support.");
                    return false;
                }
            }
            else
            {
                // Shown when conditioned data collection is disabled. No file is created, and
                // `fileName` stays empty.
                TaskDialog.Show("Error", "Materials are not set to be collected");
                return false;
            }
        }

        /// <summary>
        /// Writes the same option-grouped "plusminus" layout as `_sendProductsToXML` to a
        /// caller-supplied stream instead of a file, and omits `product_sourceid`. It first reads
        /// the project's stored file-type choices and writes nothing if XML is switched off.
        /// Failures are logged and shown in a dialog but not returned, since the method has no
        /// result.
        /// </summary>
        internal void _sendProductsToXMLTextWriter(string mainModelKeyword, System.IO.Stream stream_out, ref Document _doc)
        {
            Logger.LogDebug("ElementCollector._sendProductsToXMLTextWriter");

            // Both formats default to enabled, so a project without stored settings, or with
            // settings that fail to read, still produces XML.
            bool doXML = true;
            bool doExcel = true;

            // The collector is limited to the project information category, and the settings
            // entity is read from the first element returned.
            var collector = new FilteredElementCollector(_doc);
            collector.OfCategory(BuiltInCategory.OST_ProjectInformation);

            // The collector is materialized, and index 0 is taken outside the try block, so only
            // the extensible storage reads below fall back to the defaults on failure.
            Element ProjectInfo = collector.ToList()[0];
            try
            {
                // Reads the entity for the file-generation schema from the project information
                // element. When the schema is not stored there, `IsValid` returns false and the
                // defaults stay.
                var dataStorage = ProjectInfo.GetEntity(MySchemas.FileGenerationTypesSchema());

                if (dataStorage.IsValid())
                {
                    // Each entry in the "FileTypes" list is a sub-entity with a "FileType" string
                    // and an "IsChecked" flag.
                    var list = dataStorage.Get<IList<Entity>>("FileTypes");
                    foreach (var entity in list)
                    {
                        // "XML" sets `doXML` from its flag and "Excel" sets `doExcel`; any other
                        // type is skipped. If a type appears twice, the later entry wins.
                        if (entity.Get<string>(MySchemas.FileTypeSchema().GetField("FileType")) == "XML")
                        {
                            doXML = entity.Get<bool>(MySchemas.FileTypeSchema().GetField("IsChecked"));
                        }
                        else if (entity.Get<string>(MySchemas.FileTypeSchema().GetField("FileType")) == "Excel")
                        {
                            doExcel = entity.Get<bool>(MySchemas.FileTypeSchema().GetField("IsChecked"));
                        }
                        else
                            continue;
                    }
                }
            }
            catch (Exception ex)
            { Logger.LogWarning(ex); }




            // With XML disabled the method returns without writing anything to the stream and
            // without telling the user.
            if (doXML)
            {

                if (_collectConditionedData)
                {
                    try
                    {
                        if (String.IsNullOrEmpty(mainModelKeyword))
                        {
                            mainModelKeyword = "default";
                        }

                        string houseName = "";
                        string houseCode = "";
                        houseName = API.Utils.getHouseNameFromProject(_doc);
                        houseCode = API.Utils.getHouseCodeFromProject(_doc);


                        // The writer wraps the caller's stream. Closing it at the end also closes
                        // that stream, so the caller cannot write to it afterwards.
                        XmlTextWriter xmlTextWriter = new XmlTextWriter(stream_out, System.Text.Encoding.UTF8);
                        xmlTextWriter.WriteStartDocument();
                        xmlTextWriter.WriteStartElement("plusminus");
                        xmlTextWriter.WriteAttributeString("xmlns", "urn:Pipeline-PlusMinus.xsd");

                        string version = "1.0.2";
                        xmlTextWriter.WriteAttributeString("version", version);

                        string source = ZENRERO.Revit.Properties.Settings.Default.QtySrc;
                        xmlTextWriter.WriteAttributeString("source", source);
                        xmlTextWriter.WriteElementString("housecode", houseCode);
                        xmlTextWriter.WriteElementString("housename", houseName);
                        string series = "";
                        xmlTextWriter.WriteElementString("series", series);

                        if (_products.Count > 0)
                        {
                            var sortList = new List<Product>();
                            foreach (Product p in _products)
                                sortList.Add(p);

                            sortList.Sort(delegate (Product c1, Product c2)
                            {
                                return c1.OptionName.CompareTo(c2.OptionName);
                            });

                            // The same grouping rule as the file writer: "" guarantees the first
                            // product opens an option, and the index marks the first and last
                            // items for closing.
                            string? lastOptionName = "";
                            int sortListIndex = 0;

                            // Iterates the name-sorted copy, opening an `option` and `products`
                            // pair on each name change and closing the pair before the next group
                            // or after the last item.
                            foreach (Product p in sortList)
                            {
                                if (lastOptionName != p.OptionName)
                                {
                                    if (sortListIndex != 0)
                                    {
                                        xmlTextWriter.WriteEndElement();
                                        xmlTextWriter.WriteEndElement();
                                    }
                                }

                                string s_optionDesc;
                                s_optionDesc = "";


                                if (lastOptionName != p.OptionName)
                                {
                                    xmlTextWriter.WriteStartElement("option");

                                    // Lowercasing makes the "main model" match case-insensitive;
                                    // that option takes the keyword, or "default", as both group
                                    // and code.
                                    if (p.OptionName.ToLower() == "main model")
                                    {
                                        xmlTextWriter.WriteAttributeString("condition", "");
                                        xmlTextWriter.WriteAttributeString("group", mainModelKeyword);
                                        xmlTextWriter.WriteAttributeString("description", s_optionDesc);
                                        xmlTextWriter.WriteAttributeString("code", mainModelKeyword);
                                    }
                                    else
                                    {
                                        xmlTextWriter.WriteAttributeString("condition", ProductXML.getOptionCondition(p.OptionName, true));
                                        xmlTextWriter.WriteAttributeString("group", p.OptionGroup);
                                        xmlTextWriter.WriteAttributeString("description", s_optionDesc);
                                        xmlTextWriter.WriteAttributeString("code", ProductXML.getOptionCode(p.OptionName, true));
                                    }

                                    xmlTextWriter.WriteStartElement("products");
                                }

                                lastOptionName = p.OptionName;

                                //Now add the reference to the individual product in the option that we are doing
                                xmlTextWriter.WriteStartElement("product");
                                string s_name;
                                s_name = Utils.Formatting.CleanTextForXML(p.Name);
                                xmlTextWriter.WriteAttributeString("name", s_name);

                                // `product_code` is always written empty here as well, so each
                                // product's fields start with an empty code followed directly by
                                // the description.
                                string s_sourceId = "";
                                xmlTextWriter.WriteElementString("product_code", s_sourceId);


                                // This variant does not emit product_sourceid.
                                string s_desc;
                                s_desc = p.Desc;
                                xmlTextWriter.WriteElementString("product_description", s_desc);
                                string s_qty;
                                s_qty = p.Quantity;
                                xmlTextWriter.WriteElementString("product_qnt", s_qty);
                                string s_unit;
                                s_unit = p.Unit;
                                xmlTextWriter.WriteElementString("product_unit", s_unit);
                                string s_phase;
                                s_phase = p.Phase;
                                xmlTextWriter.WriteElementString("phase_code", s_phase);
                                string s_paramValue;
                                string s_paramName;
                                s_paramValue = "";
                                s_paramName = "";
                                // The optional single-parameter block follows the same rule as the
                                // file writer: it is emitted only for a non-empty parameter name,
                                // with both strings cleaned first.
                                if (!string.IsNullOrEmpty(p.ParameterName))
                                {
                                    xmlTextWriter.WriteStartElement("parameters");
                                    xmlTextWriter.WriteStartElement("parameter");
                                    s_paramValue = Utils.Formatting.CleanTextForXML(p.ParameterValue);
                                    s_paramName = Utils.Formatting.CleanTextForXML(p.ParameterName);
                                    xmlTextWriter.WriteAttributeString("value", s_paramValue);
                                    xmlTextWriter.WriteAttributeString("id", s_paramName);
                                    xmlTextWriter.WriteEndElement(); //parameter
                                    xmlTextWriter.WriteEndElement(); //parameters
                                }
                                xmlTextWriter.WriteEndElement();//product

                                // Closing `products` and `option` after the final item leaves only
                                // the root open for the step after the loop.
                                if (sortListIndex == (sortList.Count - 1))
                                { // last one
                                    xmlTextWriter.WriteEndElement();
                                    xmlTextWriter.WriteEndElement();
                                }

                                sortListIndex++;
                            }
                        }

                        // Ends the "plusminus" root, which covers both the empty-list case and the
                        // case where the loop already closed the last option.
                        xmlTextWriter.WriteEndElement();
                        xmlTextWriter.WriteEndDocument();
                        // Flushes the output and closes the underlying stream; an exception before
                        // this point leaves the stream open.
                        xmlTextWriter.Close();




                    }
                    catch (Exception ex)
                    {
                        // Errors are only shown and logged, so a caller of this void method cannot
                        // tell a failed write from a successful one.
                        TaskDialog.Show("Error", "An unexpected error occurred. Please try again or contact support.");
                        Logger.LogError("_sendProductsToXMLTextWriter", ex);
                    }
                }
                else
                {
                    // Shown when collection is off even though XML output was requested, and
                    // nothing is written to the stream.
                    TaskDialog.Show("Error", "Materials are not set to be collected");
                }

            }
        }

        /// <summary>
        /// Writes a "plusminus" file in which every product is placed under one "BASE" option.
        /// Naming, the header, error handling and return values match `_sendProductsToXML`. Product
        /// elements do not include the element id.
        /// </summary>
        private bool _sendProductsToBaseXML(string saveLocation, string mainModelKeyword, out string fileName, ref Document _doc)
        {
            Logger.LogDebug("ElementCollector._sendProductsToBaseXML");
            fileName = "";
            if (_collectConditionedData)
            {
                try
                {


                    if (String.IsNullOrEmpty(mainModelKeyword))
                    {
                        mainModelKeyword = "default";
                    }

                    //make sure date format here is 'date' + '--' + '24hr_time'

                    DateTime d = System.DateTime.Now;
                    string curD = d.ToString("yyyy'-'MM'-'dd");
                    curD = curD + "--" + d.ToString("HH'-'mm'-'ss");
                    string XMLFileName = "";
                    string houseName = "";
                    string houseCode = "";
                    houseName = API.Utils.getHouseNameFromProject(_doc);
                    houseCode = API.Utils.getHouseCodeFromProject(_doc);
                    XMLFileName = ZENRERO.Revit.Helpers.Utils.Formatting.RemoveIllegalCharacters(houseName).Replace("\"", "") + "_" + curD + ".xml";

                    saveLocation = saveLocation + "\\" + XMLFileName;
                    fileName = XMLFileName;
                    _lastFileGenerated = saveLocation;
                    XmlTextWriter xmlTextWriter = new XmlTextWriter(saveLocation, System.Text.Encoding.UTF8);
                    xmlTextWriter.WriteStartDocument();
                    xmlTextWriter.WriteStartElement("plusminus");
                    xmlTextWriter.WriteAttributeString("xmlns", "urn:Pipeline-PlusMinus.xsd");

                    string version = "1.0.2";
                    xmlTextWriter.WriteAttributeString("version", version);

                    string source = ZENRERO.Revit.Properties.Settings.Default.QtySrc;
                    xmlTextWriter.WriteAttributeString("source", source);
                    xmlTextWriter.WriteElementString("housecode", houseCode);
                    xmlTextWriter.WriteElementString("housename", houseName);
                    string series = "";
                    xmlTextWriter.WriteElementString("series", series);

                    if (_products.Count > 0)
                    {

                        // Each product is relabelled before being copied into the sort list. The
                        // list holds the same product objects, so `_products` itself is changed,
                        // and any later export from this collector also sees group and name
                        // "BASE".
                        var sortList = new List<Product>();
                        foreach (Product p in _products)
                        {
                            p.OptionGroup = "BASE";
                            p.OptionName = "BASE";
                            sortList.Add(p);
                        }

                        // After relabelling, every key is "BASE", so the sort leaves one group,
                        // and the loop below opens exactly one option.
                        sortList.Sort(delegate (Product c1, Product c2)
                        {
                            return c1.OptionName.CompareTo(c2.OptionName);
                        });


                        string lastOptionName = "";
                        int sortListIndex = 0;

                        foreach (Product p in sortList)
                        {
                            if (lastOptionName != p.OptionName)
                            {
                                if (sortListIndex != 0)
                                {
                                    xmlTextWriter.WriteEndElement();
                                    xmlTextWriter.WriteEndElement();
                                }
                            }

                            string s_optionDesc;
                            s_optionDesc = "";


                            if (lastOptionName != p.OptionName)
                            {
                                xmlTextWriter.WriteStartElement("option");

                                // "BASE" lowercases to "base", so this branch is never taken here;
                                // the option always uses the else branch with `ProductXML` values
                                // for "BASE".
                                if (p.OptionName.ToLower() == "main model")
                                {
                                    xmlTextWriter.WriteAttributeString("condition", "");
                                    xmlTextWriter.WriteAttributeString("group", mainModelKeyword);
                                    xmlTextWriter.WriteAttributeString("description", s_optionDesc);
                                    xmlTextWriter.WriteAttributeString("code", mainModelKeyword);
                                }
                                else
                                {
                                    // The single option's condition and code are whatever
                                    // `ProductXML` returns for the name "BASE", and its group is
                                    // the literal "BASE" set above.
                                    xmlTextWriter.WriteAttributeString("condition", ProductXML.getOptionCondition(p.OptionName, true));
                                    xmlTextWriter.WriteAttributeString("group", p.OptionGroup);
                                    xmlTextWriter.WriteAttributeString("description", s_optionDesc);
                                    xmlTextWriter.WriteAttributeString("code", ProductXML.getOptionCode(p.OptionName, true));
                                }

                                xmlTextWriter.WriteStartElement("products");
                            }

                            lastOptionName = p.OptionName;

                            //Now add the reference to the individual product in the option that we are doing
                            xmlTextWriter.WriteStartElement("product");
                            string s_name;
                            s_name = Utils.Formatting.CleanTextForXML(p.Name);
                            xmlTextWriter.WriteAttributeString("name", s_name);
                            string s_sourceId;
                            s_sourceId = "";
                            // Only the empty `product_code` is written before the description;
                            // unlike `_sendProductsToXML`, there is no `product_sourceid` element.
                            xmlTextWriter.WriteElementString("product_code", s_sourceId);
                            // The element id is not written in the plain base file.
                            string s_desc;
                            s_desc = p.Desc;
                            xmlTextWriter.WriteElementString("product_description", s_desc);
                            string s_qty;
                            s_qty = p.Quantity;
                            xmlTextWriter.WriteElementString("product_qnt", s_qty);
                            string s_unit;
                            s_unit = p.Unit;
                            xmlTextWriter.WriteElementString("product_unit", s_unit);
                            string s_phase;
                            s_phase = p.Phase;
                            xmlTextWriter.WriteElementString("phase_code", s_phase);
                            string s_paramValue;
                            string s_paramName;
                            s_paramValue = "";
                            s_paramName = "";
                            if (!string.IsNullOrEmpty(p.ParameterName))
                            {
                                xmlTextWriter.WriteStartElement("parameters");
                                xmlTextWriter.WriteStartElement("parameter");
                                s_paramValue = Utils.Formatting.CleanTextForXML(p.ParameterValue);
                                s_paramName = Utils.Formatting.CleanTextForXML(p.ParameterName);
                                xmlTextWriter.WriteAttributeString("value", s_paramValue);
                                xmlTextWriter.WriteAttributeString("id", s_paramName);
                                xmlTextWriter.WriteEndElement(); //parameter
                                xmlTextWriter.WriteEndElement(); //parameters
                            }






                            xmlTextWriter.WriteEndElement();//product

                            // Closes the single `products` and `option` pair after the final
                            // product; with all names equal, the group-change close in this loop
                            // only applies to the first item, where it is skipped.
                            if (sortListIndex == (sortList.Count - 1))
                            { // last one
                                xmlTextWriter.WriteEndElement();
                                xmlTextWriter.WriteEndElement();
                            }

                            sortListIndex++;
                        }
                    }

                    xmlTextWriter.WriteEndElement();
                    xmlTextWriter.WriteEndDocument();
                    xmlTextWriter.Close();




                    return true;
                }
                catch (Exception ex)
                {
                    Logger.LogError("_sendProductsToBaseXML", ex);
                    TaskDialog.Show("Error", "An unexpected error occurred. Please try again or contact support.");
                    return false;
                }
            }
            else
            {
                TaskDialog.Show("Error", "Materials are not set to be collected");
                return false;
            }
        }

        /// <summary>
        /// Writes a LotSpec "as-builthouse" file holding one "BASE" configuration. That
        /// configuration contains an `options` list with a single option coded by the keyword,
        /// followed by one flat `products` list. Naming, error handling, the "BASE" relabelling of
        /// shared products and the return values match the other base writer.
        /// </summary>
        private bool _sendProductsToLSBaseXML(string saveLocation, string mainModelKeyword, out string fileName, ref Document _doc)
        {
            Logger.LogDebug("ElementCollector._sendProductsToLSBaseXML");
            fileName = "";
            if (_collectConditionedData)
            {
                try
                {


                    if (String.IsNullOrEmpty(mainModelKeyword))
                    {
                        mainModelKeyword = "default";
                    }

                    //make sure date format here is 'date' + '--' + '24hr_time'

                    DateTime d = System.DateTime.Now;
                    string curD = d.ToString("yyyy'-'MM'-'dd");
                    curD = curD + "--" + d.ToString("HH'-'mm'-'ss");
                    string XMLFileName = "";
                    string houseName = "";
                    string houseCode = "";
                    houseName = API.Utils.getHouseNameFromProject(_doc);
                    houseCode = API.Utils.getHouseCodeFromProject(_doc);
                    XMLFileName = ZENRERO.Revit.Helpers.Utils.Formatting.RemoveIllegalCharacters(houseName).Replace("\"", "") + "_" + curD + ".xml";

                    saveLocation = saveLocation + "\\" + XMLFileName;
                    fileName = XMLFileName;
                    _lastFileGenerated = saveLocation;
                    XmlTextWriter xmlTextWriter = new XmlTextWriter(saveLocation, System.Text.Encoding.UTF8);
                    xmlTextWriter.WriteStartDocument();
                    // The root and its default namespace differ from the "plusminus" writers, but
                    // the version, source and house header fields are the same.
                    xmlTextWriter.WriteStartElement("as-builthouse");
                    xmlTextWriter.WriteAttributeString("xmlns", "urn:Pipeline-AsBuiltHouse.xsd");

                    string version = "1.0.2";
                    xmlTextWriter.WriteAttributeString("version", version);

                    string source = ZENRERO.Revit.Properties.Settings.Default.QtySrc;
                    xmlTextWriter.WriteAttributeString("source", source);
                    xmlTextWriter.WriteElementString("housecode", houseCode);
                    xmlTextWriter.WriteElementString("housename", houseName);
                    string series = "";
                    xmlTextWriter.WriteElementString("series", series);

                    // LotSpec extra config
                    xmlTextWriter.WriteStartElement("configuration");
                    // The configuration element stays open through the product list and is closed
                    // after it, so products and options are nested inside it.
                    xmlTextWriter.WriteAttributeString("name", "BASE");

                    if (_products.Count > 0)
                    {

                        // Relabelling writes "BASE" into the shared product objects, and those
                        // values remain on `_products` after this export.
                        var sortList = new List<Product>();
                        foreach (Product p in _products)
                        {
                            p.OptionGroup = "BASE";
                            p.OptionName = "BASE";
                            sortList.Add(p);
                        }

                        sortList.Sort(delegate (Product c1, Product c2)
                        {
                            return c1.OptionName.CompareTo(c2.OptionName);
                        });


                        string? lastOptionName = "";

                        // LotSpec extra options
                        xmlTextWriter.WriteStartElement("options");
                        // With an empty description, the one option written here carries only the
                        // keyword (or "default") as its code. It is closed together with `options`
                        // right away, before any product is written.
                        string s_optionDesc;
                        s_optionDesc = "";
                        xmlTextWriter.WriteStartElement("option");
                        xmlTextWriter.WriteAttributeString("description", s_optionDesc);
                        xmlTextWriter.WriteAttributeString("code", mainModelKeyword);
                        xmlTextWriter.WriteEndElement();
                        xmlTextWriter.WriteEndElement();

                        // One `products` element wraps every product; there is no per-option
                        // grouping in this format.
                        xmlTextWriter.WriteStartElement("products");

                        int sortListIndex = 0;

                        foreach (Product p in sortList)
                        {
                            // Every name is "BASE" and `lastOptionName` starts as "", so the names
                            // differ only at index 0, where the index check skips the close; this
                            // block therefore never writes end tags.
                            if (lastOptionName != p.OptionName)
                            {
                                if (sortListIndex != 0)
                                {
                                    xmlTextWriter.WriteEndElement();
                                    xmlTextWriter.WriteEndElement();
                                }
                            }

                            lastOptionName = p.OptionName;

                            //Now add the reference to the individual product in the option that we are doing
                            xmlTextWriter.WriteStartElement("product");
                            string s_name;
                            s_name = Utils.Formatting.CleanTextForXML(p.Name);
                            xmlTextWriter.WriteAttributeString("name", s_name);
                            string s_sourceId;
                            s_sourceId = "";
                            xmlTextWriter.WriteElementString("product_code", s_sourceId);
                            string s_desc;
                            s_desc = p.Desc;
                            xmlTextWriter.WriteElementString("product_description", s_desc);
                            string s_qty;
                            s_qty = p.Quantity;
                            xmlTextWriter.WriteElementString("product_qnt", s_qty);
                            string s_unit;
                            s_unit = p.Unit;
                            xmlTextWriter.WriteElementString("product_unit", s_unit);
                            string s_phase;
                            s_phase = p.Phase;
                            xmlTextWriter.WriteElementString("phase_code", s_phase);
                            string s_paramValue;
                            string s_paramName;
                            s_paramValue = "";
                            s_paramName = "";
                            if (!string.IsNullOrEmpty(p.ParameterName))
                            {
                                xmlTextWriter.WriteStartElement("parameters");
                                xmlTextWriter.WriteStartElement("parameter");
                                s_paramValue = Utils.Formatting.CleanTextForXML(p.ParameterValue);
                                s_paramName = Utils.Formatting.CleanTextForXML(p.ParameterName);
                                xmlTextWriter.WriteAttributeString("value", s_paramValue);
                                xmlTextWriter.WriteAttributeString("id", s_paramName);
                                xmlTextWriter.WriteEndElement(); //parameter
                                xmlTextWriter.WriteEndElement(); //parameters
                            }

                            xmlTextWriter.WriteEndElement();//product

                            // Only `products` is closed after the last item, since `option` was
                            // already closed above, which leaves the configuration and root for
                            // the two closing calls below.
                            if (sortListIndex == (sortList.Count - 1))
                            { // last one
                                xmlTextWriter.WriteEndElement();
                            }

                            sortListIndex++;
                        }
                    }

                    // With an empty product list neither `options` nor `products` was opened, so
                    // these two calls still close exactly the configuration and the root.
                    xmlTextWriter.WriteEndElement(); // END config
                    xmlTextWriter.WriteEndElement(); // END as-builthouse
                    xmlTextWriter.WriteEndDocument();
                    xmlTextWriter.Close();




                    return true;
                }
                catch (Exception ex)
                {
                    Logger.LogError("_sendProductsToLSBaseXML", ex);
                    TaskDialog.Show("Error", "An unexpected error occurred. Please try again or contact support.");
                    return false;
                }
            }
            else
            {
                TaskDialog.Show("Error", "Materials are not set to be collected");
                return false;
            }
        }

        /// <summary>
        /// Same output as `_sendProductsToBaseXML`, except that each product also gets an
        /// `element_IDs` element after its parameters. The single "BASE" option, file naming, the
        /// relabelling of shared products and error handling are unchanged.
        /// </summary>
        private bool _sendProductsToBaseXMLWithIDs(string saveLocation, string mainModelKeyword, out string fileName, ref Document _doc)
        {
            Logger.LogDebug("ElementCollector._sendProductsToBaseXMLWithIDs");
            fileName = "";
            if (_collectConditionedData)
            {
                try
                {


                    if (String.IsNullOrEmpty(mainModelKeyword))
                    {
                        mainModelKeyword = "default";
                    }

                    //make sure date format here is 'date' + '--' + '24hr_time'

                    DateTime d = System.DateTime.Now;
                    string curD = d.ToString("yyyy'-'MM'-'dd");
                    curD = curD + "--" + d.ToString("HH'-'mm'-'ss");
                    string XMLFileName = "";
                    string houseName = "";
                    string houseCode = "";
                    houseName = API.Utils.getHouseNameFromProject(_doc);
                    houseCode = API.Utils.getHouseCodeFromProject(_doc);
                    XMLFileName = ZENRERO.Revit.Helpers.Utils.Formatting.RemoveIllegalCharacters(houseName).Replace("\"", "") + "_" + curD + ".xml";

                    saveLocation = saveLocation + "\\" + XMLFileName;
                    fileName = XMLFileName;
                    _lastFileGenerated = saveLocation;
                    XmlTextWriter xmlTextWriter = new XmlTextWriter(saveLocation, System.Text.Encoding.UTF8);
                    xmlTextWriter.WriteStartDocument();
                    xmlTextWriter.WriteStartElement("plusminus");
                    xmlTextWriter.WriteAttributeString("xmlns", "urn:Pipeline-PlusMinus.xsd");

                    string version = "1.0.2";
                    xmlTextWriter.WriteAttributeString("version", version);

                    string source = ZENRERO.Revit.Properties.Settings.Default.QtySrc;
                    xmlTextWriter.WriteAttributeString("source", source);
                    xmlTextWriter.WriteElementString("housecode", houseCode);
                    xmlTextWriter.WriteElementString("housename", houseName);
                    string series = "";
                    xmlTextWriter.WriteElementString("series", series);

                    if (_products.Count > 0)
                    {

                        // Relabelling forces every product into one "BASE" group and modifies the
                        // shared product objects, as in the other base writers.
                        var sortList = new List<Product>();
                        foreach (Product p in _products)
                        {
                            p.OptionGroup = "BASE";
                            p.OptionName = "BASE";
                            sortList.Add(p);
                        }

                        sortList.Sort(delegate (Product c1, Product c2)
                        {
                            return c1.OptionName.CompareTo(c2.OptionName);
                        });


                        string lastOptionName = "";
                        int sortListIndex = 0;

                        foreach (Product p in sortList)
                        {
                            if (lastOptionName != p.OptionName)
                            {
                                if (sortListIndex != 0)
                                {
                                    xmlTextWriter.WriteEndElement();
                                    xmlTextWriter.WriteEndElement();
                                }
                            }

                            string s_optionDesc;
                            s_optionDesc = "";


                            if (lastOptionName != p.OptionName)
                            {
                                xmlTextWriter.WriteStartElement("option");

                                if (p.OptionName.ToLower() == "main model")
                                {
                                    xmlTextWriter.WriteAttributeString("condition", "");
                                    xmlTextWriter.WriteAttributeString("group", mainModelKeyword);
                                    xmlTextWriter.WriteAttributeString("description", s_optionDesc);
                                    xmlTextWriter.WriteAttributeString("code", mainModelKeyword);
                                }
                                else
                                {
                                    xmlTextWriter.WriteAttributeString("condition", ProductXML.getOptionCondition(p.OptionName, true));
                                    xmlTextWriter.WriteAttributeString("group", p.OptionGroup);
                                    xmlTextWriter.WriteAttributeString("description", s_optionDesc);
                                    xmlTextWriter.WriteAttributeString("code", ProductXML.getOptionCode(p.OptionName, true));
                                }

                                xmlTextWriter.WriteStartElement("products");
                            }

                            lastOptionName = p.OptionName;

                            //Now add the reference to the individual product in the option that we are doing
                            xmlTextWriter.WriteStartElement("product");
                            string s_name;
                            s_name = Utils.Formatting.CleanTextForXML(p.Name);
                            xmlTextWriter.WriteAttributeString("name", s_name);
                            string s_sourceId;
                            s_sourceId = "";
                            xmlTextWriter.WriteElementString("product_code", s_sourceId);
                            string s_desc;
                            s_desc = p.Desc;
                            xmlTextWriter.WriteElementString("product_description", s_desc);
                            string s_qty;
                            s_qty = p.Quantity;
                            xmlTextWriter.WriteElementString("product_qnt", s_qty);
                            string s_unit;
                            s_unit = p.Unit;
                            xmlTextWriter.WriteElementString("product_unit", s_unit);
                            string s_phase;
                            s_phase = p.Phase;
                            xmlTextWriter.WriteElementString("phase_code", s_phase);
                            string s_paramValue;
                            string s_paramName;
                            s_paramValue = "";
                            s_paramName = "";
                            if (!string.IsNullOrEmpty(p.ParameterName))
                            {
                                xmlTextWriter.WriteStartElement("parameters");
                                xmlTextWriter.WriteStartElement("parameter");
                                s_paramValue = Utils.Formatting.CleanTextForXML(p.ParameterValue);
                                s_paramName = Utils.Formatting.CleanTextForXML(p.ParameterName);
                                xmlTextWriter.WriteAttributeString("value", s_paramValue);
                                xmlTextWriter.WriteAttributeString("id", s_paramName);
                                xmlTextWriter.WriteEndElement(); //parameter
                                xmlTextWriter.WriteEndElement(); //parameters
                            }
                            // The id written here is the same `UniqueId` value that
                            // `_sendProductsToXML` writes as `product_sourceid`, taken from the
                            // element id string when the product was built.
                            string s_idValue;
                            s_idValue = p.UniqueId;
                            // Placed after the optional `parameters` block and just before the
                            // product is closed, so it is the last child of each product.
                            xmlTextWriter.WriteElementString("element_IDs", s_idValue);
                            xmlTextWriter.WriteEndElement();//product

                            if (sortListIndex == (sortList.Count - 1))
                            { // last one
                                xmlTextWriter.WriteEndElement();
                                xmlTextWriter.WriteEndElement();
                            }

                            sortListIndex++;
                        }
                    }

                    xmlTextWriter.WriteEndElement();
                    xmlTextWriter.WriteEndDocument();
                    xmlTextWriter.Close();




                    return true;
                }
                catch (Exception ex)
                {
                    Logger.LogError("_sendProductsToBaseXMLWithIDs", ex);
                    TaskDialog.Show("Error", "An unexpected error occurred. Please try again or contact support.");
                    return false;
                }
            }
            else
            {
                TaskDialog.Show("Error", "Materials are not set to be collected");
                return false;
            }
        }

        /// <summary>
        /// Writes an as-built document to the given stream through `CreateAsBuiltXML`. It passes
        /// the house name and code read from the project, an empty series, the source setting, the
        /// version "1.0.2" and one configuration. Unlike the writers above, it does not check
        /// `_collectConditionedData` and does not read the file-type settings.
        /// </summary>
        public void SaveSolve_AsBuiltXML(System.IO.Stream stream_out, ref Document doc, string configurationName)
        {
            Logger.LogDebug("ElementCollector.SaveSolve_AsBuiltXML");
            // The single configuration is named by `configurationName`. Its options come from
            // `GetLotSpecificDesignOptions`, with each returned item becoming an
            // `OptionInformation` whose `code` is that item, so three returned items give three
            // options in the same order.
            CreateAsBuiltXML(ref doc, stream_out, API.Utils.getHouseNameFromProject(doc), API.Utils.getHouseCodeFromProject(doc), "", ZENRERO.Revit.Properties.Settings.Default.QtySrc, "1.0.2", new List<asbuilthouseConfiguration>()
            {
                createConfiguration(
                    configurationName ,
                    GetLotSpecificDesignOptions(ref doc).Select(item => new ZENRERO.Revit.API.Models.OptionInformation()
                    {
                        code = item
                    }).ToList()
                )
            });
        }
    }



}
