/*
 * Holds a job audit id, a start time and a PTTreeNode list, none of them set by the constructor.
 */
using System;
using System.Collections.Generic;

namespace galsaRio.Logic
{
    public class JobAddInfo
    {
        // jobAuditId
        public int nJobAuditId;
        // 开始提交时间
        public DateTime jobStartTime;
        public List<PTTreeNode> collections;
        public JobAddInfo()
        {
            
        }
    }
}
