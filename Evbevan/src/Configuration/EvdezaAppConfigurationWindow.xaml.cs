/*
 * Dialog that edits two boolean flags of a device's app configuration, prefilled from the current
 * DTO when one is given. IsDebugMode and IsCongressMode stay false until the confirm button copies
 * the checkbox states into them and sets DialogResult to true. If the device is killed while the
 * window is open, the window closes with a null result. Closing always removes the OnKilled
 * subscription.
 */
using Evbevan.Devices;
using Evbevan.DTO;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Evbevan.Configuration
{
    /// <summary>
    /// Interaction logic for EvdezaAppConfigurationWindow.xaml
    /// </summary>
    public partial class EvdezaAppConfigurationWindow : Window
    {
        private readonly AdbDeviceVM m_AdbDeviceViewModel;

        public bool IsDebugMode { get; private set; }
        public bool IsCongressMode { get; private set; }

        public EvdezaAppConfigurationWindow(AdbDeviceVM pAdbDeviceVM, EvdezaAppConfigurationDTO pCurrentConfiguration)
        {
            m_AdbDeviceViewModel = pAdbDeviceVM;
            IsDebugMode = false;
            IsCongressMode = false;

            // Subscribed for the whole life of the window. ConfigWindow_Closed removes it, so the
            // device's event no longer points at a closed window.
            m_AdbDeviceViewModel.OnKilled += OnDeviceKilled;
            Closed += ConfigWindow_Closed;

            InitializeComponent();

            if (pCurrentConfiguration != null)
            {
                m_IsDebugModeCheckbox.IsChecked = pCurrentConfiguration.isDebugMode;
                m_IsCongressModeCheckbox.IsChecked = pCurrentConfiguration.isCongressMode;
            }
        }

        [SuppressMessage("Style", "IDE0060:Supprimer le paramètre inutilisé", Justification = "<En attente>")]
        private void OnDeviceKilled(AdbDeviceVM pAdbDeviceVM)
        {
            // A null result lets the caller tell a forced close caused by the device going away
            // from a confirmed one.
            DialogResult = null;
            Close();
        }

        [SuppressMessage("Style", "IDE0060:Supprimer le paramètre inutilisé", Justification = "<En attente>")]
        private void ConfigWindow_Closed(object pSender, EventArgs pArgs)
        {
            m_AdbDeviceViewModel.OnKilled -= OnDeviceKilled;
        }

        [SuppressMessage("Style", "IDE0060:Supprimer le paramètre inutilisé", Justification = "<En attente>")]
        private void ConfirmButton_Click(object pSender, RoutedEventArgs pArgs)
        {
            // GetValueOrDefault maps an unchecked or indeterminate (null) checkbox state to false.
            IsDebugMode = m_IsDebugModeCheckbox.IsChecked.GetValueOrDefault();
            IsCongressMode = m_IsCongressModeCheckbox.IsChecked.GetValueOrDefault();
            DialogResult = true;
            Close();
        }
    }
}
