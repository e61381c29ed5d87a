/*
 * Holds one editable AI item (id, title, prompt and selected model) as a ReactiveUI view model
 * that raises change notifications, built either from a saved AIItemDto or with default text and a
 * fresh id. ToDto converts it back, trimming the text and falling back to the first listed model's
 * name. Invalidate re-resolves the model from that DTO through the shared models list.
 */
using ReactiveUI;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using VoiceHotKey.Settings;

namespace VoiceHotKey.UI.AI
{
    internal class AITabItemViewModel : ReactiveObject
    {
        private string _id;
        private string _title;
        private string _prompt;
        private bool _isDragging;
        private AIModelViewModel _model;
        private bool _isDraggable = true;

        public AITabItemViewModel(AIModelsViewModel models, AIItemDto dto)
        {
            Models = models;
            _title = dto.Name;
            _prompt = dto.Prompt;
            _id = dto.Id;
            _model = models.GetModel(dto);
        }

        public AITabItemViewModel(AIModelsViewModel models)
        {
            Models = models;
            _title = "New item";
            _prompt = "Your custom prompt for GPT";
            _id = AIItemDto.NewId();
            // _model is still null here, so ToDto passes the first listed model's name, or an
            // empty string if there are no models, to the lookup.
            _model = models.GetModel(ToDto());
        }

        public void Invalidate()
        {
            Model = Models.GetModel(ToDto());
        }

        public AIItemDto ToDto()
        {
            var model = _model?.Model ?? Models.Items.FirstOrDefault()?.Model ?? string.Empty;
            return new AIItemDto(_title?.Trim() ?? string.Empty, model, _prompt?.Trim() ?? string.Empty, Id);
        }

        public string Id { get => _id; set => this.RaiseAndSetIfChanged(ref _id, value); }

        public string Title { get => _title; set => this.RaiseAndSetIfChanged(ref _title, value); }

        public string Prompt { get => _prompt; set => this.RaiseAndSetIfChanged(ref _prompt, value); }

        public AIModelViewModel Model { get => _model; set
        {
            // A null assignment is ignored, so the previously selected model is kept.
            if (value == null)
            {
                return;
            }

            this.RaiseAndSetIfChanged(ref _model, value);
        }
        }

        public AIModelsViewModel Models { get; }

        public bool IsDragging { get => _isDragging; set => this.RaiseAndSetIfChanged(ref _isDragging, value); }

        public bool IsDraggable { get => _isDraggable; set => this.RaiseAndSetIfChanged(ref _isDraggable, value); }

        public bool ShouldSave()
        {
            // Saving needs non-whitespace text in either field; an empty title with prompt "x"
            // still counts.
            return !string.IsNullOrWhiteSpace(Title) || !string.IsNullOrWhiteSpace(Prompt);
        }
    }
}
