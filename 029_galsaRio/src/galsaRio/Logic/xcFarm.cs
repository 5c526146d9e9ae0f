/*
 * Maps rows of the xcFarm table for LINQ to SQL. Each object is one farm keyed by FARMGUID, with a
 * name, URL, change-manager URL, two flags, a compliance limit and a STAMP byte array. Every
 * non-key column is UpdateCheck.Never, so conflict checks on update use only FARMGUID.
 */
using System;
using System.Data.Linq.Mapping;
using System.Data.SqlClient;

namespace galsaRio.Logic
{
    [System.Data.Linq.Mapping.Table(Name = "xcFarm")]
    public class xcFarm
    {
        [Column(IsPrimaryKey = true)]
        public Guid FARMGUID { get; set; }

        [Column(UpdateCheck = UpdateCheck.Never)]
        public string FARMNAME { get; set; }

        [Column(UpdateCheck = UpdateCheck.Never)]
        public string URL { get; set; }

        [Column(UpdateCheck = UpdateCheck.Never)]
        public Byte[] STAMP { get; set; }

        [Column(UpdateCheck = UpdateCheck.Never)]
        public string CHANGEMANAGERURL { get; set; }

        [Column(UpdateCheck = UpdateCheck.Never)]
        public bool IsClaims { get; set; }

        [Column(UpdateCheck = UpdateCheck.Never)]
        public bool IsHistorical { get; set; }

        [Column(UpdateCheck = UpdateCheck.Never)]
        public string ComplianceLimit { get; set; }
    }
}
