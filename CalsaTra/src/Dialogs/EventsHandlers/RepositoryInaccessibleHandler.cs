using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Repository;
using CalsaTra.Resources;

namespace CalsaTra.Dialogs.EventsHandlers
{
    /// <summary>
    /// Tells the user the settings files cannot be read or written, naming the files.
    /// </summary>
    public class RepositoryInaccessibleHandler : IListen<RepositoryInaccessibleEvent>
    {
        private readonly IDialogs _dialogs;

        public RepositoryInaccessibleHandler(IDialogs dialogs)
        {
            _dialogs = dialogs;
        }

        public Task Handle(RepositoryInaccessibleEvent e)
        {
            return _dialogs.ShowError(
                () => Texts.ErrorRepositoryInaccessible,
                description: () => Texts.ErrorRepositoryInaccessibleDescription,
                descriptionStringFormatParams: new object[] { e.FullFileNames });
        }
    }
}
