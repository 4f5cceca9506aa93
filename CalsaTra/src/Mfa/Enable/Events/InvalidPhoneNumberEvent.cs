namespace CalsaTra.Mfa.Enable.Events;

/// <summary>
/// The service rejected the entered phone number; Message is the text to show at the number entry.
/// </summary>
public class InvalidPhoneNumberEvent
{
    public InvalidPhoneNumberEvent(string message)
    {
        Message = message;
    }

    public string Message { get; }
}
