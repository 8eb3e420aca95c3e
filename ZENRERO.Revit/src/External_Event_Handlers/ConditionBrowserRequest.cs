namespace ZENRERO.Revit.External_Event_Handlers
{
    /// <summary>
    /// The job the condition browser asks ConditionBrowserHandler to run on Revit's thread.
    /// </summary>
    public enum ConditionBrowserRequest
    {
        ViewObjectParameters,
        FilterBySelection,
        RefreshConditionProducts,
        SelectElements,
        IsolateElements,
        ResetIsolate,
        AddCategories,
        DeleteCategories,
        ConditionsFromModel,
        ConditionFromElement,
        GetObjectParameters,
        AddNewCondition,
        EditExistingCondition,
        EditExistingConditionWithReference
    }
}
