/*
 * Builds the visible list for one module definition from the local store, and drives a side panel
 * that shows either the selected row's details or an editor. Reload reads the store, then applies
 * the module filter, the status filter and the search text. It sorts the result, renders each cell
 * and restores the selection by id. It runs on construction, on search or status changes, after
 * save or delete, and on each DataChanged from the sync engine, until Dispose unsubscribes. A
 * _reloading flag keeps selection changes made during a reload from resetting panel state or
 * starting another reload.
 */
using System.Collections.ObjectModel;
using System.Text.Json.Nodes;
using PelvoTo.Desktop.Services;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace PelvoTo.Desktop.ViewModels;

/// <summary>
/// One generic, column-defined entity list — used for every synced section.
/// Each row carries a pre-rendered cell per column, so the view is a plain
/// ItemsControl of rows of cells. The selected row shows an inline details panel
/// with fields and the action buttons, mirroring the web client master-detail.
/// </summary>
public partial class EntityListViewModel : ViewModelBase, IDisposable
{
    /// <summary>
    /// Caps the rendered rows; the count text still reports how many matched beyond the cap.
    /// </summary>
    private const int MaxRows = 500;
    /// <summary>
    /// Set while ReloadCore runs. Both Reload and OnSelectedRowChanged return early while it is
    /// set, so the selection can be reassigned there without clearing Message or ConfirmingDelete,
    /// or reloading again.
    /// </summary>
    private bool _reloading;

    /// <summary>
    /// Its empty value disables the status test in ReloadCore.
    /// </summary>
    private static readonly Option AllOption = new("", "All");

    [ObservableProperty] private Option? statusFilter;

    [ObservableProperty] private RowVm? selectedRow;

    [ObservableProperty] private EntityEditorViewModel? editor;

    public ModuleDef Def { get; }
    public string Title => Def.Title;
    public string Description => Def.Description;

    public ObservableCollection<RowVm> Rows { get; } = new();
    public List<CellVm> Headers { get; }
    [ObservableProperty] private string search = "";
    [ObservableProperty] private string countText = "";
    [ObservableProperty] private bool isEmpty;
    [ObservableProperty] private string? message;
    [ObservableProperty] private bool isBusy;
    [ObservableProperty] private bool confirmingDelete;

