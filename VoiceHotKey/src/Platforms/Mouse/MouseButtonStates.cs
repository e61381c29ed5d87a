namespace VoiceHotKey.Platforms.Mouse;

public enum MouseButtonStates
{
    Down,
    Up
}
