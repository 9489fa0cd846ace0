using Microsoft.AspNetCore.Components;

namespace Junior.Operations.Components.Shared;

/// <summary>
/// Renders nothing; calls <see cref="OnChanged"/> when an entity of a type in <see cref="Watch"/>
/// was changed through this server, by this user or another.
/// </summary>
public sealed class LiveUpdates : ComponentBase, IDisposable
{
    [Inject] private EntityChangeNotice Notice { get; set; } = default!;

    /// <summary>Entity type names, e.g. "Exam".</summary>
    [Parameter] public string[] Watch { get; set; } = [];

    [Parameter] public EventCallback OnChanged { get; set; }

    protected override void OnInitialized() => Notice.Changed += OnNotice;

    private void OnNotice(string entityType)
    {
        if (Watch.Contains(entityType))
            _ = InvokeAsync(() => OnChanged.InvokeAsync());
    }

    public void Dispose() => Notice.Changed -= OnNotice;
}
