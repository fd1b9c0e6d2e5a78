/*
 * Turns one status value into three observable visibility flags, one each for activity, success
 * and failure.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SelneNix.Controls;

[INotifyPropertyChanged]
public partial class IsmStatusIndicator : ContentView
{

	public enum Status
	{
		None,
		Activity,
		Success,
		Failure,
		/// <summary>
		/// These aliases reuse the values above, so Unknown behaves as None and hides all three
		/// flags.
		/// </summary>
		Unknown = None,
		Pending = Activity,
		Error = Failure,
	}

	public Status CurrentStatus
	{
		get => _currentStatus;
		set
		{
			// Equal values return early, including an alias such as Pending when the status is
			// already Activity.
			if (_currentStatus == value) return;
			_currentStatus = value;

			ActivityVisible = _currentStatus == Status.Activity;
			SuccessVisible = _currentStatus == Status.Success;
			FailureVisible = _currentStatus == Status.Failure;
		}
	}
	[ObservableProperty]
	bool _activityVisible;
	[ObservableProperty]
	bool _successVisible;
	[ObservableProperty]
	bool _failureVisible;

	Status _currentStatus = Status.None;


	public IsmStatusIndicator()
	{
		InitializeComponent();
	}
}
