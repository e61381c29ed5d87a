/*
 * Reorders prompts by dragging: a drag carries the item under a private format, and a drop on
 * another prompt asks the view model to move the item to that prompt's index.
 */
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace VoiceHotKey.UI.AI;

/// <summary>
/// The custom prompts of AITabViewModel, shared by the AI tab and EditPromptsWindow. A prompt is
/// dragged by its handle and dropped on another prompt to take its place.
/// </summary>
internal partial class AIPromptsEditorView : UserControl
{
    /// <summary>
    /// Only data in this format is accepted, so other drags show no drop effect.
    /// </summary>
    private const string DragFormat = "VoiceHotKey.AIPrompt";

    /// <summary>
    /// Half opacity while an item is dragged, full otherwise.
    /// </summary>
    public static readonly IValueConverter DraggingOpacity = new FuncValueConverter<bool, double>(x => x ? 0.5 : 1.0);

    public AIPromptsEditorView()
    {
        InitializeComponent();
        // Handled on the whole control, so drops on any prompt row reach OnDrop.
        AddHandler(DragDrop.DragOverEvent, OnDragOver);
        AddHandler(DragDrop.DropEvent, OnDrop);
    }

    private async void DragHandle_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is not Control { DataContext: AITabItemViewModel item })
        {
            return;
        }

        var data = new DataObject();
        data.Set(DragFormat, item);
        item.IsDragging = true;
        try
        {
            await DragDrop.DoDragDrop(e, data, DragDropEffects.Move);
        }
        finally
        {
            // Reset in finally so the item is not left faded if the drag throws.
            item.IsDragging = false;
        }
    }

    private static void OnDragOver(object? sender, DragEventArgs e)
    {
        e.DragEffects = e.Data.Contains(DragFormat) ? DragDropEffects.Move : DragDropEffects.None;
    }

    private void OnDrop(object? sender, DragEventArgs e)
    {
        // A drop needs the view model, the dragged item and a target element carrying a prompt
        // item; anything else is ignored.
        if (DataContext is not AITabViewModel viewModel
            || e.Data.Get(DragFormat) is not AITabItemViewModel item
            || (e.Source as Control)?.DataContext is not AITabItemViewModel target)
        {
            return;
        }

        viewModel.Move(item, viewModel.Items.IndexOf(target));
    }
}
