using System.Text.Json.Nodes;

namespace PelvoTo.Desktop.Services;

/// <summary>
/// A dropdown entry: the <c>value</c> sent over the service, and the <c>label</c> the users see.
/// </summary>
public sealed record Option(string Value, string Label)
{
    /// <summary>
    /// Controls that display the object itself show the label.
    /// </summary>
    public override string ToString() => Label;
}

/// <summary>How a form field is edited; fields without a kind are text.</summary>
public enum FieldKind { Text, Number, Date, DateTime, Select, Bool, Multiline }

/// <summary>
/// One editable form field. <see cref="Key"/> is the camelCase API field.
/// </summary>
public sealed class FieldDef
{
    public string Key { get; init; } = "";
    public string Label { get; init; } = "";
    public FieldKind Kind { get; init; }
    public bool Required { get; init; }
    public Option[]? Options { get; init; }
    /// <summary>
    /// Names a Lookups.Source list such as "users", so the select's choices come from the local
    /// cache.
    /// </summary>
    public string? Source { get; init; }
    public bool CreateOnly { get; init; }
    public bool UpdateOnly { get; init; }
    /// <summary>
    /// Kept as text even for number fields, as in "0".
    /// </summary>
    public string? Default { get; init; }
    public bool Wide { get; init; }
}

/// <summary>A table column: header plus the resolved value for a row.</summary>
public sealed class ColumnDef
{
    /// <summary>
    /// width is a relative share of the row, 1 by default; a width of 2.4 takes 2.4 times a default
    /// column.
    /// </summary>
    public ColumnDef(string header, Func<JsonObject, Lookups, string> value, double width = 1) =>
        (Header, Value, Width) = (header, value, width);

    public string Header { get; }
    public Func<JsonObject, Lookups, string> Value { get; }
    public double Width { get; }
}

/// <summary>An online-only operation on one record (approve, reject, finalize, …).</summary>
public sealed class OnlineAction
{
    public OnlineAction(string label, Func<JsonObject, bool> visible, Func<JsonObject, Task> run,
        bool primary = false, string? perm = null) =>
        (Label, Visible, Run, Primary, Perm) = (label, visible, run, primary, perm);

    public string Label { get; }
    public Func<JsonObject, bool> Visible { get; }
    public Func<JsonObject, Task> Run { get; }
    public bool Primary { get; }
    public string? Perm { get; }
}

/// <summary>
/// A module: which table it manages, its list columns, its form fields, the permissions gating
/// create/edit/delete, any row filter, and its status options. Does NOT know about the UI.
/// </summary>
public sealed class ModuleDef
{
    public string Key { get; init; } = "";
    public string Table { get; init; } = "";
    public string Title { get; init; } = "";
    public string Description { get; init; } = "";
    public string Singular { get; init; } = "";
    public ColumnDef[] Columns { get; init; } = [];
    public FieldDef[] Fields { get; init; } = [];
    public string[] SearchKeys { get; init; } = [];
    /// <summary>
    /// By default rows sort on createdAt as text, newest first; rows without it sort as "".
    /// </summary>
    public Func<JsonObject, string> SortKey { get; init; } = r => JsonX.Str(r["createdAt"]) ?? "";
    public bool SortDescending { get; init; } = true;

    /// <summary>The status enum field key, when the module is a workflow.</summary>
    public string? StatusKey { get; init; }
    public Option[]? StatusOptions { get; init; }

    /// <summary>Permission codes; null means no client-side gate (server still decides).</summary>
    public string? CreatePerm { get; init; }
    public string? UpdatePerm { get; init; }
    public string? DeletePerm { get; init; }

    /// <summary>Client-side narrowing of cached rows to the ones this module shows.</summary>
    public Func<JsonObject, bool>? Filter { get; init; }

    /// <summary>The website page for this module.</summary>
    public string? WebPath { get; init; }

    /// <summary>The row's human label; by default its name or title.</summary>
    public Func<JsonObject, Lookups, string> RowTitle { get; init; } = (r, _) => JsonX.Str(r["name"]) ?? JsonX.Str(r["title"]) ?? "";

    public string? ReadOnlyNote { get; init; }

    public OnlineAction[] Actions { get; init; } = [];
    /// <summary>
    /// Lets a module mark single rows read-only; by default every row is editable.
    /// </summary>
    public Func<JsonObject, bool> RowEditable { get; init; } = _ => true;
}
