/*
 * Sends two usage reports to a web service, each on a background worker with no completion
 * callback (null), so the caller never waits and nothing here sees whether a request failed. The
 * startup report posts the app version and OS details as multipart form fields. The device report
 * posts an empty body to a URL built from the serial, the new version and the fixed marker
 * "evbevan".
 */
using Newtonsoft.Json.Linq;

using Evdeza.WPF.Common.Helpers;

using Evbevan.Applications;

using System.Net;

namespace Evbevan.Telemetry
{
	public class EvbevanTelemetryManager
	{

		readonly MainWindowVM m_MainWindowVM;
		const string PARAM_EVBEVAN = "evbevan";

		public EvbevanTelemetryManager(MainWindowVM pMainWindowVM)
		{
			m_MainWindowVM = pMainWindowVM;
		}

		public void NotifyEvbevanOpening()
		{
			BackgroundWorkerkHelper.StartNew(
				delegate
				{
					WebHelper.IMultipartContent[] multipartContents = new WebHelper.IMultipartContent[] {
						new WebHelper.StringMultipartContent("evbevanVersion", App.Version.ToString()),
						new WebHelper.StringMultipartContent("osPlatform", System.Environment.OSVersion.Platform.ToString()),
						new WebHelper.StringMultipartContent("osVersion", System.Environment.OSVersion.Version.ToString()),
						new WebHelper.StringMultipartContent("osServicePack", System.Environment.OSVersion.ServicePack ?? string.Empty),
						new WebHelper.StringMultipartContent("os64Bits", System.Environment.Is64BitOperatingSystem.ToString().ToLower())
					};
					using (WebClient client = WebHelper.GetNewWebClient())
					{
						WebHelper.SentMultipartFormData(client, Resources.URL.NOTIFY_EVBEVAN_OPENING, multipartContents, "POST");
					}
				}, null);
		}

		public void NotifyDeviceUpdate(string pSerial, ApplicationVersion pNewVersion)
		{
			BackgroundWorkerkHelper.StartNew(
				delegate
				{
					using (WebClient client = WebHelper.GetNewWebClient())
					{
						// The format string's placeholders take, in order, the serial, the version
						// and PARAM_EVBEVAN. The server gets everything from the URL, and the POST
						// body is empty.
						client.UploadString(new System.Uri(string.Format(Resources.URL.NOTIFY_DEVICE_UPDATE_FORMAT, pSerial, pNewVersion, PARAM_EVBEVAN)), "POST", string.Empty);
					}
				}, null);
		}

	}

}
