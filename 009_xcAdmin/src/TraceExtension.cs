/*
 * Hooks a SOAP extension into web methods marked with the attribute. ChainStream swaps the network
 * stream for a memory buffer. ProcessMessage copies the request into that buffer before it is
 * parsed and copies the response out after it is written, tracing each as text when the SoapTrace
 * switch is verbose. Both stream fields are set by ChainStream, so it must run before
 * ProcessMessage for each message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Web.Services.Protocols;
using Belvovan.CPCommon;

namespace xcAdmin
{
    /// <summary>
    /// Marks a web method whose SOAP messages are traced by <see cref="TraceExtension"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class TraceExtensionAttribute : SoapExtensionAttribute
    {
        /// <summary>
        /// Priority orders this extension among others on the method; it stays 0 unless set.
        /// </summary>
        private int priority;

        public override Type ExtensionType
        {
            get { return typeof(TraceExtension); }
        }

        public override int Priority
        {
            get { return priority; }
            set { priority = value; }
        }
    }

    /// <summary>
    /// Writes each SOAP request and response of a traced web method to the trace, under the "SoapTrace" switch.
    /// </summary>
    public class TraceExtension : SoapExtension
    {
        public static TraceSwitch SoapTraceSwitch = new TraceSwitch("SoapTrace", "SOAP messages of the web services");

        private Stream oldStream;
        private Stream newStream;

        public override Stream ChainStream(Stream stream)
        {
            // The framework reads the request from, and writes the response to, the returned
            // buffer; oldStream keeps the real network stream.
            oldStream = stream;
            newStream = new MemoryStream();
            return newStream;
        }

        public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute)
        {
            return null;
        }

        public override object GetInitializer(Type serviceType)
        {
            return null;
        }

        public override void Initialize(object initializer)
        {
        }

        public override void ProcessMessage(SoapMessage message)
        {
            switch (message.Stage)
            {
                // Incoming: the network data is copied into the buffer and rewound before the
                // framework parses it.
                case SoapMessageStage.BeforeDeserialize:
                    Copy(oldStream, newStream);
                    newStream.Position = 0;
                    WriteMessage("Request", message, newStream);
                    break;
                // Outgoing: the serialized response is rewound, traced and copied to the network
                // stream. Without that copy no response would be sent.
                case SoapMessageStage.AfterSerialize:
                    newStream.Position = 0;
                    WriteMessage("Response", message, newStream);
                    Copy(newStream, oldStream);
                    break;
            }
        }

        private static void WriteMessage(string kind, SoapMessage message, Stream stream)
        {
            if (SoapTraceSwitch.TraceVerbose)
            {
                // The reader is not disposed, because disposing it would close the buffer that is
                // still in use. The position is reset afterwards, even when tracing is off, so the
                // next reader starts at the beginning.
                string text = new StreamReader(stream).ReadToEnd();
                LoggingUtil.WriteTrace(TraceLevel.Verbose, kind + " " + message.MethodInfo.Name + ": " + text, SoapTraceSwitch);
            }
            stream.Position = 0;
        }

        private static void Copy(Stream from, Stream to)
        {
            byte[] buffer = new byte[4096];
            int read;
            while ((read = from.Read(buffer, 0, buffer.Length)) > 0)
                to.Write(buffer, 0, read);
        }
    }
}
