/*
 * Holds three strings, URL, Description and Target, all null after parameterless construction.
 */
using System;
using Belvovan.Core.Logic;

namespace galsaRio.Logic
{
    [Serializable]
    public class DashboardData
    {
        public string URL { get; set; }
        public string Description { get; set; }
        public string Target { get; set; }

        public DashboardData()
        {
        }
    }
}
