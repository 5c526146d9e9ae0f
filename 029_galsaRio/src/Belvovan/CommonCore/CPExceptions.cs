/*
 * Defines a base exception for control point errors with the usual message and inner-exception
 * constructors, plus a farm-down subclass. The subclass rebuilds its Message from FarmName on
 * every read, so setting FarmName after construction changes the reported text.
 */
using System;
using galsaRio.Logic;

namespace Belvovan.CommonCore
{
    public class ControlPointException : Exception
    {
        public ControlPointException()
        {
        }

        public ControlPointException(string message)
            : base(message)
        {
        }

        public ControlPointException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class CPFarmDownException : ControlPointException
    {
        public string FarmName { get; set; }

        public override string Message
        {
            get
            {
                return "Farm is down: " + CoreCommon.xc2string(FarmName);
            }
        }

        public CPFarmDownException(string farmname)
        {
            FarmName = farmname;
        }
    }
}
