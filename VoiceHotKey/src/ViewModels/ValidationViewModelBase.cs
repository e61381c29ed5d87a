/*
 * Empty base that gives view models ReactiveUI validation support.
 */
using ReactiveUI.Validation.Helpers;

namespace VoiceHotKey.ViewModels;

public class ValidationViewModelBase : ReactiveValidationObject
{
}
