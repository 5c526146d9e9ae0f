namespace CPAutoApproveRequests
{
    using System;
    using System.Workflow.ComponentModel;
    using System.Workflow.Runtime;
    using System.Workflow.Activities;
    using Microsoft.SharePoint.Workflow;
    using Microsoft.SharePoint.WorkflowActions;

    public partial class CPAutoApproveRequestsFT
    {
        private LogToHistoryListActivity LogToHistoryListActivity1;
        private SequenceActivity SequenceActivity1;
        private ApplyActivation ApplyActivation1;
        private OnWorkflowActivated OnWorkflowActivated1;
        public string __list;
        public SPItemKey __item;
        public WorkflowContext __context;
        public SPWorkflowActivationProperties __initParams;
        public Guid __workflowId;
        public string __historylist;
        public string __tasklist;
        public int __itemId;

        private void InitializeComponent()
        {
            this.CanModifyActivities = true;
            ActivityBind initParamsBind = new ActivityBind();
            ActivityBind contextBind = new ActivityBind();
            ActivityBind activationPropertiesBind = new ActivityBind();
            CorrelationToken correlationToken = new CorrelationToken();
            WorkflowDataField listField = new WorkflowDataField();
            WorkflowDataField itemField = new WorkflowDataField();
            WorkflowDataField contextField = new WorkflowDataField();
            WorkflowDataField initParamsField = new WorkflowDataField();
            WorkflowDataField workflowIdField = new WorkflowDataField();
            WorkflowDataField historyListField = new WorkflowDataField();
            WorkflowDataField taskListField = new WorkflowDataField();
            WorkflowDataField itemIdField = new WorkflowDataField();
            this.LogToHistoryListActivity1 = new LogToHistoryListActivity();
            this.SequenceActivity1 = new SequenceActivity();
            this.ApplyActivation1 = new ApplyActivation();
            this.OnWorkflowActivated1 = new OnWorkflowActivated();

            this.LogToHistoryListActivity1.Duration = TimeSpan.Parse("00:00:00");
            this.LogToHistoryListActivity1.EventId = SPWorkflowHistoryEventType.WorkflowComment;
            this.LogToHistoryListActivity1.HistoryDescription = "Changing RequestStatus from 'Requested' to 'Approved'";
            this.LogToHistoryListActivity1.HistoryOutcome = "";
            this.LogToHistoryListActivity1.Name = "LogToHistoryListActivity1";
            this.LogToHistoryListActivity1.OtherData = "";
            this.LogToHistoryListActivity1.UserId = -1;

            this.SequenceActivity1.Activities.Add(this.LogToHistoryListActivity1);
            this.SequenceActivity1.Description = "Step 1";
            this.SequenceActivity1.Name = "SequenceActivity1";

            initParamsBind.Name = "CPAutoApproveRequestsFT";
            initParamsBind.Path = "__initParams";
            contextBind.Name = "CPAutoApproveRequestsFT";
            contextBind.Path = "__context";
            this.ApplyActivation1.Name = "ApplyActivation1";
            this.ApplyActivation1.SetBinding(ApplyActivation.__WorkflowPropertiesProperty, initParamsBind);
            this.ApplyActivation1.SetBinding(ApplyActivation.__ContextProperty, contextBind);

            activationPropertiesBind.Name = "CPAutoApproveRequestsFT";
            activationPropertiesBind.Path = "__initParams";
            correlationToken.Name = "refObject";
            correlationToken.OwnerActivityName = "CPAutoApproveRequestsFT";
            this.OnWorkflowActivated1.CorrelationToken = correlationToken;
            this.OnWorkflowActivated1.EventName = "OnWorkflowActivated";
            this.OnWorkflowActivated1.Name = "OnWorkflowActivated1";
            this.OnWorkflowActivated1.SetBinding(OnWorkflowActivated.WorkflowPropertiesProperty, activationPropertiesBind);
            this.OnWorkflowActivated1.Invoked += new EventHandler<ExternalDataEventArgs>(this.OnWorkflowActivated1_Invoked);

            this.Activities.Add(this.OnWorkflowActivated1);
            this.Activities.Add(this.ApplyActivation1);
            this.Activities.Add(this.SequenceActivity1);
            this.Name = "CPAutoApproveRequestsFT";

            listField.Name = "__list";
            listField.Type = "System.String";
            itemField.Name = "__item";
            itemField.Type = "Microsoft.SharePoint.Workflow.SPItemKey, Microsoft.SharePoint, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c";
            contextField.Name = "__context";
            contextField.Type = "Microsoft.SharePoint.WorkflowActions.WorkflowContext";
            initParamsField.Name = "__initParams";
            initParamsField.Type = "Microsoft.SharePoint.Workflow.SPWorkflowActivationProperties";
            workflowIdField.Name = "__workflowId";
            workflowIdField.Type = "System.Guid";
            historyListField.Name = "__historylist";
            historyListField.Type = "System.String";
            taskListField.Name = "__tasklist";
            taskListField.Type = "System.String";
            itemIdField.Name = "__itemId";
            itemIdField.Type = "System.Int32";
            this.WorkflowFields.Add(listField);
            this.WorkflowFields.Add(itemField);
            this.WorkflowFields.Add(contextField);
            this.WorkflowFields.Add(initParamsField);
            this.WorkflowFields.Add(workflowIdField);
            this.WorkflowFields.Add(historyListField);
            this.WorkflowFields.Add(taskListField);
            this.WorkflowFields.Add(itemIdField);
            this.CanModifyActivities = false;
        }
    }
}
