/*
 * A view implements this so a presenter can build a managed metadata column over the selected
 * nodes. The presenter fills the type and column lists and reads back the chosen column name,
 * column type and content type. It loads an existing ManagedMetadataColumnValues, switches whether
 * the type and column fields accept typing, and enables related checkboxes.
 */
using Belvovan.CommonCore;
using cpPresenter.Presenter;
using System.Collections.Generic;
using galsaRio.Logic;

namespace cpPresenter.IView
{
    public interface ICreateManagedMetadataView : Belvovan.CommonCore.xcIView
    {
        List<PTTreeNode> SelectionList { get; }
        void SetStatus(string message);
        void InitControls();
        void ResetControls();
        void SetControls(CreateManagedMetadataData data);
        void SetTypes(List<string> types);
        void SetColumns(List<string> columns, List<string> MMDcolumns);
        void ColumnAllowTyping(bool canType);
        void TypeAllowTyping(bool canType);
        void ClearColumns();
        void ClearTypes();
        void SetMMDColumn(ManagedMetadataColumnValues columnSet);
        string GetColumnName();
        string GetColumnType();
        string GetContentType();
        void EnableMMD();
        void SetAllowMultipleCheckbox();
        void SetEnforceUniqueCheckbox();
        void EnableAppendCheckbox();
    }

}
