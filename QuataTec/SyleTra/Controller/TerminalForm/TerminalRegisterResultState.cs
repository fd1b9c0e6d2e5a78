namespace SyleTra.Controller.TerminalForm;

/// <summary>
/// Represents the state of the registration result in the terminal form.
/// </summary>
public enum TerminalRegisterResultState
{
    /// <summary>
    /// Value 0, so a missing or unrecognised "s" deserializes to Unknown.
    /// </summary>
    Unknown,

    TerminalDisabled,

    /// <summary>
    /// Pinned at 100; callers must compare with Success, not treat nonzero as success.
    /// </summary>
    Success = 100
}
