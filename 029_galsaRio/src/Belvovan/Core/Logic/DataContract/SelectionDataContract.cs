/*
 * Carries a PTTreeNode as NodeIn inside a serializable message derived from CPDataContract.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.DataContract
{
    [DataContract]
    public class SelectionDataContract : CPDataContract
    {
        [DataMember]
        public PTTreeNode NodeIn { get; set; }
    }
}
