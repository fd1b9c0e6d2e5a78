// [INotifyPropertyChanged] on a ContentView: the toolkit skips its own INPC members (MVVMTK0001, silenced in the
// project), and its [ObservableProperty] setters call OnPropertyChanged/OnPropertyChanging with event args, which
// BindableObject takes by property name. These overloads hand them on.
using System.ComponentModel;

namespace AldeRo.ContentViews;

public partial class ForgotPasswordView
{
    protected void OnPropertyChanged(PropertyChangedEventArgs e) => base.OnPropertyChanged(e.PropertyName);

    protected void OnPropertyChanging(System.ComponentModel.PropertyChangingEventArgs e) => base.OnPropertyChanging(e.PropertyName);
}
