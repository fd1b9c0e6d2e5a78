namespace SelneNix.Enums;

/// <summary>
/// The buttons an action popup shows.
/// </summary>
public enum PopupType
{
    Ok,
    OkCancel,
    YesNo,
    DeleteCancel,
}

/// <summary>
/// What an action popup closes with; Cancel and No close with no result.
/// </summary>
public enum PopupResult
{
    Ok,
    Yes,
    Delete,
}
