using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using PelvoTo.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace PelvoTo.Desktop.ViewModels;

/// <summary>One input on the form, holding its own text/date/option state and validation.</summary>
public partial class FieldVm : ObservableObject
{
    public FieldDef Def { get; }
    public string Label => Def.Required ? Def.Label + " *" : Def.Label;
    public bool IsText => Def.Kind is FieldKind.Text or FieldKind.Number or FieldKind.DateTime;
    public bool IsMultiline => Def.Kind is FieldKind.Multiline;
    public bool IsDate => Def.Kind is FieldKind.Date;
    public bool IsSelect => Def.Kind is FieldKind.Select;
    public bool IsBool => Def.Kind is FieldKind.Bool;

    public string Placeholder => Def.Kind switch
    {
        FieldKind.Number => "0",
        FieldKind.DateTime => "2026-01-31 09:00",
        _ => "",
    };

    public List<Option> Options { get; }

    // Raw input value: text/number/datetime/multiline .
    [ObservableProperty] private string text = "";

    // The typed date for date fields.
    [ObservableProperty] private DateTime? date;

    // The picked option for select fields.
    [ObservableProperty] private Option? selected;

    // The value for bool fields.
    [ObservableProperty] private bool @checked;

    // Validation error shown under the field.
    [ObservableProperty] private string? error;

    // Initial value snapshot, used to detect changes during edit.
    private readonly string _initial;

    public FieldVm(FieldDef def, JsonObject row, Lookups lookups)
    {
        Def = def;
        // Optional selects get a blank "—" option first so the user can clear them; its value is
        // empty, which TryGetValue treats as no value.
        var options = def.Options?.ToList() ?? (def.Source != null ? lookups.Source(def.Source) : []);
        if (!def.Required && def.Kind == FieldKind.Select)
        {
            options.Insert(0, new Option("", "—"));
        }

        Options = options;

        var node = row?[def.Key];

        // A new record starts from the field's default; an existing record
        // keeps its empty cells empty.
        var value = node is not null ? JsonX.Str(node) : row is null ? def.Default : null;

        switch (def.Kind)
        {
            case FieldKind.Date:
                // Only the calendar date is kept; any time part of the stored value is dropped.
                Date = DateTime.TryParse(value, C, DateTimeStyles.None, out var d) ? d.Date : null;
                break;
            case FieldKind.DateTime:
                // The stored value carries an offset and is shown in local time in the same format
                // TryGetValue parses back. Unparseable text is shown as is and fails validation on
                // save.
                Text = DateTimeOffset.TryParse(value, C, DateTimeStyles.None, out var dt)
                    ? dt.ToLocalTime().ToString("yyyy-MM-dd HH:mm", C)
                    : value;
                break;
            case FieldKind.Select:
                // A stored value missing from the options is added as an "(unavailable)" entry, so
                // opening and saving the form does not change it. An empty value with no blank
                // option falls back to the first option.
                Selected = Options.FirstOrDefault(o => o.Value == (value ?? ""))
                    ?? (!string.IsNullOrEmpty(value) ? AddMissing(value) : Options.FirstOrDefault());
                break;
            case FieldKind.Bool:
                Checked = node is not null ? JsonX.Bool(node) : value == "true";
                break;
            case FieldKind.Number:
                // Normalised to at most ten decimals with no trailing zeros, so "12.50" shows as
                // "12.5".
                Text = value is null ? null : double.TryParse(value, NumberStyles.Any, C, out var dn)
                    ? dn.ToString("0.##########", C)
                    : value;
                break;
            default:
                Text = value;
                break;
        }

        // The snapshot is taken after normalisation, so a reformatted but untouched value is not
        // reported as changed.
        _initial = Current();
    }

    // Adds an option not found in the master data.
    private Option AddMissing(string value)
    {
        var opt = new Option(value, "(unavailable)");
        Options.Add(opt);
        return opt;
    }

    // The field's current value as a string, used for change detection and validation.
    private string Current() => Def.Kind switch
    {
        FieldKind.Date => Date?.ToString("yyyy-MM-dd", C) ?? "",
        FieldKind.Select => Selected?.Value ?? "",
        FieldKind.Bool => Checked ? "true" : "false",
        _ => Text?.Trim() ?? "",
    };

    // Indicator for when the field is changed.
    public bool Changed => Current() != _initial;

