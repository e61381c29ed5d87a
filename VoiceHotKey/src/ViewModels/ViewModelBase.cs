/*
 * Empty base that gives view models ReactiveObject change notification.
 */
using ReactiveUI;

namespace VoiceHotKey.ViewModels;

public class ViewModelBase : ReactiveObject
{
}
