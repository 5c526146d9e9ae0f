/*
 * Maps rows of the BUILD table for LINQ to SQL. Each object is one row, holding major and minor
 * version numbers, a build string, an optional farm GUID, DB major and minor numbers and a STAMP
 * byte array.
 */
using System;
using System.Data.Linq.Mapping;
using System.Data.SqlClient;

namespace galsaRio.Logic
{
    [System.Data.Linq.Mapping.Table(Name="BUILD")]
    public class Build
    {
        [Column(UpdateCheck = UpdateCheck.Never)]
        public int? MajorVersion { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)]
        public int? MinorVersion { get; set; }
        /// <summary>
        /// INSERTED is the only key, so a row is identified by its timestamp. Every other column is
        /// UpdateCheck.Never, so only the key is used to match the row on update.
        /// </summary>
        [Column(IsPrimaryKey = true)]
        public DateTime INSERTED { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)]
        public byte[] STAMP { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)]
        public string BUILD { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)]
        public Guid? FARMGUID { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)]
        public int DBMajor { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)]
        public int DBMinor { get; set; }
    }
}
