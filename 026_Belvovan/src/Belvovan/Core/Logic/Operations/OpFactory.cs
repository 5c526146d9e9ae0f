/*
 * Creates an operation object by reflection from an operation code and attaches it to a traverse.
 * An operation already set on the traverse is kept, and the traverse gets a reference to the
 * operation.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Belvovan.Datalayer;
using Belvovan.Core.Logic.CommonProcessing;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.Operations
{
    public class OpFactory
    {
        public static void InitializeTraverseOperation(string sOperationCode, Traverse trv)
        {
            #region stream
            // When an operation already exists, only the code and the operation's back-reference
            // to the traverse are refreshed.
            if (trv.Operation == null)
                trv.Operation = GetTraverseOperation(sOperationCode);
            #endregion

            trv.sGOperationCode = sOperationCode;
            trv.Operation.trv = trv;
        }

        public static OperationBase GetTraverseOperation(string sOperationCode)
        {
            OperationBase opb = (OperationBase)Activator.CreateInstance(OpNames.GetOperationType(sOperationCode));
            opb.OpName = sOperationCode;
            // SITEACTIVITY is the only code that turns off live site collection processing; every
            // other operation keeps the default of true.
            if (sOperationCode == "SITEACTIVITY")
                opb.AlwaysProcessSiteCollectionLive = false;
            return opb;
        }
    }
}
