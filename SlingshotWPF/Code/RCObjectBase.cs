using System.ComponentModel;

namespace SlingshotWPF.Code
{
    /// <summary>
    /// A model object that tells bindings when one of its properties changes.
    /// </summary>
    public class RCObjectBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            // The null-conditional invoke reads the handler once, so a handler removed on another
            // thread cannot cause a null call.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
