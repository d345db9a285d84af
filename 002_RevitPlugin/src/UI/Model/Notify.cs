using System.ComponentModel;

namespace RevitPlugin.UI.Model
{
    /// <summary>
    /// Base of the bindable objects: raises PropertyChanged for a named property.
    /// </summary>
    public class Notify : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
