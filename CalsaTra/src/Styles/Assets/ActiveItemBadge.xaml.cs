namespace CalsaTra.Styles.Assets;

/// <summary>
/// Interaction logic for ActiveItemBadge.xaml
/// </summary>
public partial class ActiveItemBadge
{
    /// <summary>
    /// Badge graphic; its visuals come from the BaseIcon markup.
    /// </summary>
    public ActiveItemBadge()
    {
        InitializeComponent();
    }
}
