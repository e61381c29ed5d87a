/*
 * Base screen whose load and unload hooks do nothing until a subclass overrides them.
 */
using System.Threading.Tasks;

namespace VoiceHotKey.ViewModels;

public class Screen : ViewModelBase, ILoadable
{
    public virtual Task OnUnLoadedAsync(object view)
    {
        return Task.CompletedTask;
    }
    
    public virtual Task OnLoadedAsync(object view)
    {
        return Task.CompletedTask;
    }
}
