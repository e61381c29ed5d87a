using System.Threading.Tasks;

namespace VoiceHotKey.ViewModels;

public interface ILoadable
{
    Task OnLoadedAsync(object view);

    Task OnUnLoadedAsync(object view);
}
