/*
 * Supplies the job manager command-tools actions XML and caches it in static fields for one
 * minute. Sources are tried in order: a file at the application path, then the server
 * configuration service over gRPC (whose reply is also saved to session settings), then the last
 * saved setting, then the embedded resource. The first call after the cache expires resolves the
 * XML again.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml.Serialization;

using Google.Protobuf.WellKnownTypes;

using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Rpc.ServerConfigurationService;

namespace PLMPerformanceAnalytics
{

    public static class JobManagerCmdToolsActions
    {

        static string? jobManagerCmdToolsActionsXml = null;

        /// <summary>
        /// Starts at DateTime.MinValue, so the first call always loads; the timestamps use local
        /// time.
        /// </summary>
        static DateTime jobManagerCmdToolsActionsXmlValidUntilTimestamp = DateTime.MinValue;

        public static string GetXml()
        {
            if (jobManagerCmdToolsActionsXml is not null && DateTime.Now < jobManagerCmdToolsActionsXmlValidUntilTimestamp)
                return jobManagerCmdToolsActionsXml;
            if (TryGetJobManagerCmdToolsActionsXmlFromService(out var xml))
            {
                jobManagerCmdToolsActionsXmlValidUntilTimestamp = DateTime.Now.AddMinutes(1);
                jobManagerCmdToolsActionsXml = xml;
                return xml;
            }
            else
            {
                // Reached when neither the file nor the service returned XML: the saved setting is
                // used if non-empty, else the embedded copy. This result is also cached for one
                // minute, so the service is not retried on every call within that minute.
                using var context = Session.GetContext(); 
                jobManagerCmdToolsActionsXml = context.Settings.Get("JobManagerCmdToolsActionsXml", SettingsOptions.Synchronously(), "").Result;
                if (string.IsNullOrEmpty(jobManagerCmdToolsActionsXml))
                    jobManagerCmdToolsActionsXml = EmbeddedResources.JobManagerCmdToolsActionsXml;
                jobManagerCmdToolsActionsXmlValidUntilTimestamp = DateTime.Now.AddMinutes(1);
                return jobManagerCmdToolsActionsXml;
            }
        }

        static bool TryGetJobManagerCmdToolsActionsXmlFromService([MaybeNullWhen(returnValue: false)] out string? xml)
        {
            var jobManagerCmdToolsActionsXmlPath = ApplicationPaths.Current.GetJobManagerCmdToolsActionsXmlPath();
            // An existing file takes precedence over the service, and its content is not written
            // to settings.
            if (!string.IsNullOrEmpty(jobManagerCmdToolsActionsXmlPath) && File.Exists(jobManagerCmdToolsActionsXmlPath))
            {
                xml = File.ReadAllText(jobManagerCmdToolsActionsXmlPath);
                return true;
            }

            try
            {
                using var channel = GrpcConnectionFactory.CreateGrpcChannel();
                var configClient = new ServerConfiguration.ServerConfigurationClient(channel);
                var getXmlReply = configClient.GetJobManagerCmdToolsActionsXml(new Empty(), RpcExtensions.GetTimeoutCallOptions());
                // An invalid reply counts as failure, so GetXml falls back to the previously saved
                // setting.
                if (!getXmlReply.IsValid)
                {
                    xml = null;
                    return false;
                }
                using var context = Session.GetContext();
                // Saving before returning keeps the settings copy current for the fallback branch
                // when the service is unreachable later.
                context.Settings.Save("JobManagerCmdToolsActionsXml", getXmlReply.Xml, SettingsOptions.Synchronously()).Wait();
                xml = getXmlReply.Xml;
                return true;
            }
            catch (Exception)
            {
                // Any exception from the channel, the call or the save makes the caller use the
                // fallback.
                xml = null;
                return false;
            }
        }
    }
}
