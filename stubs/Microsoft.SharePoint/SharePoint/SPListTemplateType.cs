// Stand-in for Microsoft.SharePoint.SPListTemplateType: the list templates.
namespace Microsoft.SharePoint
{
    public enum SPListTemplateType
    {
        InvalidType = -1,
        NoListTemplate = 0,
        GenericList = 100,
        DocumentLibrary = 101,
        Survey = 102,
        Links = 103,
        Announcements = 104,
        Contacts = 105,
        Events = 106,
        Tasks = 107,
        DiscussionBoard = 108,
        PictureLibrary = 109,
        DataSources = 110,
        WebTemplateCatalog = 111,
        UserInformation = 112,
        WebPartCatalog = 113,
        ListTemplateCatalog = 114,
        XMLForm = 115,
        MasterPageCatalog = 116,
        WebPageLibrary = 119,
        CustomGrid = 120,
        WorkflowHistory = 140,
        GanttTasks = 150,
        IssueTracking = 1100,
        DataConnectionLibrary = 130,
        TasksWithTimelineAndHierarchy = 171
    }
}
