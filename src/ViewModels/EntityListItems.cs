using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using PelvoTo.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace PelvoTo.Desktop.ViewModels;

/// <summary>One cell of a grid row: display text plus its relative column width.</summary>
public sealed class CellVm(string text, double weight)
{
    public string Text { get; } = text;
    /// <summary>
    /// This width is relative to the other cells in the row, not an absolute size.
    /// </summary>
    public double Weight { get; } = weight;
}

/// <summary>One row in a module list. Local: unsynced outbox entry.</summary>
public sealed class RowVm
{
    /// <summary>
    /// Defaults to empty rather than null, so list code can read these members without null checks.
    /// </summary>
    public string Id { get; init; } = "";
    public bool IsLocal { get; init; }
    public JsonObject Data { get; init; } = new();
    public List<CellVm> Cells { get; init; } = [];
}

/// <summary>One label/value pair in the detail pane.</summary>
public sealed class DetailPair(string label, string value)
{
    public string Label { get; } = label;
    public string Value { get; } = value;
}

/// <summary>Button in the detail pane.</summary>
public sealed class ActionVm(string label, bool primary, OnlineAction action)
{
    public string Label { get; } = label;
    public bool Primary { get; } = primary;
    public OnlineAction Action { get; } = action;
}
