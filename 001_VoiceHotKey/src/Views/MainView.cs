namespace VoiceHotKey.Views {
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Media;
    using Avalonia.Media.Imaging;
    using VoiceHotKey.Lang;
    using VoiceHotKey.UI.About;
    using VoiceHotKey.UI.AI;
    using VoiceHotKey.UI.Account;
    using VoiceHotKey.UI.Files;
    using VoiceHotKey.UI.History;
    using VoiceHotKey.UI.Settings;
    using VoiceHotKey.UI.Settings.Fragments;
    using VoiceHotKey.ViewModels;
    
    
    internal class MainView : Avalonia.ReactiveUI.ReactiveUserControl<VoiceHotKey.ViewModels.MainViewModel> {
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.1.3.0")]
        internal Avalonia.Controls.TabControl TabControl;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.1.3.0")]
        internal VoiceHotKey.UI.Account.AccountView AccountView;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.1.3.0")]
        internal Avalonia.Controls.TabItem HistoryTab;
        
        public MainView() {
            InitializeComponent(true);
        }
        
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.1.3.0")]
        public void InitializeComponent(bool loadXaml = true) {
            if (loadXaml) {
                global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            }
            TabControl = this.FindNameScope()?.Find<Avalonia.Controls.TabControl>("TabControl");
            AccountView = this.FindNameScope()?.Find<VoiceHotKey.UI.Account.AccountView>("AccountView");
            HistoryTab = this.FindNameScope()?.Find<Avalonia.Controls.TabItem>("HistoryTab");
        }
    }
}
