// [INotifyPropertyChanged] on a class whose base is a MAUI BindableObject: the toolkit skips its own INPC members
// (MVVMTK0001, silenced in the project), and its [ObservableProperty] setters call OnPropertyChanged/OnPropertyChanging
// with event args, which BindableObject takes by property name. These overloads hand them on.
using System.ComponentModel;

namespace MauiEspProvisioning.Pages
{
    public partial class EspProvisioningPage
    {
        protected void OnPropertyChanged(PropertyChangedEventArgs e) => base.OnPropertyChanged(e.PropertyName);

        protected void OnPropertyChanging(System.ComponentModel.PropertyChangingEventArgs e) => base.OnPropertyChanging(e.PropertyName);
    }

    public partial class WiFiSelectionPage
    {
        protected void OnPropertyChanged(PropertyChangedEventArgs e) => base.OnPropertyChanged(e.PropertyName);

        protected void OnPropertyChanging(System.ComponentModel.PropertyChangingEventArgs e) => base.OnPropertyChanging(e.PropertyName);
    }
}

namespace MauiEspProvisioning.Popups
{
    public partial class EnterPasswordPopup
    {
        protected void OnPropertyChanged(PropertyChangedEventArgs e) => base.OnPropertyChanged(e.PropertyName);

        protected void OnPropertyChanging(System.ComponentModel.PropertyChangingEventArgs e) => base.OnPropertyChanging(e.PropertyName);
    }
}
