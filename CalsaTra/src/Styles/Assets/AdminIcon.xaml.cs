namespace CalsaTra.Styles.Assets;

/// <summary>
/// Interaction logic for AdminIcon.xaml
/// </summary>
public partial class AdminIcon
{
    /// <summary>
    /// Admin icon graphic; its visuals come from the BaseIcon markup.
    /// </summary>
    public AdminIcon()
    {
        InitializeComponent();
    }
}
