/*
 * Raises PropertyChanged for derived view models; OnPropertyChanged does nothing when no handler
 * is subscribed.
 */
using System.ComponentModel;

namespace Evdeza.WPF.Common
{
    public class NotifyPropertyChangedImpl : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string pPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pPropertyName));
        }
    }
}
