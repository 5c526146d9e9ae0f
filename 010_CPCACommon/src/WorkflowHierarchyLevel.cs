/*
 * Numbered levels for attaching a workflow: list, web, subsite, with content-type variants.
 */
using System.Collections.Generic;

namespace CPCACommon
{
    public enum WorkflowHierarchyLevel
    {
        List = 0,
        List_ContentType = 1,
        Web = 2,
        Web_ContentType = 3,
        Web_List = 4,
        Subsite_Web = 5,
        Subsite_List = 6
    }
}
