namespace CalsaTra.Mfa.Enable.Events;

/// <summary>
/// The phone number the user entered for text-message sign-in; the verify step texts a code to it.
/// </summary>
public class PhoneNumberEnteredEvent
{
    public PhoneNumberEnteredEvent(string phoneNumber)
    {
        PhoneNumber = phoneNumber;
    }

    public string PhoneNumber { get; }
}
