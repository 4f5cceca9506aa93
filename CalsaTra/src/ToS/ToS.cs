/*
 * Shows a terms-of-service agreement dialog after login when the latest user info asked for one.
 * The user-info handler stores the ShowTos flag, and the login handler reads it, so the dialog
 * appears only if that event was handled first. The stored TosState is checked and, if not agreed,
 * the dialog's callbacks record agreement, log the user out or publish GoToTosCmd.
 */
using Texts = CalsaTra.Resources.Texts;

namespace CalsaTra.ToS
{
	using System.Threading.Tasks;
	using DalnoTro.Utils;
	using Dialogs;
	using Domain.Events;
	using Domain.Repository;
	using Domain.User;
	using Domain.User.Events;
	using Browser;
	using System.Linq.Expressions;

	public class ToS : IListen<UserInfoChangedEvent>, IListen<UserLoggedInEvent>
	{
		private readonly IUserSettingsAndCacheRepository _userRepository;
		private readonly IUser _user;
		private readonly IDialogs _dialogs;
		private readonly IEvents _events;
		/// <summary>
		/// Starts false, so a login handled before any UserInfoChangedEvent shows no dialog.
		/// </summary>
		private bool _isTosRequired;

		public ToS(IUserSettingsAndCacheRepository userRepository, IUser user, IDialogs dialogs, IEvents events)
		{
			_userRepository = userRepository;
			_user = user;
			_dialogs = dialogs;
			_events = events;
		}

		public Task Handle(UserInfoChangedEvent e)
		{
			return SyncTask.Run(() => _isTosRequired = e.UserInfo.ShowTos);
		}

		public async Task Handle(UserLoggedInEvent a)
		{
			if (_isTosRequired)
			{
				await CheckForTos();
			}
		}

		private async Task CheckForTos()
		{
			// IfNull substitutes a fresh TosState when nothing is stored, so a user with no saved
			// state counts as not having agreed.
			var tosState = (await _userRepository.Get<TosState>()).IfNull(new TosState());
			if (tosState.IsTosAgreedTo)
			{
				return;
			}

			await _dialogs.Show(new GeneralDialogViewModel(() => Texts.AgreeTos,
				null, () => Texts.AgreeTosDescription,
				null, () => Texts.ButtonAgreeAndContinue,
				() => Texts.ButtonDisagree,
				() => _userRepository.UpsertProperty<TosState, bool>(s => s.IsTosAgreedTo, true),
				null, () => _user.Logout(),
				() => SyncTask.Run(() => _events.PublishAndForget(new GoToTosCmd()))));
		}
	}

	public class TosState
	{
		public bool IsTosAgreedTo { get; set; }
	}
}
