using System.Collections.Generic;
using System.ComponentModel;

namespace IxteRex.Common
{
    /// <summary>
    /// A page's view model: a dictionary that tells its bindings when a value is set.
    /// </summary>
    public class ObservableDictionary : Dictionary<string, object>, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public new object this[string key]
        {
            get { return base[key]; }
            set
            {
                base[key] = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[" + key + "]"));
            }
        }
    }
}
