namespace Junior.Core.Contracts;

/// <summary>GET /healthz: who answers, in which version, since when.</summary>
public sealed class HealthReportDto
{
    public string Component { get; set; } = "";
    public string Version { get; set; } = "";
    public DateTime StartedAtUtc { get; set; }
}

/// <summary>One log line of a component's recent-log buffer.</summary>
public sealed class LogEntryDto
{
    public DateTime TimestampUtc { get; set; }
    public string Level { get; set; } = "";
    public string Category { get; set; } = "";
    public string Message { get; set; } = "";
    public string? Exception { get; set; }
}

/// <summary>A module's recent log lines, or the reason they could not be read.</summary>
public sealed class ModuleLogsDto
{
    public string Module { get; set; } = "";
    public List<LogEntryDto> Entries { get; set; } = [];
    public string? Error { get; set; }
}

/// <summary>GET /changelog of one module.</summary>
public sealed class ModuleChangelogDto
{
    public string Module { get; set; } = "";
    public string Version { get; set; } = "";
    public string Markdown { get; set; } = "";
    public string? Error { get; set; }
}

/// <summary>The change logs of the whole system, settings first.</summary>
public sealed class SystemChangelogDto
{
    public string SystemRelease { get; set; } = "";
    public List<ModuleChangelogDto> Modules { get; set; } = [];
}

public sealed class RoutingTargetDto
{
    public string Name { get; set; } = "";
    public string BaseUrl { get; set; } = "";
}

public sealed class RouteInfoDto
{
    public string Methods { get; set; } = "";
    public string Path { get; set; } = "";
}

/// <summary>GET /system/routing: the addresses a component calls and the routes it serves.</summary>
public sealed class RoutingInfoDto
{
    public string Component { get; set; } = "";
    public List<RoutingTargetDto> Targets { get; set; } = [];
    public List<RouteInfoDto> Endpoints { get; set; } = [];
}

public sealed class TopologyNodeDto
{
    public string Module { get; set; } = "";
    public bool Reachable { get; set; }
    public List<RoutingTargetDto> Targets { get; set; } = [];
    public List<RouteInfoDto> Endpoints { get; set; } = [];
    public string? Error { get; set; }
}

public sealed class SystemTopologyDto
{
    public DateTime CheckedAtUtc { get; set; }
    public List<TopologyNodeDto> Nodes { get; set; } = [];
}

public sealed class ModuleStatusDto
{
    public string Name { get; set; } = "";
    public bool Reachable { get; set; }
    public int? LatencyMs { get; set; }
    public string? Version { get; set; }
    public DateTime? StartedAtUtc { get; set; }
    public string? Error { get; set; }
}

public sealed class SystemStatusDto
{
    public DateTime CheckedAtUtc { get; set; }
    public List<ModuleStatusDto> Modules { get; set; } = [];
}

/// <summary>A module's request rate limit, as stored; a value never set reads as 0.</summary>
public sealed class RateLimitConfigDto
{
    public int PermitLimit { get; set; }
    public int WindowSeconds { get; set; }
}

/// <summary>A module's sign-in lockout policy, as stored; a value never set reads as 0.</summary>
public sealed class SecurityPolicyDto
{
    public int MaxFailedAttempts { get; set; }
    public int LockoutMinutes { get; set; }
}
