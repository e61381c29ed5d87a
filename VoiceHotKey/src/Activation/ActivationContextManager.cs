/*
 * Owns at most one current ActivationContext and decides, for each input stroke, whether an event
 * joins that context or starts a new one. All access happens under one lock, and the Started,
 * Completed and Aborted events are raised while that lock is held. A context that is missing or
 * already marked IsHandled counts as gone: every public method then clears it and does nothing
 * else. Complete and Abort dispose the context after raising their event, and a context's timeout
 * calls Complete.
 */
using System;
using NLog;
using VoiceHotKey.Platforms;
using VoiceHotKey.Settings;

namespace VoiceHotKey.Activation;

internal class ActivationContextManager
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly IAppOptionsManager _appOptionsManager;
    /// <summary>
    /// The stroke that created the current context; callers compare against it to tell a release in
    /// the same stroke from one in a later stroke.
    /// </summary>
    public Guid CreationStrokeGuid { get; private set; } = Guid.NewGuid();
    private ActivationContext? _current;
    private readonly object _lockObj = new object();
    private Guid _currentStrokeGuid = Guid.NewGuid();

    public event EventHandler<ActivationContext>? Completed;
    public event EventHandler<ActivationContext>? Aborted;
    public event EventHandler<ActivationContext>? Started;

    public ActivationContextManager(IAppOptionsManager appOptionsManager)
    {
        _appOptionsManager = appOptionsManager;
    }

    private ActivationContext CreateNew()
    {
        lock (_lockObj)
        {
            ClearContext();

            // TryGetCurrent has already set _currentStrokeGuid before this runs, so the new
            // context records the incoming stroke.
            _current = new ActivationContext(_appOptionsManager.Recording, _currentStrokeGuid);
            CreationStrokeGuid = _currentStrokeGuid;
            _current.CancelledByTimeout += ContextOnCancelledByTimeout;

            return _current;
        }
    }

    private void ClearContext()
    {
        if (_current == null)
        {
            return;
        }

        // Unsubscribing before disposing keeps a late timer tick from the old context from calling
        // Complete on a newer one.
        _current.CancelledByTimeout -= ContextOnCancelledByTimeout;
        _current.Dispose();
        _current = null;
    }

    private void ContextOnCancelledByTimeout(object? sender, EventArgs e)
    {
        Complete();
    }

    public bool TryGetCurrent(Guid strokeGuid, out ActivationContext? ctx)
    {
        lock (_lockObj)
        {
            // Same stroke: returns false, with ctx set to the live context, or null if there is
            // none.
            if (_currentStrokeGuid == strokeGuid)
            {
                if (_current == null || _current.IsHandled)
                {
                    ClearContext();
                    ctx = null;
                    return false;
                }

                ctx = _current;
                return false;
            }

            // New stroke: creates a fresh context and returns false when none is live; otherwise
            // returns true with the existing context.
            _currentStrokeGuid = strokeGuid;
            if (_current == null || _current.IsHandled)
            {
                ClearContext();
                ctx = CreateNew();
                return false;
            }

            ctx = _current;
            return true;
        }
    }

    public ActivationContext? GetCurrent()
    {
        lock (_lockObj)
        {
            if (_current == null || _current.IsHandled)
            {
                ClearContext();
                return null;
            }

            return _current;
        }
    }

    public void Complete()
    {
        lock (_lockObj)
        {
            if (_current == null || _current.IsHandled)
            {
                ClearContext();
                return;
            }

            Completed?.Invoke(this, _current);

            ClearContext();
        }
    }

    public void Start()
    {
        lock (_lockObj)
        {
            if (_current == null || _current.IsHandled)
            {
                ClearContext();
                return;
            }

            Started?.Invoke(this, _current);
        }
    }

    public void Abort()
    {
        lock (_lockObj)
        {
            if (_current == null || _current.IsHandled)
            {
                ClearContext();
                return;
            }

            Aborted?.Invoke(this, _current);

            ClearContext();
        }
    }
}
