/*
 * Holds the constant labels and messages that the user interface shows. The labels cover the
 * title, the file filter, headset types and adb device states. The messages cover updates, headset
 * actions, screenshots, data sending and uninstalling. Most actions have a confirmation phrased as
 * a yes/no question plus an error text, and some also have a success text, all sharing the
 * action's prefix.
 */
namespace Evbevan.Resources
{
    /// <summary>
    /// The texts that the program shows.
    /// </summary>
    public static class Texts
    {
        #region Labels

        /// <summary>
        /// Also used as the caption of every message box shown through MainWindowVM.Show.
        /// </summary>
        public const string L_APP_TITLE = "Evbevan";
        public const string L_APK_FILES_FILTER = "Android applications (*.apk)";
        public const string L_SCREEN_COPY_PREFIX = "Evbevan screen copy";

        /// <summary>
        /// Labels of headset types, with a fallback label for an unknown type.
        /// </summary>
        public const string L_DEVICE_TYPE_PICO = "Pico";
        public const string L_DEVICE_TYPE_OCULUS_GO = "Oculus Go";
        public const string L_DEVICE_TYPE_UNKNOWN = "Unknown headset";

        /// <summary>
        /// Labels of adb device states; the unauthorized text also tells the user what to do on the
        /// headset, and the last one is the fallback for any other state.
        /// </summary>
        public const string L_DEVICE_STATE_DEVICE = "Connected";
        public const string L_DEVICE_STATE_NO_DEVICE = "No device";
        public const string L_DEVICE_STATE_OFFLINE = "Offline";
        public const string L_DEVICE_STATE_UNAUTHORIZED = "Unauthorized: allow USB debugging on the headset";
        public const string L_DEVICE_STATE_UNKNOWN = "Unknown state";

        #endregion

        #region Messages

        public const string MSG_CHECK_EVBEVAN_UPDATE_ERROR = "Evbevan could not be updated.";
        /// <summary>
        /// Unlike the facultative confirmation, the mandatory one warns that the program closes if
        /// the user declines.
        /// </summary>
        public const string MSG_CHECK_EVBEVAN_UPDATE_FACULTATIVE_CONFIRM = "A new version of Evbevan is available. Install it now?";
        public const string MSG_CHECK_EVBEVAN_UPDATE_MANDATORY_CONFIRM = "A mandatory new version of Evbevan is available. Install it now? Evbevan closes otherwise.";
        public const string MSG_CHECK_EVBEVAN_UPDATE_UP_TO_DATE = "Evbevan is up to date.";
        /// <summary>
        /// Asked during an update; it has its own error text for when restoring the settings fails.
        /// </summary>
        public const string MSG_EVBEVAN_UPDATE_RESTORE_PARAMS_CONFIRM = "Restore the default settings of Evbevan during the update?";
        public const string MSG_EVBEVAN_UPDATE_RESTORE_PARAMS_ERROR = "The settings could not be restored.";

        public const string MSG_CONFIG_SHARE_SCREEN_CONFIRM = "The headset's settings are open. Show the headset's screen?";
        public const string MSG_DELETE_EVBEVAN_DATA_CONFIRM = "Delete Evbevan's data on this headset?";
        public const string MSG_DELETE_EVBEVAN_DATA_ERROR = "Evbevan's data could not be deleted on this headset.";
        /// <summary>
        /// Several confirmations and success texts warn that the headset reboots, so the user
        /// expects it before answering.
        /// </summary>
        public const string MSG_INIT_KIOSK_MODE_PICO_CONFIRM = "Start this Pico headset in kiosk mode? It reboots.";
        public const string MSG_INIT_KIOSK_MODE_PICO_ERROR = "Kiosk mode could not be set on this headset.";
        public const string MSG_REBOOT_CONFIRM = "Reboot this headset?";

        public const string MSG_EVDEZA_APP_CONFIGURATION_ERROR = "The application's configuration could not be read or written.";
        public const string MSG_EVDEZA_APP_CONFIGURATION_SUCCESS = "The application's configuration was written. The headset reboots.";

        /// <summary>
        /// Install and update have separate texts, and only the update success mentions a reboot.
        /// </summary>
        public const string MSG_INSTALL_ERROR = "The application could not be installed.";
        public const string MSG_INSTALL_SUCCESS = "The application was installed.";
        public const string MSG_UPDATE_ERROR = "The application could not be updated.";
        public const string MSG_UPDATE_SUCCESS = "The application was updated. The headset reboots.";

        public const string MSG_OPEN_SCREENSHOTS_DIRECTORY_ERROR = "The screenshots folder could not be opened.";
        public const string MSG_TAKE_SCREENSHOT_ERROR = "The screenshot could not be taken.";
        /// <summary>
        /// Format string: {0} is the root folder, under which each headset gets its own folder.
        /// </summary>
        public const string MSG_TAKE_SCREENSHOT_INFO_FORMAT = "Screenshots are saved in one folder per headset under {0}.";

        public const string MSG_RESET_APP_SESSION_CONFIRM = "Archive the application's session and start a new one? The headset reboots.";
        public const string MSG_RESET_APP_SESSION_ERROR = "The application's session could not be reset.";
        public const string MSG_UNLOCK_APPLICATION_CONFIRM = "Unlock the application? The headset reboots.";
        public const string MSG_UNLOCK_APPLICATION_ERROR = "The application could not be unlocked.";

        public const string MSG_SCREEN_COPY_ERROR = "The headset's screen could not be shown.";

        /// <summary>
        /// The send-data texts cover both the headset's and the program's technical data.
        /// </summary>
        public const string MSG_SEND_DATA_CONFIRM = "Send the technical data of this headset and of Evbevan?";
        public const string MSG_SEND_DATA_ERROR = "The technical data could not be sent.";
        public const string MSG_SEND_DATA_SUCCESS = "The technical data was sent.";

        /// <summary>
        /// Two sets of texts: one for removing all the company's applications and one for removing
        /// the single application.
        /// </summary>
        public const string MSG_UNINSTALL_ALL_EVDEZA_APPS_CONFIRM = "Uninstall all the Evdeza applications from this headset?";
        public const string MSG_UNINSTALL_ALL_EVDEZA_APPS_ERROR = "The Evdeza applications could not be uninstalled.";
        public const string MSG_UNINSTALL_ALL_EVDEZA_APPS_SUCCESS = "The Evdeza applications were uninstalled.";
        public const string MSG_UNINSTALL_EVDEZA_APP_CONFIRM = "Uninstall the Evdeza application from this headset?";
        public const string MSG_UNINSTALL_EVDEZA_APP_ERROR = "The Evdeza application could not be uninstalled.";
        public const string MSG_UNINSTALL_EVDEZA_APP_SUCCESS = "The Evdeza application was uninstalled.";

        #endregion
    }
}
