/*
 * Collects elements from one or more Revit documents through a scanning-engine collector and turns
 * them into product lists, product-collection XML, job or model pipeline XML, or as-built house
 * output. Each public entry point creates a fresh engine and gathers the host document, plus its
 * loaded linked documents where asked. It then sets the engine's CollectConditionedData and Job
 * flags, calls CollectTheConditionedData once per component per document, calls SumProducts, and
 * only then writes or returns results. Components come from the Components table, except in the
 * Specifically variants, where the caller supplies them. Collection runs only when the
 * OptionSupport value is revitDesignOptions, and it first records "Revit" as the option-support
 * setting. Some variants wrap collection in a transaction that is rolled back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using System.Data;
using ZENRERO.Revit;
using System.Collections;
using System.Xml;
using System.Windows;
using System.Collections.ObjectModel;
using LotSpec.Common.Models;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Architecture;

namespace ZENRERO.Revit.API.ScanningEngine
{
    /// <summary>
    /// Collects elements from a Revit model and converts them into products
    /// </summary>
    public class ElementCollector
    {
        /// <summary>
        /// Quantity collection delegate. QuantitiesAvailable
        /// </summary>
        /// <param name="quantities">List of Business.Product</param>
        /// <returns></returns>
        public delegate List<ZENRERO.Revit.Business.Product> QuantitiesAvailable(List<ZENRERO.Revit.Business.Product> quantities);
        
        /// <summary>
        /// An event that occurs when material quantities are available.
        /// </summary>
        public event QuantitiesAvailable _quantitiesAvailable;


        /// <summary>
        /// Instantiate a new instance.
        /// </summary>
        public ElementCollector()
        {
            //// Attaching a method to the MaterialsCollection class delegate
            _quantitiesAvailable += new QuantitiesAvailable(MaterialCollection_ready);
        }

        /// <summary>
        /// Collecting all the optionsets that are participated in comparison
        /// </summary>
        public static IList<OptSet> DetermineOptionSetsToResolve(string lotspecPath, Autodesk.Revit.DB.Document activeDocument, string houseId = "")
        {
            // Builds the result in two stages. First come the option sets whose code matches the
            // first config code of a BIM import flagged for recheck. Then come further option sets
            // reached through the local sub comparison groups of those sets. For example, with
            // recheck imports coded A and B and a catalog of A, B and C, the list starts as [A, B]
            // and the group pass may add C. Failures before the try block propagate; failures
            // inside it are only logged.
            Logger.LogDebug("ElementCollector.DetermineOptionSetsToResolve", null);
            DeltaComparison.ComparisonGroupServices comparisonGroupServices = new DeltaComparison.ComparisonGroupServices();
            var optionSetCatalog = comparisonGroupServices.GetAllOptSets(lotspecPath);
            IList<OptSet> resolvedOptSets = new List<OptSet>();

            // The catalog is copied into an ObservableCollection because the group services below
            // take that type; the same copy is passed to both group calls.
            ObservableCollection<OptSet> optSetList = new ObservableCollection<OptSet>();
            optionSetCatalog.ToList().ForEach(o => optSetList.Add(o));

            var needRecheckBimImports = DeltaComparison.ComparisonExportServices.GetRecheckRequiredBIMImports();
            // An import counts only if ImportFile, BIMImport, Configs and its first entry are all
            // present; the null-conditional chain turns any gap into null instead of throwing.
            // Only the first config of each import is compared.
            var bimImportedOptSets = optionSetCatalog.Where(optSet => needRecheckBimImports.Any(import => import.ImportFile?.BIMImport?.Configs?.FirstOrDefault()?.Code == optSet.Code)).ToList();
            // These sets go into the result before the try block, so they are returned even if the
            // group pass below throws.
            bimImportedOptSets.ForEach(o => resolvedOptSets.Add(o));

            try
            {
                // Local comparison groups are built for the active document from the option list
                // and catalog, then narrowed to sub groups using houseId as given.
                var options = comparisonGroupServices.GetAllLocalComparisonGroupOptions(lotspecPath);
                ObservableCollection<DeltaComparison.Models.LocalComparisonGroupOptionModel> optionList = new ObservableCollection<DeltaComparison.Models.LocalComparisonGroupOptionModel>();
                options.ToList().ForEach(o => optionList.Add(o));
                IList<DeltaComparison.Models.LocalComparisonGroupModel> comparisons =
                comparisonGroupServices.GetLocalComparisonGroups(activeDocument, optionList, optSetList);
                var subComparisons =
                comparisonGroupServices.GetSubComparisonGroups(comparisons, houseId, optionList, optSetList);

                // Only the BIM-imported sets drive the expansion. Sets added by the group pass are
                // not expanded further, because the loop walks bimImportedOptSets and not
                // resolvedOptSets.
                foreach (OptSet optSet in bimImportedOptSets)
                {
                    var comparisonGroups = comparisonGroupServices.FilterGroupsByOptionSet(subComparisons, optSet);
                    foreach (DeltaComparison.Models.LocalComparisonGroupModel group in comparisonGroups)
                    {
                        // The result list itself is handed to the group service rather than a new
                        // list being returned, so whatever it adds lands directly in the returned
                        // list, after the BIM-imported sets.
                        comparisonGroupServices.AddUniqueOptionSetsFromGroup(group, resolvedOptSets);
                    }
                }
            }
            catch (Exception ex)
            {
                // A warning is logged and the partly built list is returned instead of rethrowing,
                // so callers still get at least the BIM-imported sets.
                Logger.LogWarning(ex);
            }

            return resolvedOptSets;
        }

        /// <summary>
        /// Collects all the possible categories and returns a list of the category names.
        /// </summary>
        /// <returns></returns>
        public string[] STATIC_Categories()
        {
            // Reads the Components_Type column of every row in the Components table, in the order
            // returned. Duplicates are kept, and a DBNull value becomes an empty string through
            // ToString. An empty table gives an empty array.
            Logger.LogDebug("ElementCollector.STATIC_Categories", null);
            List<string> categories = new List<string>();
            foreach (DataRow row in DataAccess.Tools.EasyData.FillTable("SELECT Components_Type FROM Components").Rows) categories.Add(row["Components_Type"].ToString());
            return categories.ToArray();
        }

        /// <summary>
        /// Collects all pertinent elements from the Revit model and converts and writes them to the product collection XML format stream.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="stream_out"></param>
        /// <param name="support"></param>
        /// <param name="lotSpecific"></param>
        /// <param name="sumQuantities"></param>
        public void Collect_AsBIMPipelineXML(Autodesk.Revit.DB.Document doc, System.IO.Stream stream_out, OptionSupport support, Boolean lotSpecific, bool sumQuantities = false)
        {
            Logger.LogDebug("ElementCollector.Collect_AsBIMPipelineXML", new Dictionary<string, string>() { { "Parameters", "Document doc, System.IO.Stream stream_out, OptionSupport support, bool lotSpecific, bool sumQuantities = false" } });
            // This overload scans only the given document, so the list holds exactly one entry.
            List<Document> myDocs = new List<Document>();
            myDocs.Add(doc);
            foreach (Document innerDoc in myDocs)
            {
                // Handing is updated on each document before the engine is created and before any
                // component is collected.
                ZENRERO.Revit.Helpers.Utils.UpdateHanding(innerDoc);
            }
            // A new engine per call means products from earlier calls never carry over; all
            // collected state lives in this local instance.
            ZENRERO.Revit.ScanningEngine.ElementCollector scanningEngineMain = new ZENRERO.Revit.ScanningEngine.ElementCollector();
            List<ZENRERO.Revit.Business.Component> components = new List<ZENRERO.Revit.Business.Component>();
            // Every Components row becomes one Business.Component, and the whole list is scanned
            // against each document in turn.
            foreach (System.Data.DataRow row in DataAccess.Tools.EasyData.FillTable("SELECT * FROM Components").Rows) components.Add(new ZENRERO.Revit.Business.Component(row));

            //
            // sometimes comparison with materials lists needs to know
            // what the options scanning will kick out when run on the XML.
            //
            switch (support)
            {
                case OptionSupport.revitDesignOptions:
                        // The option-support setting is saved as "Revit" before collection, so it
                        // persists in the user settings beyond this call.
                        ZENRERO.Revit.Properties.Settings.Default.OptionsSupport = "Revit";
                        ZENRERO.Revit.Properties.Settings.Default.Save();

                        //
                        // collect the data without options, but allow the guts to deal with options.
                        //
                        foreach (Document innerDoc in myDocs)
                        {
                            foreach (Business.Component component in components)
                            {
                                // Both flags are assigned before every CollectTheConditionedData
                                // call. Job carries lotSpecific, and the third argument is always
                                // null.
                                scanningEngineMain.CollectConditionedData = true;
                                scanningEngineMain.Job = lotSpecific;
                                scanningEngineMain.CollectTheConditionedData(component, innerDoc, null);
                            }
                        }

                        break;
                default:
                        // Any support value other than revitDesignOptions leaves here, before
                        // SumProducts runs and before anything is written to stream_out.
                        return;
            }
            // Summing runs once, after all documents and components are collected, and always
            // receives the host document.
            scanningEngineMain.SumProducts(ref doc);

            //// Handle output based on job or model
            if (lotSpecific) {
                // lotSpecific selects the job writer. Otherwise the model writer is used, with the
                // MainModelKeyword setting as its first argument.
                scanningEngineMain._sendProductsToJobXMLTextWriter(stream_out, ref doc);
            } else {
                scanningEngineMain._sendProductsToXMLTextWriter(Properties.Settings.Default.MainModelKeyword, stream_out, ref doc);
            }
        }
        /// <summary>
        /// Collects all pertinent elements from the Revit model and converts and writes them to the product collection XML format stream.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="stream_out"></param>
        /// <param name="support"></param>
        /// <param name="lotSpecific"></param>
        /// <param name="includeLinks"></param>
        /// <param name="sumQuantities"></param>
        public void Collect_AsBIMPipelineXML(Autodesk.Revit.DB.Document doc, System.IO.Stream stream_out, OptionSupport support, Boolean lotSpecific, Boolean includeLinks, bool sumQuantities = false)
        {
            // Same flow as the overload above, except that loaded linked documents can be scanned
            // too.
            Logger.LogDebug("ElementCollector.Collect_AsBIMPipelineXML", new Dictionary<string, string>() { { "Parameters", "Document doc, System.IO.Stream stream_out, OptionSupport support, bool lotSpecific, bool includeLinks, bool sumQuantities = false" } });
            List<Document> myDocs = new List<Document>();
            if (includeLinks)
            {
                // GetLinkedDocuments returns a new list that replaces the empty one. The host
                // document is appended after it, so links are scanned before the host.
                myDocs = GetLinkedDocuments(doc);
            }
            myDocs.Add(doc);
            foreach (Document innerDoc in myDocs)
            {
                ZENRERO.Revit.Helpers.Utils.UpdateHanding(innerDoc);
            }
            ZENRERO.Revit.ScanningEngine.ElementCollector scanningEngineMain = new ZENRERO.Revit.ScanningEngine.ElementCollector();
            List<ZENRERO.Revit.Business.Component> components = new List<ZENRERO.Revit.Business.Component>();
            foreach (System.Data.DataRow row in DataAccess.Tools.EasyData.FillTable("SELECT * FROM Components").Rows) components.Add(new ZENRERO.Revit.Business.Component(row));

            
            //
            // sometimes comparison with materials lists needs to know
            // what the options scanning will kick out when run on the XML.
            //
            switch (support)
            {
                case OptionSupport.revitDesignOptions:
                    ZENRERO.Revit.Properties.Settings.Default.OptionsSupport = "Revit";
                    ZENRERO.Revit.Properties.Settings.Default.Save();

                    //
                    // collect the data without options, but allow the guts to deal with options.
                    //
                    foreach (Document innerDoc in myDocs)
                    {
                        foreach (Business.Component component in components)
                        {
                            scanningEngineMain.CollectConditionedData = true;
                            scanningEngineMain.Job = lotSpecific;
                            scanningEngineMain.CollectTheConditionedData(component, innerDoc, null);
                        }
                    }
                    
                    break;
                default:
                    // As above, other support values return without writing anything, but the
                    // handing of every listed document, links included, has already been updated
                    // by then.
                    return;
            }
            // Products from the host and all linked documents accumulate in one engine instance,
            // so SumProducts sees them together.
            scanningEngineMain.SumProducts(ref doc);

            //// Handle output based on job/model
            if (lotSpecific){
                scanningEngineMain._sendProductsToJobXMLTextWriter(stream_out, ref doc);

            } else {
                scanningEngineMain._sendProductsToXMLTextWriter(Properties.Settings.Default.MainModelKeyword, stream_out, ref doc);
            }

        }
        /// <summary>
        /// Writes pipeline XML for a caller-chosen component list inside a transaction on the host
        /// document, and that transaction is always rolled back. Unlike the other pipeline
        /// overloads, it does not call UpdateHanding. Collection, summing and writing all happen
        /// while the transaction is open.
        /// </summary>
        public void Collect_AsBIMPipelineXML_Specifically(Autodesk.Revit.DB.Document doc, List<ZENRERO.Revit.Business.Component> categories, System.IO.Stream stream_out, OptionSupport support, Boolean lotSpecific, Boolean includeLinks = false, bool sumQuantities = false)
        {
            Logger.LogDebug("ElementCollector.Collect_AsBIMPipelineXML_Specifically", new Dictionary<string, string>() { { "Parameters", "Document doc, List<Business.Component> categories, System.IO.Stream stream_out, OptionSupport support, bool lotSpecific, bool includeLinks = false, bool sumQuantities = false" } });
            // The transaction is opened on the host document only; linked documents are read
            // outside it.
            using (Transaction t = new Transaction(doc, "UngroupOptions1")){
                t.Start();
                ZENRERO.Revit.ScanningEngine.ElementCollector scanningEngineMain = new ZENRERO.Revit.ScanningEngine.ElementCollector();
                List<Document> myDocs = new List<Document>();
                if (includeLinks)
                {
                    myDocs = GetLinkedDocuments(doc);
                }
                myDocs.Add(doc);
                
                //
                // sometimes comparison with materials lists needs to know
                // what the options scanning will kick out when run on the XML.
                //
                switch (support)
                {
                    // For any other support value nothing is collected or written, and the
                    // transaction is still rolled back below.
                    case OptionSupport.revitDesignOptions:
                        ZENRERO.Revit.Properties.Settings.Default.OptionsSupport = "Revit";
                        ZENRERO.Revit.Properties.Settings.Default.Save();
                        
                        //
                        // collect the data without options, but allow the guts to deal with options.
                        //
                        foreach (Document innerDoc in myDocs)
                        {
                            // categories is iterated as given. An empty list means nothing is
                            // collected, but summing and writing still run.
                            foreach (Business.Component component in categories)
                            {
                                scanningEngineMain.CollectConditionedData = true;
                                scanningEngineMain.Job = lotSpecific;
                                scanningEngineMain.CollectTheConditionedData(component, innerDoc, null);
                            }
                        }

                        // Summing and writing sit inside the revitDesignOptions case, so they are
                        // skipped together with collection for any other support value.
                        scanningEngineMain.SumProducts(ref doc);

                        //// Handle output based on job or model
                        if (lotSpecific) scanningEngineMain._sendProductsToJobXMLTextWriter(stream_out, ref doc);
                        else scanningEngineMain._sendProductsToXMLTextWriter(Properties.Settings.Default.MainModelKeyword, stream_out, ref doc);
                        break;
                }
                
                // RollBack runs after the stream has been written. The output reflects the model
                // as it was inside the transaction, while the document itself returns to its
                // earlier state.
                t.RollBack();
            }
        }
        /// <summary>
        /// Collects as products specifically.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="categories"></param>
        /// <param name="support"></param>
        /// <param name="includeLinks">Whether linked documents should be looked at, or just the document that is active.</param>
        /// <param name="sumQuantities"></param>
        /// <returns></returns>
        public List<ZENRERO.Revit.Business.Product> Collect_AsProducts_Specifically(Autodesk.Revit.DB.Document doc, List<ZENRERO.Revit.Business.Component> categories, OptionSupport support, Boolean lotSpeciic, Boolean includeLinks = false, bool sumQuantities = false)
        {
            // Builds products for the given components only. The transaction wraps collection
            // alone, and SumProducts runs after the rollback.
            Logger.LogDebug("ElementCollector.Collect_AsBIMPipelineXML_Specifically", new Dictionary<string, string>() { { "Parameters", "Document doc, List<Business.Component> categories, OptionSupport support, bool lotSpeciic, bool includeLinks = false, bool sumQuantities = false" } });
            ZENRERO.Revit.ScanningEngine.ElementCollector scanningEngineMain = new ZENRERO.Revit.ScanningEngine.ElementCollector();
            List<Document> myDocs = new List<Document>();
            if (includeLinks)
            {
                myDocs = GetLinkedDocuments(doc);
            }
            myDocs.Add(doc);
            
            // The transaction is started after the links are gathered, on the host document only.
            using (Transaction t = new Transaction(doc, "UngroupOptions1")){
                t.Start();
                //
                // sometimes comparison with materials lists needs to know
                // what the options scanning will kick out when run on the XML.
                //
                switch (support)
                {
                    case OptionSupport.revitDesignOptions:
                        ZENRERO.Revit.Properties.Settings.Default.OptionsSupport = "Revit";
                        ZENRERO.Revit.Properties.Settings.Default.Save();
                        
                        //
                        // collect the data without options, but allow the guts to deal with options.
                        //
                        foreach (Document innerDoc in myDocs)
                        {
                            foreach (Business.Component component in categories)
                            {
                                scanningEngineMain.CollectConditionedData = true;
                                scanningEngineMain.Job = lotSpeciic;
                                scanningEngineMain.CollectTheConditionedData(component, innerDoc, null);
                            }
                        }
                        break;
                }
                // Rolling back before SumProducts means summing works against the document after
                // any collection-time changes are undone.
                t.RollBack();
            }

            // This runs whatever support value was passed, even when the switch matched nothing
            // and no collection took place.
            scanningEngineMain.SumProducts(ref doc);

            //// return the collection.
            var coll = new List<ZENRERO.Revit.Business.Product>();
            // The engine's Products are copied into a new List, so the return type is a List
            // whatever collection type Products has.
            foreach (var prod in scanningEngineMain.Products) coll.Add(prod);
            return coll;
        }
        /// <summary>
        /// Collects as products.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="support"></param>
        /// <param name="includeLinks">Whether linked documents should be looked at, or just the document that is active.</param>
        /// <param name="sumQuantities"></param>
        /// <returns></returns>
        public List<ZENRERO.Revit.Business.Product> Collect_AsProducts(Autodesk.Revit.DB.Document doc, OptionSupport support, Boolean lotSpecific, Boolean includeLinks = false, bool sumQuantities = false)
        {
            // Same as Collect_AsProducts_Specifically, except that components come from every row
            // of the Components table, read inside the transaction.
            Logger.LogDebug("ElementCollector.Collect_AsProducts", null);
            ZENRERO.Revit.ScanningEngine.ElementCollector scanningEngineMain = new ZENRERO.Revit.ScanningEngine.ElementCollector();
            List<Document> myDocs = new List<Document>();
            if (includeLinks)
            {
                myDocs = GetLinkedDocuments(doc);
            }
            myDocs.Add(doc);
            
            using (Transaction t = new Transaction(doc, "UngroupOptions1"))
            {
                t.Start();
                List<ZENRERO.Revit.Business.Component> components = new List<ZENRERO.Revit.Business.Component>();
                foreach (System.Data.DataRow row in DataAccess.Tools.EasyData.FillTable("SELECT * FROM Components").Rows) components.Add(new ZENRERO.Revit.Business.Component(row));
                //
                // sometimes comparison with materials lists needs to know
                // what the options scanning will kick out when run on the XML.
                //
                switch (support)
                {
                    case OptionSupport.revitDesignOptions:
                        ZENRERO.Revit.Properties.Settings.Default.OptionsSupport = "Revit";
                        // These application settings stay saved; the transaction rollback below
                        // undoes only model changes, not them.
                        ZENRERO.Revit.Properties.Settings.Default.Save();

                        
                        //
                        // collect the data without options, but allow the guts to deal with options.
                        //
                        foreach (Document innerDoc in myDocs)
                        {
                            foreach (Business.Component component in components)
                            {
                                scanningEngineMain.CollectConditionedData = true;
                                scanningEngineMain.Job = lotSpecific;
                                scanningEngineMain.CollectTheConditionedData(component, innerDoc, null);
                            }
                        }

                        break;
                }
                // The rollback happens before summing, as in the Specifically variant.
                t.RollBack();
            }
            scanningEngineMain.SumProducts(ref doc);

            //// return the product list
            var coll = new List<ZENRERO.Revit.Business.Product>();
            foreach (var prod in scanningEngineMain.Products) coll.Add(prod);
            return coll;
        }
        /// <summary>
        /// Collects the model as xml (based upon product filter) and
        /// writes it to the stream.
        /// </summary>
        /// <param name="stream_out"></param>
        public void Collect_AsXML(Autodesk.Revit.DB.Document doc, System.IO.Stream stream_out, OptionSupport support, Boolean lotSpecific, bool sumQuantities = false)
        {
            Logger.LogDebug("ElementCollector.Collect_AsXML", null);
            // Only sumQuantities is passed by name, so includeLinks keeps its default of false and
            // only doc is scanned.
            var coll = Collect_AsProducts(doc, support, lotSpecific, sumQuantities: sumQuantities);
            // WriteGenericXML disposes its XmlTextWriter, which also closes stream_out, so the
            // caller cannot write to the stream afterwards.
            WriteGenericXML(coll, stream_out);
        }
        /// <summary>
        ///  Collects the model as xml (based upon product filter) and
        /// writes it to the stream; specifically.
        /// </summary>
        /// <param name="categories"></param>
        /// <param name="stream_out"></param>
        /// <param name="support"></param>
        public void Collect_AsXML_Specifically(Autodesk.Revit.DB.Document doc, List<ZENRERO.Revit.Business.Component> categories, System.IO.Stream stream_out, OptionSupport support, Boolean lotSpecific, bool sumQuantities = false)
        {
            Logger.LogDebug("ElementCollector.Collect_AsXML_Specifically", null);
            // The named argument skips includeLinks here as well, so only doc is scanned for the
            // chosen categories.
            var coll = Collect_AsProducts_Specifically(doc, categories, support, lotSpecific, sumQuantities: sumQuantities);
            WriteGenericXML(coll, stream_out);
        }
        /// <summary>
        /// Collect the model as the virtual as built house and write it as xml.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="stream_out"></param>
        /// <param name="optionScanner"></param>
        /// <param name="configurationName"></param>
        /// <returns></returns>
        public void Collect_AsBuilt_AsXML(Autodesk.Revit.DB.Document doc, System.IO.Stream stream_out, OptionSupport optionScanner, string configurationName)
        {
            Logger.LogDebug("ElementCollector.Collect_AsBuilt_AsXML", new Dictionary<string, string>() { { "Parameters", "Document doc, Stream stream_out, OptionSupport optionScanner, string configurationName" } });
            // The as-built overloads that write XML update handing before collecting; the
            // Collect_AsBuilt_Virtual overloads do not.
            ZENRERO.Revit.Helpers.Utils.UpdateHanding(doc);
            ZENRERO.Revit.ScanningEngine.ElementCollector scanningEngineMain = new ZENRERO.Revit.ScanningEngine.ElementCollector();

            // CollectBeginning fills this local engine. If optionScanner is not revitDesignOptions
            // it collects nothing, and the save step still runs on the untouched engine.
            CollectBeginning(doc, scanningEngineMain, optionScanner);

            //// At this point the data is in place for the solver engine, save the xml and exit !
            scanningEngineMain.SaveSolve_AsBuiltXML(stream_out, ref doc, configurationName);
        }
        public void Collect_AsBuilt_AsXML(Autodesk.Revit.DB.Document doc, OptionSupport optionScanner, ZENRERO.Revit.API.Models.Configuration configuration)
        {
            Logger.LogDebug("ElementCollector.Collect_AsBuilt_AsXML", new Dictionary<string, string>() { { "Parameters", "Document doc, OptionSupport optionScanner, Configuration configuration" } });
            ZENRERO.Revit.Helpers.Utils.UpdateHanding(doc);
            ZENRERO.Revit.ScanningEngine.ElementCollector scanningEngineMain = new ZENRERO.Revit.ScanningEngine.ElementCollector();

            CollectBeginning(doc, scanningEngineMain, optionScanner);
        }
        /// <summary>
        /// Same as the configurationName overload, but a Configuration object is passed to
        /// SaveSolve_AsBuiltXML.
        /// </summary>
        public void Collect_AsBuilt_AsXML(Autodesk.Revit.DB.Document doc, System.IO.Stream stream_out, OptionSupport optionScanner, ZENRERO.Revit.API.Models.Configuration configuration)
        {
            Logger.LogDebug("ElementCollector.Collect_AsBuilt_AsXML", new Dictionary<string, string>() { { "Parameters", "Document doc, Stream stream_out, OptionSupport optionScanner, Configuration configuration" } });
            ZENRERO.Revit.Helpers.Utils.UpdateHanding(doc);
            ZENRERO.Revit.ScanningEngine.ElementCollector scanningEngineMain = new ZENRERO.Revit.ScanningEngine.ElementCollector();

            CollectBeginning(doc, scanningEngineMain, optionScanner);

            scanningEngineMain.SaveSolve_AsBuiltXML(stream_out, ref doc, configuration);
        }
        /// <summary>
        /// The only as-built overload that forwards includeLinks to CollectBeginning, so loaded
        /// linked documents can contribute products.
        /// </summary>
        public void Collect_AsBuilt_AsXML(Autodesk.Revit.DB.Document doc, System.IO.Stream stream_out, OptionSupport optionScanner, ZENRERO.Revit.API.Models.Configuration configuration, Boolean includeLinks)
        {
            Logger.LogDebug("ElementCollector.Collect_AsBuilt_AsXML", new Dictionary<string, string>() { { "Parameters", "Document doc, Stream stream_out, OptionSupport optionScanner, Configuration configuration, bool includeLinks" } });
            ZENRERO.Revit.Helpers.Utils.UpdateHanding(doc);
            ZENRERO.Revit.ScanningEngine.ElementCollector scanningEngineMain = new ZENRERO.Revit.ScanningEngine.ElementCollector();

            CollectBeginning(doc, scanningEngineMain, optionScanner, includeLinks);

            scanningEngineMain.SaveSolve_AsBuiltXML(stream_out, ref doc, configuration);
        }
        public void Collect_AsBuilt_AsXML(Autodesk.Revit.DB.Document doc, System.IO.Stream stream_out, OptionSupport optionScanner, ZENRERO.Revit.API.Models.Configuration configuration, String houseName, String houseCode)
        {
            Logger.LogDebug("ElementCollector.Collect_AsBuilt_AsXML", new Dictionary<string, string>() { { "Parameters", "Document doc, Stream stream_out, OptionSupport optionScanner, Configuration configuration, string houseName, string houseCode" } });
            ZENRERO.Revit.Helpers.Utils.UpdateHanding(doc);
            ZENRERO.Revit.ScanningEngine.ElementCollector scanningEngineMain = new ZENRERO.Revit.ScanningEngine.ElementCollector();

            CollectBeginning(doc, scanningEngineMain, optionScanner);

            scanningEngineMain.SaveSolve_AsBuiltXML(stream_out, ref doc, configuration, houseName, houseCode);
        }
        /// <summary>
        /// Each extra string is forwarded unchanged to the matching SaveSolve_AsBuiltXML overload;
        /// this method adds no handling of its own.
        /// </summary>
        public void Collect_AsBuilt_AsXML(Autodesk.Revit.DB.Document doc, System.IO.Stream stream_out, OptionSupport optionScanner, ZENRERO.Revit.API.Models.Configuration configuration, String houseName, String houseCode, String seriesName, String source)
        {
            Logger.LogDebug("ElementCollector.Collect_AsBuilt_AsXML", new Dictionary<string, string>() { { "Parameters", "Document doc, Stream stream_out, OptionSupport optionScanner, Configuration configuration, string houseName, string houseCode, string seriesName, string source" } });
            ZENRERO.Revit.Helpers.Utils.UpdateHanding(doc);
            ZENRERO.Revit.ScanningEngine.ElementCollector scanningEngineMain = new ZENRERO.Revit.ScanningEngine.ElementCollector();

            CollectBeginning(doc, scanningEngineMain, optionScanner);

            scanningEngineMain.SaveSolve_AsBuiltXML(stream_out, ref doc, configuration, houseName, houseCode, seriesName, source);
        }
        /// <summary>
        /// This is the overload that allows model override of version.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="stream_out"></param>
        /// <param name="optionScanner"></param>
        /// <param name="configuration"></param>
        /// <param name="houseName"></param>
        /// <param name="houseCode"></param>
        /// <param name="seriesName"></param>
        /// <param name="source"></param>
        /// <param name="version"></param>
        public void Collect_AsBuilt_AsXML(Autodesk.Revit.DB.Document doc, System.IO.Stream stream_out, OptionSupport optionScanner, ZENRERO.Revit.API.Models.Configuration configuration, String houseName, String houseCode, String seriesName, String source, String version)
        {
            Logger.LogDebug("ElementCollector.Collect_AsBuilt_AsXML", new Dictionary<string, string>() { { "Parameters", "Document doc, Stream stream_out, OptionSupport optionScanner, Configuration configuration, string houseName, string houseCode, string seriesName, string source, string version" } });
            ZENRERO.Revit.Helpers.Utils.UpdateHanding(doc);
            ZENRERO.Revit.ScanningEngine.ElementCollector scanningEngineMain = new ZENRERO.Revit.ScanningEngine.ElementCollector();

            CollectBeginning(doc, scanningEngineMain, optionScanner);

            // version is passed to SaveSolve_AsBuiltXML with the other strings; this method does
            // not read it.
            scanningEngineMain.SaveSolve_AsBuiltXML(stream_out, ref doc, configuration, houseName, houseCode, seriesName, source, version);
        }
        /// <summary>
        /// Collect the model as the virtual as built house.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="optionScanner"></param>
        /// <param name="configurationName"></param>
        /// <returns></returns>
        public ZENRERO.Revit.API.Models.asbuilthouse Collect_AsBuilt_Virtual(Autodesk.Revit.DB.Document doc, OptionSupport optionScanner, string configurationName)
        {
            // Builds the as-built house object in memory instead of writing to a stream, through
            // the same CollectBeginning step.
            Logger.LogDebug("ElementCollector.Collect_AsBuilt_Virtual", new Dictionary<string, string>() { { "Parameters", "Document doc, OptionSupport optionScanner, string configurationName" } });
            ZENRERO.Revit.ScanningEngine.ElementCollector scanningEngineMain = new ZENRERO.Revit.ScanningEngine.ElementCollector();
            
            CollectBeginning(doc, scanningEngineMain, optionScanner);

            return scanningEngineMain.SaveSolve_AsBuiltVirtual(ref doc, configurationName);
        }
        public ZENRERO.Revit.API.Models.asbuilthouse Collect_AsBuilt_Virtual(Autodesk.Revit.DB.Document doc, OptionSupport optionScanner, ZENRERO.Revit.API.Models.Configuration configuration)
        {
            Logger.LogDebug("ElementCollector.Collect_AsBuilt_Virtual", new Dictionary<string, string>() { { "Parameters", "Document doc, OptionSupport optionScanner, Configuration configuration" } });
            ZENRERO.Revit.ScanningEngine.ElementCollector scanningEngineMain = new ZENRERO.Revit.ScanningEngine.ElementCollector();
            
            CollectBeginning(doc, scanningEngineMain, optionScanner);

            // The result of the engine's virtual save is returned directly; the Configuration
            // object replaces the configuration name of the overload above.
            return scanningEngineMain.SaveSolve_AsBuiltVirtual(ref doc, configuration);
        }
        public ZENRERO.Revit.API.Models.asbuilthouse Collect_AsBuilt_Virtual(Autodesk.Revit.DB.Document doc, OptionSupport optionScanner, ZENRERO.Revit.API.Models.Configuration configuration, String houseName, String houseCode)
        {
            Logger.LogDebug("ElementCollector.Collect_AsBuilt_Virtual", new Dictionary<string, string>() { { "Parameters", "Document doc, OptionSupport optionScanner, Configuration configuration, string houseName, string houseCode" } });
            ZENRERO.Revit.ScanningEngine.ElementCollector scanningEngineMain = new ZENRERO.Revit.ScanningEngine.ElementCollector();

            CollectBeginning(doc, scanningEngineMain, optionScanner);

            return scanningEngineMain.SaveSolve_AsBuiltVirtual(ref doc, configuration, houseName, houseCode);
        }
        public ZENRERO.Revit.API.Models.asbuilthouse Collect_AsBuilt_Virtual(Autodesk.Revit.DB.Document doc, OptionSupport optionScanner, ZENRERO.Revit.API.Models.Configuration configuration, String houseName, String houseCode, String seriesName, String source)
        {
            Logger.LogDebug("ElementCollector.Collect_AsBuilt_Virtual", new Dictionary<string, string>() { { "Parameters", "Document doc, OptionSupport optionScanner, Configuration configuration, string houseName, string houseCode, string seriesName, string source" } });
            ZENRERO.Revit.ScanningEngine.ElementCollector scanningEngineMain = new ZENRERO.Revit.ScanningEngine.ElementCollector();

            CollectBeginning(doc, scanningEngineMain, optionScanner);
            
            return scanningEngineMain.SaveSolve_AsBuiltVirtual(ref doc, configuration, houseName, houseCode, seriesName, source);
        }
        /// <summary>
        /// This is the overload that allows model override of version.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="optionScanner"></param>
        /// <param name="configuration"></param>
        /// <param name="houseName"></param>
        /// <param name="houseCode"></param>
        /// <param name="seriesName"></param>
        /// <param name="source"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public ZENRERO.Revit.API.Models.asbuilthouse Collect_AsBuilt_Virtual(Autodesk.Revit.DB.Document doc, OptionSupport optionScanner, ZENRERO.Revit.API.Models.Configuration configuration, String houseName, String houseCode, String seriesName, String source, String version)
        {
            Logger.LogDebug("ElementCollector.Collect_AsBuilt_Virtual", new Dictionary<string, string>() { { "Parameters", "Document doc, OptionSupport optionScanner, Configuration configuration, string houseName, string houseCode, string seriesName, string source, string version" } });
            ZENRERO.Revit.ScanningEngine.ElementCollector scanningEngineMain = new ZENRERO.Revit.ScanningEngine.ElementCollector();

            CollectBeginning(doc, scanningEngineMain, optionScanner);
            
            // All strings, version included, pass straight through to SaveSolve_AsBuiltVirtual.
            return scanningEngineMain.SaveSolve_AsBuiltVirtual(ref doc, configuration, houseName, houseCode, seriesName, source, version);
        }
        /// <summary>
        /// The logic for collecting products and selecting them based upon revit design options.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="scanningEngineMain"></param>
        /// <param name="optionScanner"></param>
        /// <param name="includeLinks">Whether linked documents should be looked at, or just the document that is active.</param>
        internal void CollectBeginning(Autodesk.Revit.DB.Document doc, ZENRERO.Revit.ScanningEngine.ElementCollector scanningEngineMain, OptionSupport optionScanner, bool includeLinks = false)
        {
            // Does nothing unless optionScanner is revitDesignOptions. On that path it overwrites
            // the option-support setting, then scans the host and optional linked documents for
            // every component from ComponentsManager. Finally it sums the products and passes them
            // through the quantities event.
            Logger.LogDebug("ElementCollector.CollectBeginning", null);
            if (optionScanner == OptionSupport.revitDesignOptions)
            {
                // This path uses the OptionSupportSettings helper rather than assigning
                // Settings.Default directly, as the pipeline methods do.
                ZENRERO.Revit.Helpers.Utils.OptionSupportSettings.OverwriteOptionSupportSetting("Revit");
                List<Document> myDocs = new List<Document>();
                if (includeLinks)
                {
                    myDocs = GetLinkedDocuments(doc);
                }
                // Links come first and the host document last, the same order as in the pipeline
                // methods.
                myDocs.Add(doc);

                scanningEngineMain.CollectConditionedData = true;
                // On this path Job is always true whatever the caller wants, and both flags are
                // set once, before the loops.
                scanningEngineMain.Job = true;
                foreach (Document innerDoc in myDocs)
                {
                    // ComponentsManager.GetAll is called again for each document, so the component
                    // objects are rebuilt per document.
                    foreach (DataRow componentSettingRow in DataAccess.ComponentsManager.GetAll().Rows)
                    {
                        // Each row is wrapped in a new Business.Component and handed straight to
                        // the engine for the current document, with a null third argument.
                        Business.Component model = new ZENRERO.Revit.Business.Component(componentSettingRow);
                        scanningEngineMain.CollectTheConditionedData(model, innerDoc, null);
                    }
                }
                // After summing, the products pass through this class's _quantitiesAvailable
                // event, not one on the engine, and the result replaces Products. The constructor
                // always subscribes MaterialCollection_ready, so the event has at least one
                // handler here. With more handlers, the multicast delegate returns the last
                // handler's list.
                scanningEngineMain.SumProducts(ref doc);               

                //// Run the Quantity collection event assuming it has been initialized.
                scanningEngineMain.Products = _quantitiesAvailable(scanningEngineMain.Products.ToList()).ToProducts();
            }
        }
        /// <summary>
        /// Call into Pipeline for the structural house options
        /// </summary>
        /// <param name="_houseId"></param>
        /// <returns></returns>
        public ObservableCollection<Pipeline.SharedLib.SharedStructuralHouseOption> GetPipelineHouseOptions(String _houseId)
        {
            Logger.LogDebug("ElementCollector.GetPipelineHouseOptions", null);
            // A direct pass-through: the house id is forwarded unchanged and the result is not
            // cached.
            return Revit.PipelineAPI.Pipeline.GetStructuralHouseOptions(_houseId);
        }

        /// <summary>
        /// Handle the event raised when material quantities are available.
        /// </summary>
        /// <param name="quantities">List of <see cref="Business.Product"/>.</param>
        /// <returns></returns>
        private List<Business.Product> MaterialCollection_ready(List<Business.Product> quantities)
        {
            Logger.LogDebug("ElementCollector.MaterialCollection_ready", null);
            // Returns the same list it receives, so by default the event leaves the summed
            // products as they are.
            return quantities;
        }

        /// <summary>
        /// Write xml file based on generic product collection.
        /// </summary>
        /// <param name="result">A list of products</param>
        /// <param name="stream_out">The stream being written into</param>
        private void WriteGenericXML(List<ZENRERO.Revit.Business.Product> result, System.IO.Stream stream_out)
        {
            // Writes one productCollection root with a fixed version attribute and one product
            // element per non-null item. Every null text field is written as an empty element, so
            // each product has the same child elements. condition and product_groups are always
            // present and are left empty when ProductCondition or VREZGroups is null. For example,
            // an item named Door with a null Quantity and no condition gives a product named Door
            // with an empty product_quantity and an empty condition.
            Logger.LogDebug("ElementCollector.WriteGenericXML", null);
            // Instantiate the writer
            using (XmlTextWriter writer = new XmlTextWriter(stream_out, Encoding.UTF8))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("productCollection");
                writer.WriteAttributeString("version", "1.0.0");

                foreach (Business.Product item in result)
                {
                    // Null items are skipped, so there can be fewer product elements than
                    // result.Count.
                    if (item != null)
                    {
                        // product
                        writer.WriteStartElement("product");
                        writer.WriteAttributeString("name", (item.Name == null) ? "" : item.Name);
                        writer.WriteElementString("product_description", (item.Desc == null) ? "" : item.Desc);
                        writer.WriteElementString("product_quantity", (item.Quantity == null) ? "" : item.Quantity);
                        writer.WriteElementString("product_unit", (item.Unit == null) ? "" : item.Unit);

                        // product unique identifier
                        writer.WriteElementString("product_uniqueId", (item.UniqueId == null) ? "" : item.UniqueId);
                        
                        // product option name
                        writer.WriteElementString("product_optionName", (item.OptionName == null) ? "" : item.OptionName);

                        // product option group
                        writer.WriteElementString("product_optionGroup", (item.OptionGroup == null) ? "" : item.OptionGroup);

                        // product parameter name
                        writer.WriteElementString("product_parameterName", (item.ParameterName == null) ? "" : item.ParameterName);

                        // product parameter value
                        writer.WriteElementString("product_parameterValue", (item.ParameterValue == null) ? "" : item.ParameterValue);

                        // product category
                        writer.WriteElementString("product_category", (item.Category == null) ? "" : item.Category);

                        // condition
                        writer.WriteStartElement("condition");
                        if (item.ProductCondition != null)
                        {
                            writer.WriteElementString("condition_name", (item.ProductCondition.Name == null) ? "" : item.ProductCondition.Name);
                            writer.WriteElementString("condition_description", (item.ProductCondition.Desc == null) ? "" : item.ProductCondition.Desc);
                            writer.WriteElementString("condition_quantity", (item.ProductCondition.Quantity == null) ? "" : item.ProductCondition.Quantity);
                            // Round is written through ToString rather than with the empty-string
                            // fallback the text fields use.
                            writer.WriteElementString("condition_round", item.ProductCondition.Round.ToString());
                        }
                        writer.WriteEndElement(); // end condition

                        // product_name_group
                        writer.WriteStartElement("product_groups");
                        if (item.VREZGroups != null)
                        {
                            foreach (String prodName in item.VREZGroups)
                            {
                                // A null group name becomes an empty product_group_name element
                                // rather than being dropped, so the element count matches the
                                // VREZGroups count.
                                writer.WriteElementString("product_group_name", (prodName == null) ? "" : prodName);
                            }
                        }
                        writer.WriteEndElement(); // end product_name_group

                        writer.WriteEndElement(); // product
                    }
                }

                writer.WriteEndElement(); // productCollection
            };
        }
        private static List<Document> GetLinkedDocuments(Document doc)
        {
            // Finds every link instance in the host document and returns the documents of those
            // whose link type reports Loaded, so unloaded links are left out. A link type used by
            // several instances contributes its document once per instance.
            Logger.LogDebug("ElementCollector.GetLinkedDocuments", null);
            List<Document> linkDocuments = new List<Document>();
            FilteredElementCollector links = new FilteredElementCollector(doc);
            // Both the category filter and the class filter are applied, and the result is
            // materialized with ToElements before the loop.
            IList<Element> rliList = links.OfCategory(BuiltInCategory.OST_RvtLinks).OfClass(typeof(RevitLinkInstance)).ToElements();
            foreach (Element elem in rliList)
            {
                RevitLinkInstance rli = elem as RevitLinkInstance;
                // Load status is read from the link type, found through the instance's type id,
                // not from the instance itself.
                RevitLinkType rlty = doc.GetElement(elem.GetTypeId()) as RevitLinkType;
                if (rlty.GetLinkedFileStatus() == LinkedFileStatus.Loaded)
                {
                    linkDocuments.Add(rli.GetLinkDocument());
                }
            }
            // The returned list holds only linked documents; callers append the host document
            // themselves.
            return linkDocuments;
        }
        /// <summary>
        /// An enumeration of the possible types of OPTION SUPPORT.
        /// </summary>
        public enum OptionSupport { revitDesignOptions };
    }
}
