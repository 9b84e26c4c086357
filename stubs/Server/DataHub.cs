// Stands in for the missing MelbeVio server: the hub that tells clients data changed (message "DataChanged").
using Microsoft.AspNetCore.SignalR;

namespace MelbeVio.Server;

/// <summary>Clients connect with or without an access token; DataStore.Changed() sends to all of them.</summary>
public class DataHub : Hub
{
}
