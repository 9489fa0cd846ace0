namespace Junior.Operations.Components.Shared;

/// <summary>
/// Tells the open screens of this server that an entity type was changed (created, updated or
/// deleted). One instance per server; the API client raises it, <see cref="LiveUpdates"/> listens.
/// </summary>
public sealed class EntityChangeNotice
{
    public event Action<string>? Changed;

    public void Raise(string entityType) => Changed?.Invoke(entityType);
}
