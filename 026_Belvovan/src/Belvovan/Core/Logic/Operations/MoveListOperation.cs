/*
 * Declares no members, so every behavior is inherited as is from CopySiteOperation.
 */
using System.Data.SqlClient;
using Belvovan.SPAccessAdmin;

using Microsoft.SharePoint;
using System.Xml.Serialization;

namespace Belvovan.Core.Logic.Operations
{
    public class MoveListOperation : CopySiteOperation
    {
    }
}