    // Validates the input and returns the JSON for the server.
    public bool TryGetValue(out JsonNode? value)
    {
        Error = null;
        value = null;
        var current = Current();
        // Bool fields always produce a value and are never reported as missing.
        if (Def.Kind == FieldKind.Bool)
        {
            value = JsonValue.Create(Checked);
            return true;
        }

        // Empty input succeeds with a null value unless the field is required.
        if (current.Length == 0)
        {
            if (Def.Required)
            {
                Error = Def.Label + " is required";
                return false;
            }

            return true;
        }

        switch (Def.Kind)
        {
            case FieldKind.Number:
                // Commas are stripped as thousands separators, so "1,234.5" becomes 1234.5.
                if (!double.TryParse(current.Replace(",", ""), NumberStyles.Float, C, out var n))
                {
                    Error = "Enter a number";
                    return false;
                }

                value = JsonValue.Create(n);
                return true;

            case FieldKind.DateTime:
                if (!DateTime.TryParseExact(current, ["yyyy-MM-dd HH:mm", "yyyy-MM-dd H:mm", "yyyy-MM-dd"], C, DateTimeStyles.AssumeLocal, out var dt))
                {
                    Error = "Use the format YYYY-MM-DD HH:mm";
                    return false;
                }

                // The local time is sent with its local offset, e.g. "2026-01-31T09:00:00+01:00".
                value = JsonValue.Create(new DateTimeOffset(dt).ToString("yyyy-MM-ddTHH:mm:sszzz", C));
                return true;

            default:
                // Any field whose key contains "mail" gets a minimal check that only looks for an
                // '@'.
                if (Def.Key.Contains("mail", StringComparison.OrdinalIgnoreCase) && !current.Contains('@'))
                {
                    Error = "Enter a valid email";
                    return false;
                }

                value = JsonValue.Create(current);
                return true;
        }
    }

    private static readonly CultureInfo C = CultureInfo.InvariantCulture;
}

/// <summary>Form for creating a new record (row == null) or editing an existing one, saved into the local outbox.</summary>
public partial class EntityEditorViewModel : ObservableObject
{
    private readonly ModuleDef _def;
    private readonly JsonObject? _row;

    public bool IsNew => _row is null;
    public string Title { get; }

    // The id of the record being edited, null for a new one.
    public string? RecordId => _row is null ? null : JsonX.Str(_row["id"]);

    public List<FieldVm> Fields { get; }

    [ObservableProperty] private string? error;

    public EntityEditorViewModel(ModuleDef def, JsonObject? row, Lookups lookups)
    {
        _def = def;
        _row = row;
        Title = row == null ? "New " + def.Singular : "Edit " + def.Singular;
        // For a new record, row is null; FieldVm reads it with null-conditional access.
        Fields = def.Fields.Where(f => row == null ? !f.UpdateOnly : !f.CreateOnly)
            .Select(f => new FieldVm(f, row!, lookups)).ToList();
    }

    // Queues the changes in the outbox. New records get a UUID assigned in the app.
    // Returns the id of the saved record, or null if validation fails.
    public string? Save()
    {
        Error = null;
        var fields = new JsonObject();
        var valid = true;
        // The loop continues after a failure so every invalid field shows its own error.
        foreach (var f in Fields)
        {
            if (!f.TryGetValue(out var value))
            {
                valid = false;
                continue;
            }

            // New records take every field that has a value.
            if (IsNew)
            {
                if (value != null)
                {
                    fields[f.Def.Key] = value;
                }
            }
            else if (f.Changed)
            {
                // A number box cleared to blank is left out when the field has a default.
                if (value != null || f.Def.Kind != FieldKind.Number || f.Def.Default == null)
                {
                    fields[f.Def.Key] = value;
                }
            }
        }

        if (!valid)
        {
            Error = "Please fix the highlighted fields.";
            return null;
        }

        if (IsNew)
        {
            var id = Guid.NewGuid().ToString();
            // This overwrites any form field that has the key "createdAt".
            fields["createdAt"] = DateTime.UtcNow.ToString("o");
            SyncEngine.Instance.Queue(_def.Table, "create", id, fields);
            return id;
        }

        // With nothing changed, nothing is queued, but the id is still returned as a successful
        // save.
        if (fields.Count == 0)
        {
            return RecordId;
        }

        SyncEngine.Instance.Queue(_def.Table, "update", RecordId, fields);
        return RecordId;
    }
}
