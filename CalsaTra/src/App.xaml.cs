using CalsaTra.Boot;

namespace CalsaTra
{
    /// <summary>
    /// The program's entry: the bootstrapper builds the container and opens the first window on
    /// start-up.
    /// </summary>
    public partial class App
    {
        private readonly AutofacBootstrapper _bootstrapper;

        public App()
        {
            InitializeComponent();
            _bootstrapper = new AutofacBootstrapper();
        }
    }
}
