/*
 * Collects Revit elements for one component category, narrows them through conditions, and passes
 * the survivors on to product or selection code. The constructor loads the component, condition,
 * scanning-option and level-alias tables into shared App.thisApp fields and builds name lookups
 * for categories, parameter aliases and room abbreviations. The component entry points build a
 * linked list in two stages: Main Model workset elements first, then design-option elements
 * prepended in front of them. That list is then run through populateDataGridWithValidElements or
 * populateSelectWithValidElements, which turn conditions into Godel assets and whittle the list.
 * Condition, Job and ActiveConditionGroups are instance state read during collection, so set them
 * before calling an entry point.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using Autodesk.Revit.DB;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.DataAccess;

namespace ZENRERO.Revit.ScanningEngine
{
    public partial class ElementCollector
    {
        #region Fields (10)

        #region Private Fields (9)

        private static string _lastFileGenerated = null;
        private Products _products = new Products();
        private List<Element> uniqueElems = new List<Element>();

        private bool _collectConditionedData = false;
        /// <summary>
        /// The single condition applied when collection runs with DoAllActiveConditions false, as
        /// CollectPreview does when no condition list is given.
        /// </summary>
        private Condition _condition = null;
        /// <summary>
        /// When true, design-option collection skips non-primary options; when false, every design
        /// option in the document is collected.
        /// </summary>
        private bool _job = false;

        /// <summary>
        /// Head of the linked list from the latest component collection, stored after design-option
        /// elements have been prepended but before any condition filtering.
        /// </summary>
        private LL_Elements collectedElements = null;
        /// <summary>
        /// Set by the component overload of CollectTheConditionedData and read by
        /// populateDataGridWithValidElements when neither a single condition nor a condition list
        /// is given; it keeps its value between calls.
        /// </summary>
        private List<ConditionGroup> ActiveConditionGroups = null;
        /// <summary>
        /// Maps each BuiltInCategory enum name to its value, so text category names from the
        /// component tables can become Revit filters.
        /// </summary>
        private Dictionary<string, BuiltInCategory> RevitCategories = new Dictionary<string, BuiltInCategory>();
        /// <summary>
        /// Keyed by the pair (component category, alias) and holding the parameter name; the
        /// category comes from ComponentsManager.GetCategory for the row's Components_Id.
        /// </summary>
        private Dictionary<Tuple<string, string>, string> ParameterAliases = new Dictionary<Tuple<string, string>, string>();

        /// <summary>
        /// Maps a room name to its abbreviation, filled once from the room abbreviations table.
        /// </summary>
        private Dictionary<string, string> RoomAbbreviations = new Dictionary<string, string>();
        #endregion Private Fields


        private List<Product> _fullProducts = new List<Product>();

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Loads every lookup this collector needs up front, so the collection methods do no
        /// further table reads except the active-condition lookup.
        /// </summary>
        internal ElementCollector()
        {
            // These four tables are stored on App.thisApp, so each new collector replaces the
            // shared copies; _collectTheConditionedData and the active-condition lookup later read
            // dtComponents and dtActiveConditions from there.
            App.thisApp.dtComponents = DataAccess.ComponentsManager.GetComponents();
            App.thisApp.dtActiveConditions = DataAccess.ConditionsManager.GetActiveConditions();
            App.thisApp.dtScanningOptions = DataAccess.ScanningOptionsManager.GetAllScanningOptions();

            App.thisApp.dtLevelAlias = DataAccess.LevelAliasManager.GetAll();

            // The keys are the enum's ToString names, such as "OST_Walls", which must match the
            // builtInCategoryText strings passed to the retrieval methods.
            foreach (BuiltInCategory i in Enum.GetValues(typeof(BuiltInCategory)))
            {
                RevitCategories.Add(i.ToString(), i);
            }

            // Dictionary.Add throws on a repeated key, so each (category, alias) pair must appear
            // only once in the alias table.
            foreach (DataRow row in DataAccess.ParameterAliasManager.GetAll().Rows)
            {
                ParameterAliases.Add(new Tuple<string, string>(DataAccess.ComponentsManager.GetCategory(Convert.ToInt32(row["Components_Id"])), Convert.ToString(row["ParameterAlias_Alias"])), Convert.ToString(row["ParameterAlias_Parameter"]));
            }

            // As above, a room name repeated in the table would make Add throw and stop
            // construction.
            foreach (DataRow row in DataAccess.RoomAbbreviationsManager.GetAll().Rows)
            {
                RoomAbbreviations.Add(Convert.ToString(row["RoomAbbreviations_Name"]), Convert.ToString(row["RoomAbbreviations_Abbreviation"]));
            }
        }

        #endregion Constructors

        #region Properties (5)

        internal bool CollectConditionedData { get => _collectConditionedData; set => _collectConditionedData = value; }

        internal Condition Condition { get => _condition; set => _condition = value; }

        public Products Products { get => _products; set => _products = value; }

        internal bool Job { get => _job; set => _job = value; }

        public List<Product> FullProducts { get => _fullProducts; set => _fullProducts = value; }
        #endregion Properties

        #region Methods (12)

        /// <summary>
        /// With no condition list, the preview tests only the single Condition property; with a
        /// list, that list replaces the user's active conditions.
        /// </summary>
        internal void CollectPreview(Component cmp, Autodesk.Revit.DB.Document _doc, LL_Conditions? conditionsToProcess = null)
        {
            Logger.LogDebug("ElementCollector.CollectPreview");
            if (conditionsToProcess == null)
            {
                // Passing false routes filtering through _condition alone.
                this.collectQualifyingElementsAndFilterThroughConditions(
                    cmp,
                    ref _doc,
                    false);
            }
            else
            {
                // Passing true together with the list makes populateDataGridWithValidElements use
                // the list instead of the active conditions from the database.
                this.collectQualifyingElementsAndFilterThroughConditions(
                    cmp,
                    ref _doc,
                    true,
                    conditionsToProcess);
            }
        }

        /// <summary>
        /// Runs the same two-stage collection as a preview, but hands the results to
        /// GetElementsOnPassedConditionals instead of forming products.
        /// </summary>
        internal void CollectSelectPreview(Component cmp, Autodesk.Revit.DB.Document _doc, LL_Conditions conditionsToProcess)
        {
            Logger.LogDebug("ElementCollector.CollectSelectPreview");
            collectSelectQualifyingElementsAndFilterThroughConditions(
                    cmp,
                    ref _doc,
                    conditionsToProcess);
        }

        /// <summary>
        /// Filters a component's elements through the active conditions, limited by the given
        /// condition groups.
        /// </summary>
        internal void CollectTheConditionedData(Component cmp, Autodesk.Revit.DB.Document _doc, List<ConditionGroup> _conditiongroups = null)
        {
            Logger.LogDebug("ElementCollector.CollectTheConditionedData");
            // Stored on the instance because the groups are read further down the call chain, in
            // populateDataGridWithValidElements, rather than passed along.
            ActiveConditionGroups = _conditiongroups;
            this.collectQualifyingElementsAndFilterThroughConditions(
                cmp,
                ref _doc,
                true);
        }

        /// <summary>
        /// Works from elements the caller already has; each element goes through the condition
        /// filter on its own, as a one-item list.
        /// </summary>
        internal void CollectTheConditionedData(IEnumerable<Element> elements, Autodesk.Revit.DB.Document _doc)
        {
            Logger.LogDebug("ElementCollector.CollectTheConditionedData");
            foreach (Element element in elements)
            {
                _collectTheConditionedData(
                    element,
                    ref _doc);
            }
        }

        /// <summary>
        /// Shared path for the component entry points: Main Model elements, then design-option
        /// elements, then condition filtering.
        /// </summary>
        private void collectQualifyingElementsAndFilterThroughConditions(
            Component cmp,
            ref Autodesk.Revit.DB.Document _doc,
            bool DoAllActiveConditions= true,
            LL_Conditions conditionsToProcess =null)
        {
            Logger.LogDebug("ElementCollector.collectQualifyingElementsAndFilterThroughConditions");
            LL_Elements qualifyingElems = null;

            // qualifyingElems starts as null and is filled through the ref parameter.
            this.SetupFilterAndRetrieveQualifyingElements_MainModel(
                cmp.Name,
                ref _doc,
                ref qualifyingElems, cmp.BuiltInCategory);

            // The options stage receives the Main Model list and returns a new head with option
            // elements in front; its result must replace qualifyingElems.
            qualifyingElems = this.SetupFilterAndRetrieveQualifyingElements_Options(
                cmp.Name, ref _doc, qualifyingElems, cmp.BuiltInCategory);

            // Saved before filtering, so collectedElements holds every qualifying element, not
            // only those that pass the conditions.
            collectedElements = qualifyingElems;

            //filter the elements through the active conditions
            if (DoAllActiveConditions)
            {
                // No single condition is passed, so the conditions come from conditionsToProcess
                // if given, otherwise from the active conditions for this component.
                this.populateDataGridWithValidElements(
                    ref qualifyingElems,
                    cmp.Name,
                    ref _doc,
                    null,
                    conditionsToProcess);
            }
            else
            {
                // _condition may be null, in which case the active conditions are used after all.
                this.populateDataGridWithValidElements(
                    ref qualifyingElems,
                    cmp.Name,
                    ref _doc,
                    _condition);
            }
        }

        /// <summary>
        /// Same collection as collectQualifyingElementsAndFilterThroughConditions, but it does not
        /// store collectedElements and always filters through the given condition list.
        /// </summary>
        private void collectSelectQualifyingElementsAndFilterThroughConditions(
            Component cmp,
            ref Autodesk.Revit.DB.Document _doc,
            LL_Conditions conditionsToProcess
            )
        {
            Logger.LogDebug("ElementCollector.collectSelectQualifyingElementsAndFilterThroughConditions");
            LL_Elements qualifyingElems = null;

            SetupFilterAndRetrieveQualifyingElements_MainModel(
                cmp.Name,
                ref _doc,
                ref qualifyingElems, cmp.BuiltInCategory);

            qualifyingElems = this.SetupFilterAndRetrieveQualifyingElements_Options(
                cmp.Name, ref _doc, qualifyingElems, cmp.BuiltInCategory);

            //filter the elements through the active conditions
            this.populateSelectWithValidElements(
                ref qualifyingElems,
                cmp.Name,
                ref _doc,
                conditionsToProcess);
        }

        /// <summary>
        /// Finds the component type text for the element's category and, when one exists, filters
        /// the element through the conditions for that type.
        /// </summary>
        private void _collectTheConditionedData(
            Element elem,
            ref Autodesk.Revit.DB.Document _doc,
            bool  DoAllActiveConditions=true)
        {
            Logger.LogDebug("ElementCollector._collectTheConditionedData");
            //build a new list we'll reuse elsewhere in this function.  It's basically the same as the list built from the passed FilteredData, we are just using this to reduce the amount of algorithmic redundancy for building either scenario.
            LL_Elements qualifyingElems = new LL_Elements(elem);

            // The category id is cast to BuiltInCategory so its enum name can be compared with the
            // Components_OST column.
            BuiltInCategory elemCategory = (BuiltInCategory)elem.Category.Id.Value();
            string elemCategoryText = "";

            // Takes the Components_Type of the first row whose Components_OST equals the enum
            // name; for OST_Doors, for example, the first row holding "OST_Doors" supplies the
            // type text.
            foreach (DataRow row in App.thisApp.dtComponents.Rows)
            {
                if (Convert.ToString(row["Components_OST"]) == elemCategory.ToString())
                {
                    elemCategoryText = Convert.ToString(row["Components_Type"]);
                    break;
                }
            }
            // Elements whose category has no component row are skipped without error.
            if (!String.IsNullOrEmpty(elemCategoryText))
            {
                // The public overload never passes the flag, so this branch always uses the active
                // conditions for the type.
                if (DoAllActiveConditions)
                    this.populateDataGridWithValidElements(
                        ref qualifyingElems,
                        elemCategoryText,
                        ref _doc);

                else
                    this.populateDataGridWithValidElements(
                        ref qualifyingElems,
                        elemCategoryText,
                        ref _doc,
                        _condition);
            }
        }

        /// <summary>
        /// Collects the elements on the "Main Model" workset for one component and prepends each
        /// one to QualifyingElements.
        /// </summary>
        private void SetupFilterAndRetrieveQualifyingElements_MainModel
            (string category,
            ref Autodesk.Revit.DB.Document _doc,
            ref LL_Elements QualifyingElements,
            string builtInCategoryText)
        {
            Logger.LogDebug("ElementCollector.SetupFilterAndRetrieveQualifyingElements_MainModel");
            // Builds a rule that keeps only elements whose workset name parameter equals "Main
            // Model" exactly.
            var parameterProvider =
                new ParameterValueProvider(new ElementId(BuiltInParameter.WORKSET_NAME));
            var valueEvaluator = new FilterStringEquals();
            var matchStringRule =
                new FilterStringRule(parameterProvider, valueEvaluator, "Main Model");
            var filter = new ElementParameterFilter(matchStringRule);

            IList<Element> _elems;

            FilteredElementCollector collector;

            // Groups are collected as GroupType elements with no workset filter.
            if (category == "Groups")
            {
                collector = new FilteredElementCollector(_doc)
                    .OfClass(typeof(GroupType));
            }
            else if (category == "Walls")
            {
                collector = new FilteredElementCollector(_doc)
                    .OfClass(typeof(Wall))
                    .WherePasses(filter);
            }
            else if (category == "Roof")
            {
                collector = new FilteredElementCollector(_doc)
                    .OfClass(typeof(RoofBase))
                    .WherePasses(filter);
            }
            else if (category == "Wall Sweeps")
            {
                collector = new FilteredElementCollector(_doc)
                    .OfClass(typeof(WallSweep))
                    .WhereElementIsNotElementType()
                    .WherePasses(filter);
            }
            else if (category == "Parts")
            {
                collector = new FilteredElementCollector(_doc)
                    .OfClass(typeof(Part))
                    .WherePasses(filter);
            }
            else
            {
                // Any other component is collected by the category named in builtInCategoryText; a
                // name missing from RevitCategories throws KeyNotFoundException.
                collector = new FilteredElementCollector(_doc)
                    .OfCategory(RevitCategories[builtInCategoryText])
                    .WhereElementIsNotElementType()
                    .WherePasses(filter);
            }

            _elems = collector.ToElements();

            IList<Element> _modelLines = new List<Element>();

            // For Model Lines, only elements whose runtime type is one of the five model curve
            // classes below are kept.
            if (category == "Model Lines")
            {
                foreach (Element element in _elems)
                {
                    switch (element.GetType().Name)
                    {
                        case ("ModelLine"):
                            _modelLines.Add(element);
                            break;

                        case ("ModelArc"):
                            _modelLines.Add(element);
                            break;

                        case ("ModelEllipse"):
                            _modelLines.Add(element);
                            break;

                        case ("ModelHermiteSpline"):
                            _modelLines.Add(element);
                            break;

                        case ("ModelNurbSpline"):
                            _modelLines.Add(element);
                            break;
                    }
                }
                _elems = _modelLines;
            }
            #region new
            // Each element is pushed onto the head, so the list ends up in reverse collector
            // order: A, B, C gives C→B→A, followed by any nodes that were already in
            // QualifyingElements.
            if (_elems.Count > 0)
            {
                foreach (Element elem in _elems)
                {
                    if (QualifyingElements != null)
                    {
                        LL_Elements elements = new LL_Elements(elem);
                        elements.link = QualifyingElements;
                        QualifyingElements = elements;
                    }
                    else
                    {
                        QualifyingElements = new LL_Elements(elem);
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Same workset collection as SetupFilterAndRetrieveQualifyingElements_MainModel, but it
        /// leaves out elements already represented in _countedProducts.
        /// </summary>
        private void SetupFilterAndRetrieveUniqueQualifyingElements_MainModel
            (string category,
            ref Autodesk.Revit.DB.Document _doc,
            ref LL_Elements QualifyingElements,
            string builtInCategoryText,
            ObservableCollection<Product> _countedProducts)
        {
            Logger.LogDebug("ElementCollector.SetupFilterAndRetrieveUniqueQualifyingElements_MainModel");
            var parameterProvider =
                new ParameterValueProvider(new ElementId(BuiltInParameter.WORKSET_NAME));
            var valueEvaluator = new FilterStringEquals();
            var matchStringRule =
                new FilterStringRule(parameterProvider, valueEvaluator, "Main Model");
            var filter = new ElementParameterFilter(matchStringRule);

            IList<Element> _elems;
            FilteredElementCollector collector;

            if (category == "Groups")
            {
                collector = new FilteredElementCollector(_doc)
                    .OfClass(typeof(GroupType));
            }
            else if (category == "Walls")
            {
                collector = new FilteredElementCollector(_doc)
                    .OfClass(typeof(Wall))
                    .WherePasses(filter);
            }
            else if (category == "Roof")
            {
                collector = new FilteredElementCollector(_doc)
                    .OfClass(typeof(RoofBase))
                    .WherePasses(filter);
            }
            else if (category == "Wall Sweeps")
            {
                collector = new FilteredElementCollector(_doc)
                    .OfClass(typeof(WallSweep))
                    .WhereElementIsNotElementType()
                    .WherePasses(filter);
            }
            else if (category == "Parts")
            {
                collector = new FilteredElementCollector(_doc)
                    .OfClass(typeof(Part))
                    .WherePasses(filter);

                IList<Element> partElements = collector.ToElements();
                foreach (Element elem in partElements)
                {
                    BoundingBoxXYZ boundingBox = elem.get_BoundingBox(_doc.ActiveView);
                }
            }
            else
            {
                collector = new FilteredElementCollector(_doc)
                    .OfCategory(RevitCategories[builtInCategoryText])
                    .WhereElementIsNotElementType()
                    .WherePasses(filter);
            }

            _elems = collector.ToElements();

            // Need to collect the elements at this point and filter out any elements that match a counted product's Id

            IList<Element> _modelLinesEtc = new List<Element>();

            // An element is dropped when its Id string equals a counted product's UniqueId; with
            // ids 101 and 102 and one product whose UniqueId is "101", only 102 stays.
            foreach (Element elem in _elems)
            {

                bool elementMatch = false;

                foreach (Product elemOfInterest in _countedProducts)
                {
                    if (elem.Id.ToString() == elemOfInterest.UniqueId)
                    {
                        elementMatch = true;
                        break;
                    }
                }

                if (!elementMatch)
                {
                    _modelLinesEtc.Add(elem);
                }
            }
            IList<Element> _modelLines = new List<Element>();

            // The Model Lines curve-type filter runs after the counted-product exclusion, on the
            // remaining elements.
            if (category == "Model Lines")
            {
                foreach (Element element in _modelLinesEtc)
                {
                    switch (element.GetType().Name)
                    {
                        case ("ModelLine"):
                            _modelLines.Add(element);
                            break;

                        case ("ModelArc"):
                            _modelLines.Add(element);
                            break;

                        case ("ModelEllipse"):
                            _modelLines.Add(element);
                            break;

                        case ("ModelHermiteSpline"):
                            _modelLines.Add(element);
                            break;

                        case ("ModelNurbSpline"):
                            _modelLines.Add(element);
                            break;
                    }
                }
                _modelLinesEtc = _modelLines;
            }
            // Prepends the remaining elements in the same way as the Main Model method, reversing
            // their order.
            if (_modelLinesEtc.Count > 0)
            {
                foreach (Element elem in _modelLinesEtc)
                {
                    if (QualifyingElements != null)
                    {
                        LL_Elements elements = new LL_Elements(elem);
                        elements.link = QualifyingElements;
                        QualifyingElements = elements;
                    }
                    else
                    {
                        QualifyingElements = new LL_Elements(elem);
                    }
                }
            }
        }

        /// <summary>
        /// Gathers the elements that sit in design options and prepends them to the list passed in,
        /// returning the new head. When the document has no design options, a single null
        /// placeholder forces one pass with no option restriction, which collects across the whole
        /// document with no workset filter; the elements already in the list passed in are left out.
        /// </summary>
        private LL_Elements SetupFilterAndRetrieveQualifyingElements_Options(
            string type, ref Autodesk.Revit.DB.Document _doc,
            LL_Elements LL_Elements,
            string builtInCategoryText)
        {
            Logger.LogDebug("ElementCollector.SetupFilterAndRetrieveQualifyingElements_Options");
            //options
            //target the options as an element category and compare them against their underlying unit count, where they are the same, we are in the primary option and not to 
            //bother with the other design options - supress them from the collection otherwise they'll double or more the elements that are in the model
            var categoryFilter = new ElementCategoryFilter(BuiltInCategory.OST_DesignOptions);
            // Collects the design-option elements themselves, not the model elements that sit in
            // them.
            var collector = new FilteredElementCollector(_doc);
            var designoptions = collector
                            .WherePasses(categoryFilter)
                            .WhereElementIsNotElementType()
                            .ToElements();

            if (designoptions.Count == 0)
            {
                DesignOption d = null;
                designoptions.Add(d);
            }
            // Ids of the elements already in the incoming list; they are checked only during the
            // placeholder pass, where collection spans the whole document.
            var mainModelIds = new HashSet<long>();
            for (LL_Elements cursor = LL_Elements; cursor != null; cursor = cursor.link)
                mainModelIds.Add(cursor.Element.Id.Value);

            foreach (DesignOption designoption in designoptions)
            {
                bool docIsPrimaryDesignOption = true;
                // A non-primary option is skipped only when Job is set; the placeholder null is
                // never skipped.
                if (_job && designoption != null)
                {
                    if (!designoption.IsPrimary)
                    {
                        docIsPrimaryDesignOption = false;
                    }
                }
                if (docIsPrimaryDesignOption)
                {
                    IList<Element> _elems;

                    // Looked up for every option, so an unknown builtInCategoryText throws here as
                    // well.
                    var categoryFilter1 = new ElementCategoryFilter(RevitCategories[builtInCategoryText]);
                    FilteredElementCollector collectorElements = new FilteredElementCollector(_doc);

                    // Windows and Doors also require FamilyInstance, so type elements of those
                    // categories are not collected.
                    if (type == "Windows" || type == "Doors")
                    {
                        var classFilter = new ElementClassFilter(typeof(FamilyInstance));
                        var _logicalFilter = new LogicalAndFilter(classFilter, categoryFilter1);
                        if (designoption != null)
                        {
                            _elems = collectorElements.WherePasses(_logicalFilter)
                                .ContainedInDesignOption(designoption.Id)
                                .ToElements();
                        }
                        else
                        {
                            _elems = collectorElements.WherePasses(_logicalFilter).ToElements();
                        }
                    }
                    else if (type == "Wall Sweeps")
                    {
                        // Wall Sweeps are matched by class alone, with no category filter.
                        collectorElements = new FilteredElementCollector(_doc)
                            .OfClass(typeof(WallSweep))
                            .WhereElementIsNotElementType();
                        if (designoption != null)
                        {
                            _elems = collectorElements
                                .ContainedInDesignOption(designoption.Id)
                                .ToElements();
                        }
                        else
                        {
                            _elems = collectorElements.ToElements();
                        }
                    }
                    else
                    {
                        // All other components match by category on instances only; there is no
                        // workset filter in this method.
                        collectorElements = new FilteredElementCollector(_doc)
                            .WhereElementIsNotElementType();
                        if (designoption != null)
                        {
                            _elems = collectorElements
                                .WherePasses(categoryFilter1)
                                .ContainedInDesignOption(designoption.Id)
                                .ToElements();
                        }
                        else
                        {
                            _elems = collectorElements.WherePasses(categoryFilter1).ToElements();
                        }
                     }

                    // Applies the same five model-curve types as the Main Model stage.
                    if(type == "Model Lines")
                    {
                        IList<Element> _modelLines = new List<Element>();

                        foreach (Element element in _elems)
                        {
                            switch (element.GetType().Name)
                            {
                                case ("ModelLine"):
                                    _modelLines.Add(element);
                                    break;

                                case ("ModelArc"):
                                    _modelLines.Add(element);
                                    break;

                                case ("ModelEllipse"):
                                    _modelLines.Add(element);
                                    break;

                                case ("ModelHermiteSpline"):
                                    _modelLines.Add(element);
                                    break;

                                case ("ModelNurbSpline"):
                                    _modelLines.Add(element);
                                    break;
                            }
                        }
                        _elems = _modelLines;
                    }
                    #region new
                    // Each kept element is prepended, so elements from later options end up in
                    // front of those from earlier ones.
                    if (_elems.Count > 0)
                    {
                        foreach (Element elem in _elems)
                        {
                            if (designoption == null && mainModelIds.Contains(elem.Id.Value))
                                continue;
                            if (LL_Elements != null)
                            {
                                LL_Elements elements = new LL_Elements(elem);
                                elements.link = LL_Elements;
                                LL_Elements = elements;
                            }
                            else
                            {
                                LL_Elements = new LL_Elements(elem);
                            }
                        }
                    }
                    #endregion
                }
            }
            // Returns the new head, or the incoming list unchanged when nothing was added.
            return LL_Elements;
        }

        /// <summary>
        /// Chooses a condition set, turns it into Godel assets, whittles QualifyingElements with
        /// them and forms products from the survivors.
        /// </summary>
        private void populateDataGridWithValidElements(
            ref LL_Elements QualifyingElements,
            string type,
            ref Autodesk.Revit.DB.Document _doc,
            Condition SingleCondition = null,
            LL_Conditions? conditionsToProcess = null)
        {
            Logger.LogDebug("ElementCollector.populateDataGridWithValidElements");
            // obtain the active conditions selected by the user
            LL_Conditions conditionals;
            // Precedence: a single condition wins, then an explicit list, then the active
            // conditions for the type filtered by ActiveConditionGroups.
            if (SingleCondition == null)
            {
                if (conditionsToProcess == null)
                {
                    conditionals = ConditionsManager.GetActiveConditions_LL(type, App.thisApp.dtActiveConditions, ActiveConditionGroups);
                }
                else
                {
                    conditionals = conditionsToProcess;
                }
            }
            else
            {
                conditionals = new LL_Conditions(SingleCondition);
            }
            // convert the conditions to assets Godel can use (ie replace all the standard conditions with dynamic code)
            object[] godelAssets = ConditionsOps.MakeGodelConditionalsPile(ref conditionals);

            // pass the assets to the executor to handle
            LL_ElementMaterialCondition LL_filteredFormattedElements = GetGodelResultsIntoNewFormattedLL(ref QualifyingElements, type, ref _doc, godelAssets);

            // The whittled list, not QualifyingElements, is what
            // FormulateProductsOnPassedConditionals receives.
            this.FormulateProductsOnPassedConditionals(type, ref _doc, LL_filteredFormattedElements);

        }

        /// <summary>
        /// Like populateDataGridWithValidElements, but always uses the given list and passes the
        /// survivors to GetElementsOnPassedConditionals.
        /// </summary>
        private void populateSelectWithValidElements(
            ref LL_Elements QualifyingElements,
            string type,
            ref Autodesk.Revit.DB.Document _doc,
            LL_Conditions conditionsToProcess)
        {
            Logger.LogDebug("ElementCollector.populateSelectWithValidElements");
            LL_Conditions conditionals = conditionsToProcess;

            // convert the conditions to assets Godel can use (ie replace all the standard conditions with dynamic code)
            object[] godelAssets = ConditionsOps.MakeGodelConditionalsPile(ref conditionals);

            // pass the assets to the executer to handle
            LL_ElementMaterialCondition LL_filteredFormattedElements = GetGodelResultsIntoNewFormattedLL(ref QualifyingElements, type, ref _doc, godelAssets);
            this.GetElementsOnPassedConditionals(type, ref _doc, LL_filteredFormattedElements);
        }
        /// <summary>
        /// Unpacks the Godel assets and runs ConditionsOps.WhittleFromCondition on the element
        /// list.
        /// </summary>
        private static LL_ElementMaterialCondition GetGodelResultsIntoNewFormattedLL(ref LL_Elements QualifyingElements, string ostCategory, ref Autodesk.Revit.DB.Document _doc, object[] compositedConditionals)
        {
            Logger.LogDebug("ElementCollector.GetGodelResultsIntoNewFormattedLL");
            // MakeGodelConditionalsPile must put the composite condition at index 0 and the
            // parameters at index 1; any other order makes these casts throw InvalidCastException.
            LL_CompositeCondition baseCompositeConditional = (LL_CompositeCondition)compositedConditionals[0];
            LL_Parameters parameters = (LL_Parameters)compositedConditionals[1];
            return ConditionsOps.WhittleFromCondition(ref QualifyingElements, ref baseCompositeConditional, ref parameters, ostCategory, _doc);
        }

        #endregion Methods
    }
}
