/*
 * View model for the upgrade window, with one command. The command opens the
 * subscription-management link from the account service in a browser, then raises
 * UpgradePlanClicked so that subscribers, such as the window's owner, can react.
 */
using JetBrains.Annotations;
using ReactiveUI;
using System.Reactive;
using VoiceHotKey.Services;
using VoiceHotKey.Utils;

namespace VoiceHotKey.UI.Plan
{
	[UsedImplicitly]
	internal class UpgradePlanWindowViewModel : ReactiveObject
	{
		#region Поля, свойства и конструкторы

		/// <summary>
		/// Конструктор
		/// </summary>
		public UpgradePlanWindowViewModel(IAccountService accountService)
		{
			ReactiveCommand<Unit, Unit> upgradePlanCommand = ReactiveCommand.Create(() =>
			{
				BrowserUtils.OpenLink(accountService.GetManageSubscriptionLink());
				// The event fires only after OpenLink returns, so if opening the link throws, no
				// event is raised.
				UpgradePlanClicked?.Invoke(this, EventArgs.Empty);
			});
			UpgradePlanCommand = upgradePlanCommand;
		}

		public string ErrorMessage { get; set; } = string.Empty;

		public ReactiveCommand<Unit, Unit> UpgradePlanCommand { get; }

		#endregion Поля, свойства и конструкторы

		#region Прочие события

		public event EventHandler UpgradePlanClicked;

		#endregion Прочие события
	}
}
