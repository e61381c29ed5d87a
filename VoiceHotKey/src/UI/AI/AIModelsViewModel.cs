/*
 * Builds the bindable list of AI model choices from the models manager, ordered with valid models
 * first and then by name. Invalidate rebuilds the list from scratch, and GetModel resolves the
 * entry for an AI item, falling back to the first available or first listed model and writing that
 * choice back through the manager.
 */
using System.Linq;
using System.Collections.ObjectModel;
using System.Runtime;
using System.Runtime.CompilerServices;
using ReactiveUI;
using VoiceHotKey.Lang;
using VoiceHotKey.Services.VoiceHotKeyService;
using VoiceHotKey.Settings;

namespace VoiceHotKey.UI.AI;

internal sealed class AIModelsViewModel : ReactiveObject
{
	private readonly AIModelsManager _aiModelsManager;

	public ObservableCollection<AIModelViewModel> Items { get; } = new();

	public AIModelsViewModel(AIModelsManager aiModelsManager)
	{
		_aiModelsManager = aiModelsManager;

		Invalidate();
	}

	public void Invalidate()
	{
		Items.Clear();

		// Valid models get sort key 0 and invalid ones get 1, so valid models come first and each
		// group is ordered by name.
		var models = _aiModelsManager.OptionModels().OrderBy(x => _aiModelsManager.IsValidModel(x) ? 0 : 1).ThenBy(x => x.Name);
		foreach (var model in models)
		{
			Items.Add(new AIModelViewModel(_aiModelsManager, model));
		}
	}

	/// <summary>
	/// Lookup goes in this order: an exact Model match, then the first available entry, then any
	/// entry. Only the two fallbacks call SetModel to store the replacement on the item.
	/// </summary>
	public AIModelViewModel GetModel(AIItemDto aiItemDto)
	{
		var alreadyExists = Items.FirstOrDefault(x => x.Model == aiItemDto.Model);
		if (alreadyExists is not null) return alreadyExists;

		var available = Items.FirstOrDefault(x => x.Available);
		if (available is not null)
		{
			_aiModelsManager.SetModel(aiItemDto, available.Dto);
			return available;
		}

		var any = Items.FirstOrDefault();
		if (any is not null)
		{
			_aiModelsManager.SetModel(aiItemDto, any.Dto);
			return any;
		}

		// This is reached only when Items is empty. A placeholder entry uses the item's model
		// string as both model and name, with empty collections. It is added to Items, so a later
		// call finds it by Model.
		var dto = new AIModelDto(aiItemDto.Model, aiItemDto.Model, [], []);
		var newModel = new AIModelViewModel(_aiModelsManager, dto);
		Items.Add(newModel);

		return newModel;
	}
}

internal class AIModelViewModel(AIModelsManager? aiModelsManager, AIModelDto dto) : ReactiveObject
{
	public AIModelDto Dto { get; } = dto;

	public string Details => Available ? string.Empty : $"({Resources.PlanUpdgradeRequired})";

	public string Model => Dto.Model;
	public string Name => Dto.Name;
	public bool NotAvailable => !Available;
	/// <summary>
	/// Available is computed once, at construction. A null manager counts as available.
	/// </summary>
	public bool Available { get; } = aiModelsManager?.IsValidModel(dto) ?? true;

	public override string ToString() => Model;
}
