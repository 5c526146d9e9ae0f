/*
 * Sets up Enterprise Library logging in one of two ways and writes entries through it. Each switch
 * method builds a full logging configuration in code, stores it in a fresh in-memory configuration
 * source, and installs a new default container built from that source, replacing the configuration
 * that was active. switchToULSLog sends its categories to a custom SharePoint trace listener,
 * while switchToxcAdminLog sends them to a flat file. WriteTrace always writes to the category
 * AxCpGeneral, which only switchToxcAdminLog declares as a named default category.
 */
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.ServiceLocation;

namespace mivaTec
{
    public class ELLogger
    {
        public static void switchToULSLog()
        {
            var builder = new ConfigurationSourceBuilder();
            // DoNotRevertImpersonation keeps logging under the caller's current impersonated
            // identity instead of reverting to the process identity. The template renders each
            // entry's fields as one line of text, with extended properties written as key - value
            // pairs.
            builder.ConfigureLogging()
                .WithOptions
                    .DoNotRevertImpersonation()
                .LogToCategoryNamed("General")
                    .WithOptions.SetAsDefaultCategory()
                    .SendTo
                        .Custom<Belvovan.CPCommon.SharepointTraceListener>("Sharepoint Trace Listener")
                        .FormatWith(new FormatterBuilder()
                                .TextFormatterNamed("Text Formatter")
                                .UsingTemplate("Timestamp: {timestamp} " +
                            "Message: {message} " +
                            "Category: {category} " +
                            "Priority: {priority} " +
                            "EventId: {eventid} " +
                            "Severity: {severity} " +
                            "Title:{title} " +
                            "Machine: {machine} " +
                            "Application Domain: {appDomain} " +
                            "Process Id: {processId} " +
                            "Process Name: {processName} " +
                            "Win32 Thread Id: {win32ThreadId} " +
                            "Thread Name: {threadName} " +
                            "Extended Properties: {dictionary({key} - {value})}"))
                .SpecialSources.AllEventsCategory
                    .SendTo.SharedListenerNamed("Sharepoint Trace Listener")

                .SpecialSources.UnprocessedCategory
                    .LogToCategoryNamed("Unprocessed Category")
                .SendTo.SharedListenerNamed("Sharepoint Trace Listener")

                .SpecialSources.LoggingErrorsAndWarningsCategory
                    .LogToCategoryNamed("Logging Errors &amp; Warnings")
                .SendTo.SharedListenerNamed("Sharepoint Trace Listener");

            // UpdateConfigurationWithReplace copies the logging section built above into an empty
            // in-memory source, so no setting from an earlier switch survives.
            var dictionarySource = new DictionaryConfigurationSource();
            builder.UpdateConfigurationWithReplace(dictionarySource);
            // Assigning Current swaps the process-wide container, so logging objects resolved from
            // it afterwards use this configuration.
            EnterpriseLibraryContainer.Current = EnterpriseLibraryContainer.CreateDefaultContainer(dictionarySource);
        }
        public static void switchToxcAdminLog()
        {
            var builder = new ConfigurationSourceBuilder();
            builder.ConfigureLogging()
                .WithOptions
                    .DoNotRevertImpersonation()
                .LogToCategoryNamed("AxCpGeneral")
                    .WithOptions.SetAsDefaultCategory()
                    .SendTo
                        .FlatFile("Sharepoint Trace Listener")
                        .FormatWith(new FormatterBuilder()
                                .TextFormatterNamed("Text Formatter")
                                .UsingTemplate("Timestamp: {timestamp} " +
                            "Message: {message} " +
                            "Category: {category} " +
                            "Priority: {priority} " +
                            "EventId: {eventid} " +
                            "Severity: {severity} " +
                            "Title:{title} " +
                            "Machine: {machine} " +
                            "Application Domain: {appDomain} " +
                            "Process Id: {processId} " +
                            "Process Name: {processName} " +
                            "Win32 Thread Id: {win32ThreadId} " +
                            "Thread Name: {threadName} " +
                            "Extended Properties: {dictionary({key} - {value})}"))
                        .ToFile("c:\\temp\\security.log")
                .SpecialSources.AllEventsCategory
                    .SendTo.SharedListenerNamed("Sharepoint Trace Listener")
                .SpecialSources.UnprocessedCategory
                    .LogToCategoryNamed("Unprocessed Category")
                .SendTo.SharedListenerNamed("Sharepoint Trace Listener")
                .SpecialSources.LoggingErrorsAndWarningsCategory
                    .LogToCategoryNamed("Logging Errors &amp; Warnings")
                .SendTo.SharedListenerNamed("Sharepoint Trace Listener");

            var dictionarySource = new DictionaryConfigurationSource();
            builder.UpdateConfigurationWithReplace(dictionarySource);
            EnterpriseLibraryContainer.Current = EnterpriseLibraryContainer.CreateDefaultContainer(dictionarySource);
        }
        public static void WriteTrace(object message, int priority, int eventId, TraceEventType severity, string title)
        {
            // Priority, event id, severity and title pass straight through, and the category is
            // fixed to AxCpGeneral.
            Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(message, "AxCpGeneral", priority, eventId, severity, title);
        }
    }
}