    // Detail panel for the selected row
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowDetail), nameof(IsPanelOpen))] private bool hasSelection;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowDetail), nameof(IsPanelOpen))] private bool isEditing;
    [ObservableProperty] private string detailTitle = "";
    [ObservableProperty] private bool detailIsLocal;
    [ObservableProperty] private bool canEdit;
    [ObservableProperty] private bool canDelete;
    [ObservableProperty] private string? readOnlyNote;
    [ObservableProperty] private bool hasActions;
    public ObservableCollection<DetailPair> Details { get; } = new();
    public ObservableCollection<ActionVm> Actions { get; } = new();

    /// <summary>True while the details panel (vs. the inline editor) is showing.</summary>
    public bool ShowDetail => HasSelection && !IsEditing;
    /// <summary>True while either the details panel or the editor occupies the panel slot.</summary>
    public bool IsPanelOpen => HasSelection || IsEditing;

    public List<Option> StatusOptions { get; }
    public bool HasStatusFilter => Def.StatusOptions != null;

    public bool CanCreate => Def.CreatePerm != null && Def.Fields.Length > 0 && AppServices.Can(Def.CreatePerm);
    public bool HasWeb => Def.WebPath != null;
    public string NewLabel => "New " + Def.Singular;
    public SyncEngine Engine => SyncEngine.Instance;

    /// <summary>
    /// Rebuilt on each reload and passed to column renderers, row titles and new editors.
    /// </summary>
    private Lookups _lookups = new Lookups();

    public EntityListViewModel(ModuleDef def)
    {
        Def = def;
        Headers = def.Columns.Select(c => new CellVm(c.Header.ToUpperInvariant(), c.Width)).ToList();
        StatusOptions = new List<Option> { AllOption };
        if (def.StatusOptions != null) StatusOptions.AddRange(def.StatusOptions);
        // This assignment changes the value from null, so OnStatusFilterChanged already runs one
        // reload before the explicit call below.
        StatusFilter = AllOption;
        SyncEngine.Instance.DataChanged += OnDataChanged;
        Reload();
    }

    public void Dispose() => SyncEngine.Instance.DataChanged -= OnDataChanged;

    /// <summary>
    /// Posting keeps changes to the bound Rows collection on the UI thread, whatever thread raises
    /// DataChanged.
    /// </summary>
    private void OnDataChanged() =>
        Dispatcher.UIThread.Post(Reload);

    // --- loading ------------------------------------------------------------

    partial void OnSearchChanged(string value) => Reload();
    partial void OnStatusFilterChanged(Option? value) => Reload();
    /// <summary>
    /// Picking a row closes any open editor. Clearing the selection leaves the editor alone, which
    /// is how New keeps its editor after setting SelectedRow to null.
    /// </summary>
    partial void OnSelectedRowChanged(RowVm? value)
    {
        if (_reloading) return;
        ConfirmingDelete = false;
        Message = null;
        if (value != null) { IsEditing = false; Editor = null; }
        ShowDetailFor(value);
    }

    private void Reload()
    {
        if (_reloading) return;
        _reloading = true;
        try { ReloadCore(); }
        finally { _reloading = false; }
    }

    private void ReloadCore()
    {
        var store = LocalStore.Current;
        // Without a store the previous rows stay as they are.
        if (store == null) return;
        _lookups = Lookups.Build(store);
        var records = store.All(Def.Table).AsEnumerable();
        if (Def.Filter != null) records = records.Where(Def.Filter);

        // Counts records that pass the module filter. It is incremented inside the lazy predicate,
        // so it is only final after ToList runs the query.
        int total = 0;
        var q = Search.Trim();
        var status = StatusFilter?.Value ?? "";
        records = records.Where(r =>
        {
            total++;
            // The status filter applies only when the module defines a StatusKey.
            if (status.Length > 0 && Def.StatusKey != null && JsonX.Str(r[Def.StatusKey]) != status) return false;
            if (q.Length == 0) return true;
            // Match on the backing fields; if a column renders a label (e.g. a joined
            // contact name), also match the rendered title so those rows are findable.
            return Def.SearchKeys.Any(k => JsonX.Str(r[k])?.Contains(q, StringComparison.OrdinalIgnoreCase) == true)
                   || Def.RowTitle(r, _lookups).Contains(q, StringComparison.OrdinalIgnoreCase);
        });
        // Nothing is enumerated until ToList, so filtering, counting and sorting happen in one
        // pass there.
        records = Def.SortDescending ? records.OrderByDescending(Def.SortKey) : records.OrderBy(Def.SortKey);

        var filtered = records.ToList();
        // Captured before Rows is cleared, so the selection can be restored by id afterwards.
        var selectedId = SelectedRow?.Id;
        Rows.Clear();
        foreach (var r in filtered.Take(MaxRows))
            Rows.Add(new RowVm
            {
                Id = JsonX.Str(r["id"]) ?? "",
                Data = r,
                IsLocal = JsonX.Bool(r["_local"]),
                Cells = Def.Columns.Select(c => new CellVm(Safe(() => c.Value(r, _lookups)), c.Width)).ToList(),
            });

        IsEmpty = Rows.Count == 0;
        // Examples: 620 matches gives "Showing 500 of 620 – refine your search"; 12 of 40 gives
        // "12 of 40"; an unfiltered 1 gives the singular name; an unfiltered 7 gives "7" and the
        // lower-cased title.
        CountText = filtered.Count > MaxRows
            ? $"Showing {MaxRows} of {filtered.Count} – refine your search"
            : filtered.Count != total ? $"{filtered.Count} of {total}"
            : $"{total} {(total == 1 ? Def.Singular : Plural)}";

        if (selectedId != null)
        {
            var stillThere = Rows.FirstOrDefault(r => r.Id == selectedId);
            // ShowDetailFor is called explicitly because OnSelectedRowChanged is skipped during a
            // reload. This also refreshes the panel from the row's new data.
            if (stillThere != null) { SelectedRow = stillThere; ShowDetailFor(stillThere); }
            else if (!IsEditing) { SelectedRow = null; ShowDetailFor(null); }
        }
    }

    private string Plural => Def.Title.ToLowerInvariant();

    private static string Safe(Func<string?> f)
    {
        try { return f()!; } catch { return "—"; }
    }

    // --- detail panel --------------------------------------------------------

    private void ShowDetailFor(RowVm? row)
    {
        // Details and actions are rebuilt from scratch for each selection and each reload.
        Details.Clear();
        Actions.Clear();
        HasSelection = row != null;
        if (row == null) return;

        DetailTitle = Safe(() => Def.RowTitle(row.Data, _lookups));
        DetailIsLocal = row.IsLocal;
        foreach (var c in Def.Columns)
            Details.Add(new DetailPair(c.Header, Safe(() => c.Value(row.Data, _lookups))));
        // Editable fields not already covered by a column show as extra detail lines.
        foreach (var f in Def.Fields.Where(f => !f.CreateOnly && (f.Kind == FieldKind.Text || f.Kind == FieldKind.Multiline) && f.Source == null))
        {
            var v = JsonX.Str(row.Data[f.Key]);
            // Values already shown are skipped, matched by text rather than by key, so a field
            // equal to any column's text is left out.
            if (string.IsNullOrWhiteSpace(v) || Details.Any(d => d.Value == v)) continue;
            Details.Add(new DetailPair(f.Label, v));
        }

        // Gates both edit and delete; a non-editable row shows the module's read-only note
        // instead.
        var editable = Def.RowEditable(row.Data);
        CanEdit = Def.UpdatePerm != null && Def.Fields.Length > 0 && editable
                  && AppServices.Can(Def.UpdatePerm);
        CanDelete = Def.DeletePerm != null && editable && AppServices.Can(Def.DeletePerm);
        ReadOnlyNote = editable ? null : Def.ReadOnlyNote;

        foreach (var a in Def.Actions)
            if ((a.Perm == null || AppServices.Can(a.Perm))
                // Offline-created rows exist only on this device until they sync, so
                // actions that act on the saved record are hidden until then.
                && a.Visible(row.Data) && !row.IsLocal)
                Actions.Add(new ActionVm(a.Label, a.Primary, a));
        HasActions = Actions.Count > 0;
    }

    // --- commands -----------------------------------------------------------

    [RelayCommand]
    private void New()
    {
        SelectedRow = null;
        Message = null;
        // A null record makes the editor create a new entity.
        Editor = new EntityEditorViewModel(Def, null, _lookups);
        IsEditing = true;
    }

    [RelayCommand]
    private void Edit()
    {
        if (SelectedRow == null) return;
        Message = null;
        Editor = new EntityEditorViewModel(Def, SelectedRow.Data, _lookups);
        IsEditing = true;
    }

    [RelayCommand]
    private void Cancel()
    {
        IsEditing = false;
        Editor = null;
        ConfirmingDelete = false;
        // Editing a brand-new row had no selection before; drop back to the empty state.
        if (SelectedRow == null) HasSelection = false;
    }

    [RelayCommand]
    private void ClosePanel()
    {
        // Cancel only drops HasSelection when nothing is selected; the steps below close the panel
        // even when a row is selected.
        Cancel();
        SelectedRow = null;
        HasSelection = false;
    }

    [RelayCommand]
    private void Save()
    {
        if (Editor == null) return;
        try
        {
            // A null id returns at once and leaves the editor open.
            var id = Editor.Save();
            if (id == null) return;
            IsEditing = false;
            Editor = null;
            // Reloads first so the saved row is in Rows. Selecting it afterwards runs
            // OnSelectedRowChanged normally, which shows its details. If the row falls beyond the
            // cap, the selection ends up null.
            Reload();
            SelectedRow = Rows.FirstOrDefault(r => r.Id == id);
            Message = Engine.IsOnline
                ? "Saved – syncing with the server…"
                : "Saved on this computer. It will sync when you're back online.";
        }
        catch (Exception ex) { if (Editor != null) Editor.Error = ex.Message; }
    }

    [RelayCommand]
    private void AskDelete() => ConfirmingDelete = true;

    [RelayCommand]
    private void Delete()
    {
        if (SelectedRow == null) return;
        // The delete goes into the sync engine's queue with no payload; the reload then shows the
        // store as it is.
        SyncEngine.Instance.Queue(Def.Table, "delete", SelectedRow.Id, null);
        ConfirmingDelete = false;
        SelectedRow = null;
        HasSelection = false;
        Reload();
    }

    [RelayCommand]
    private async Task RunAction(ActionVm action)
    {
        // IsBusy keeps a second action from starting while one is still running.
        if (SelectedRow == null || IsBusy) return;
        Message = null;
        IsBusy = true;
        try
        {
            // A failed session check becomes HttpRequestException, so it gets the same offline
            // message as a network failure.
            if (!await AppServices.Api.EnsureSessionAsync()) throw new HttpRequestException("offline");
            await action.Action.Run(SelectedRow.Data);
            Message = action.Label + " – done.";
        }
        catch (HttpRequestException)
        {
            Message = "\"" + action.Label + "\" needs a connection to the server. Try again when you're online.";
        }
        catch (ApiException ex) { Message = ex.Message; }
        catch (Exception ex) { Message = ex.Message; }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    private void OpenWeb()
    {
        // Trimming the trailing slash avoids a doubled slash when WebPath begins with one.
        if (Def.WebPath != null) Launcher.Open(AppServices.Settings.WebUrl.TrimEnd('/') + Def.WebPath);
    }

    [RelayCommand]
    private Task SyncNow() => SyncEngine.Instance.SyncNowAsync();
}
