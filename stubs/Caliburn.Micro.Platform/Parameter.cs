// Stand-in for Caliburn.Micro's WPF platform: a value passed to the method an ActionMessage calls.
namespace Caliburn.Micro;

/// <summary>
/// One argument of an ActionMessage.
/// </summary>
public class Parameter
{
    public object Value { get; set; }
}
