global using VoiceHotKeyService = VoiceHotKey.Services.VoiceHotKeyService;
