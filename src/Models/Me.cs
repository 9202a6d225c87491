namespace PelvoTo.Desktop.Models;

/// <summary>The signed-in account as GET /auth/me returns it.</summary>
public sealed class Me
{
    /// <summary>
    /// Empty rather than null when the response leaves the user out.
    /// </summary>
    public MeUser User { get; set; } = new();

    /// <summary>The company; null for an account with no company (platform administration).</summary>
    public MeTenant? Tenant { get; set; }

    /// <summary>
    /// Empty rather than null when the response omits permissions, so permission checks need no
    /// null test.
    /// </summary>
    public List<string> Permissions { get; set; } = [];
}

public sealed class MeUser
{
    public string Id { get; set; } = "";
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
    /// <summary>
    /// Trimmed so a missing first or last name leaves no stray space; with both empty the result is
    /// "".
    /// </summary>
    public string FullName => $"{FirstName} {LastName}".Trim();
    public string Email { get; set; } = "";
    public string? Phone { get; set; }
    public string? JobTitle { get; set; }
    public MeRole? Role { get; set; }
}

public sealed class MeRole
{
    public string Name { get; set; } = "";
}

public sealed class MeTenant
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
}
