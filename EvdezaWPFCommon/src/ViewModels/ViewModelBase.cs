/*
 * Adds a busy flag with IsEnabled as its inverse, so bindings can disable UI while work runs.
 */
namespace Evdeza.WPF.Common.ViewModels
{
    public class ViewModelBase : NotifyPropertyChangedImpl
    {
        private bool m_IsBusy;
        public virtual bool IsBusy
        {
            get => m_IsBusy;
            set
            {
                // Both notifications are raised on every set, even when the value does not change,
                // so bindings to IsEnabled refresh as well.
                m_IsBusy = value;
                OnPropertyChanged(nameof(IsBusy));
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public virtual bool IsEnabled
        {
            get => !IsBusy;
            // Setting IsEnabled writes the inverse into IsBusy, so both properties share one
            // backing field.
            set => IsBusy = !value;
        }
    }
}
