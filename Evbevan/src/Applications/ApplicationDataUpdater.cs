using System;
using System.IO;
using System.Net;
using Evdeza.Processes.External;
using Evdeza.Processes.External.ADB;
using Evdeza.WPF.Common.Helpers;
using Evbevan.Devices;
using Evbevan.Directories;
using Evbevan.Resources;

namespace Evbevan.Applications
{
    /// <summary>
    /// Sends the company app's pending logs of a headset to the server.
    /// </summary>
    public class ApplicationDataUpdater
    {
        #region Fields

        private readonly AdbProcessLauncher m_AdbProcess;
        private readonly EvdezaAdbDevice m_Device;
        private readonly string m_LocalDirectoryPath;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="pAdbProcess">The launcher of the adb commands.</param>
        /// <param name="pDevice">The headset.</param>
        /// <param name="pLocalDirectoryPath">The local folder that the files go through.</param>
        public ApplicationDataUpdater(AdbProcessLauncher pAdbProcess, EvdezaAdbDevice pDevice, string pLocalDirectoryPath)
        {
            m_AdbProcess = pAdbProcess;
            m_Device = pDevice;
            m_LocalDirectoryPath = pLocalDirectoryPath;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Uploads a file to <see cref="URL.UPLOAD_DATA"/>; a reply without 1ok throws a <see cref="WebException"/>.
        /// </summary>
        public static void UploadFile(FileInfo pFile)
        {
            WebHelper.IMultipartContent[] lMultipartContents = new WebHelper.IMultipartContent[]
            {
                new WebHelper.StringMultipartContent("filename", pFile.Name),
                new WebHelper.FileMultipartContent("uploadinput", pFile.FullName, pFile.Name)
            };
            using(WebClient lWebClient = WebHelper.GetNewWebClient())
            {
                string lResult = lWebClient.Encoding.GetString(WebHelper.SentMultipartFormData(lWebClient, URL.UPLOAD_DATA, lMultipartContents, WebRequestMethods.Http.Post)) ?? string.Empty;
                if(!lResult.ToLower().Contains("1ok"))
                {
                    throw new WebException(lResult, WebExceptionStatus.UnknownError);
                }
            }
        }

        /// <summary>
        /// Uploads the pending logs (files/Logs/Logs.txt), then moves them on the headset to the end
        /// of files/Logs/Logs_Sent.txt, so that the next update sends only new lines.
        /// </summary>
        public void UpdateDeviceData()
        {
            string lHeadsetLogsDirectory = Path.Combine(AppDirectories.GetHeadsetEvdezaAppDirectory(m_Device), "files", "Logs");
            string lHeadsetPendingLogsPath = Path.Combine(lHeadsetLogsDirectory, "Logs.txt");
            string lHeadsetSentLogsPath = Path.Combine(lHeadsetLogsDirectory, "Logs_Sent.txt");
            FileInfo lPendingLogs = new FileInfo(Path.Combine(m_LocalDirectoryPath, $"Logs_{m_Device.Serial}_{DateTime.Now:yyyyMMddHHmmssff}.txt"));
            FileInfo lSentLogs = new FileInfo(Path.Combine(m_LocalDirectoryPath, "Logs_Sent.txt"));

            ProcessResponse lPullResponse = m_AdbProcess.CopyFromDevice(m_Device, lHeadsetPendingLogsPath, lPendingLogs.FullName);
            if(lPullResponse.ErrorContains("No such file or directory", true))
            {
                return;
            }
            lPullResponse.ThrowIfError();

            UploadFile(lPendingLogs);

            ProcessResponse lSentPullResponse = m_AdbProcess.CopyFromDevice(m_Device, lHeadsetSentLogsPath, lSentLogs.FullName);
            if(!lSentPullResponse.ErrorContains("No such file or directory", true))
            {
                lSentPullResponse.ThrowIfError();
            }
            File.AppendAllText(lSentLogs.FullName, File.ReadAllText(lPendingLogs.FullName));
            m_AdbProcess.CopyToDevice(m_Device, lSentLogs.FullName, lHeadsetSentLogsPath).ThrowIfError();
            m_AdbProcess.DeleteFile(m_Device, lHeadsetPendingLogsPath).ThrowIfError();
        }

        #endregion
    }
}
