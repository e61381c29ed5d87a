/*
 * Represents one match-and-replace row in an editable substitution list, with a validation rule on
 * Match. A blank Match is accepted, and a pattern is compiled only when SubstitutionPair.IsRegEx
 * treats it as a regular expression. IsEmpty depends only on Match.
 */
using System;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using VoiceHotKey.Lang;
using VoiceHotKey.Settings;
using VoiceHotKey.UI.Settings.Fragments;
using ReactiveUI;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;

namespace VoiceHotKey.UI.Settings
{
	sealed class SubstitutionItem : ReactiveValidationObject, ICollectionItem
	{
		string _replace;
		string _match;

		public SubstitutionItem( int index, string match, string replace )
		{
			Index = index;
			_match = match;
			_replace = replace;
			this.ValidationRule( viewModel => viewModel.Match,
				match => string.IsNullOrWhiteSpace( match ) || IsValidRegex( match ),
				Resources.ShouldBeValidRegexExpression );
		}

		public int Index { get; set; }

		bool IsValidRegex( string pattern )
		{
			if( !SubstitutionPair.IsRegEx( pattern ) )
			{
				// Plain text patterns are never compiled, so they are always valid here.
				return true;
			}

			try
			{
				new Regex( pattern );
				return true;
			}
			catch( Exception )
			{
				// Any exception thrown by the Regex constructor marks the pattern invalid instead
				// of propagating.
				return false;
			}
		}

		public string Match
		{
			get
			{
				return _match;
			}
			set
			{
				this.RaiseAndSetIfChanged( ref _match, value );
				// IsEmpty is derived from Match, so its change is raised here for listeners bound
				// to it.
				this.RaisePropertyChanged( nameof( IsEmpty ) );
			}
		}

		public string Replace
		{
			get
			{
				return _replace;
			}
			set
			{
				this.RaiseAndSetIfChanged( ref _replace, value );
			}
		}

		/// <summary>
		/// A row with only Replace filled counts as empty, and a Match of a single space is not
		/// empty but still passes validation.
		/// </summary>
		public bool IsEmpty => string.IsNullOrEmpty( Match );
	}
}
