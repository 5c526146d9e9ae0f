// Part of the SharePoint stand-in (no counterpart in the object model): runs the event receivers
// registered for an event, in sequence order, calling the receiver method named like the event with
// the event's properties. For a -ing event, a receiver's cancel stops the run: CancelNoError makes the
// change quietly not happen (Run returns false), any other cancel throws SPException with the
// receiver's ErrorMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Microsoft.SharePoint.Internal
{
    internal static class EventHost
    {
        [ThreadStatic]
        private static bool disabled;

        internal static bool FiringEnabled
        {
            get { return !disabled; }
            set { disabled = !value; }
        }

        internal static bool Run(SPEventPropertiesBase properties, params SPEventReceiverDefinitionCollection[] sources)
        {
            if (disabled) return true;
            List<SPEventReceiverDefinition> receivers = sources.Where(s => s != null).SelectMany(s => s)
                .Where(d => d.Type == properties.EventType).OrderBy(d => d.SequenceNumber).ToList();
            foreach (SPEventReceiverDefinition definition in receivers)
            {
                Type type = ReceiverLoader.LoadType(definition.Assembly, definition.Class);
                MethodInfo method = type.GetMethod(properties.EventType.ToString(), BindingFlags.Public | BindingFlags.Instance, null, new[] { properties.GetType() }, null);
                if (method == null) continue;
                properties.ReceiverData = definition.Data;
                object receiver = Activator.CreateInstance(type);
                try
                {
                    method.Invoke(receiver, new object[] { properties });
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
                if (properties.Status == SPEventReceiverStatus.CancelNoError) return false;
                if (properties.Status != SPEventReceiverStatus.Continue)
                    throw new SPException(string.IsNullOrEmpty(properties.ErrorMessage) ? "An event receiver has canceled the request." : properties.ErrorMessage);
            }
            return true;
        }
    }
}
