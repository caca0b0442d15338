/*
 * Records one model change: the model before and after, the command that caused it if any, a UTC
 * creation time and optional nested events. Description uses the command's text, or a fixed text
 * when there is no command.
 */
using System;
using System.Collections.Generic;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Domain event signaling model changes
/// </summary>
public sealed record ModelChangedEvent
{
    public ValnevikModel PreviousModel { get; init; } = null!;
    public ValnevikModel NewModel { get; init; } = null!;
    public ICommand? Command { get; init; }
    public DateTimeOffset Timestamp { get; init; } = DateTimeOffset.UtcNow;
    public IReadOnlyList<ModelChangedEvent>? SubEvents { get; init; }

    public string Description => Command?.Description ?? "Model changed";
}
