/*
 * Looks up an action handler by its action string; the handlers are copied into an array once, and
 * a lookup returns the first match by exact string comparison or null.
 */
using System.Collections.Generic;
using System.Linq;
using VoiceHotKey.Activation;
using VoiceHotKey.Pipelines;
using VoiceHotKey.Settings;

namespace VoiceHotKey.ActionsHandlers;

internal class ActionsHandler
{
    private readonly IActionHandler[] _actionHandlers;

    public ActionsHandler(IEnumerable<IActionHandler> actionHandlers)
    {
        _actionHandlers = actionHandlers.ToArray();
    }

    public IActionHandler? GetHandlerOrDefault(string action)
    {
        return _actionHandlers.FirstOrDefault(x => x.Action == action);
    }
}
