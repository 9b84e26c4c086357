// Stands in for the missing MelbeVio server: the users and profile endpoints.
using System.Security.Claims;
using MelbeVio.Shared;

namespace MelbeVio.Server.Endpoints;

public static class UserEndpoints
{
    private static readonly string[] MainRoles = [nameof(Role.Driver), nameof(Role.Pilot), nameof(Role.Desk)];
    private static readonly string[] ExtraRoles = [nameof(Role.Admin), nameof(Role.LeadPilot)];
    private static readonly string[] Categories = ["A", "B", "C"];

    private record PasswordRequest(string? Password);
    private record RoleRequest(string? RoleName, bool? HasRole);
    private record CategoryRequest(string? Category);

    /// <summary>Maps this group's endpoints on the /api group, which already requires a valid access token.</summary>
    public static void MapUserEndpoints(this IEndpointRouteBuilder api)
    {
        // Read as User by the Profile page and as Profile by on-boarding; the full user serves both.
        api.MapGet("users/profile", (ClaimsPrincipal user, DataStore store) =>
            store.FindAccount(user) is { } account ? Results.Ok(store.Read(() => UserCopy(account))) : Results.NotFound());

        // On-boarding saves phone and gender.
        api.MapPut("users/profile", (Profile profile, ClaimsPrincipal user, DataStore store) =>
            WithCaller(user, store, account =>
            {
                account.User.PhoneNumber = profile.PhoneNumber ?? "";
                account.User.Gender = profile.Gender;
                return Results.Ok();
            }));

        // An empty address is {}, never 404.
        api.MapGet("users/address", (ClaimsPrincipal user, DataStore store) =>
            store.FindAccount(user) is { } account ? Results.Ok(store.Read(() => DataStore.Copy(account.User.Address ?? new Address()))) : Results.NotFound());
        api.MapPut("users/address", (Address address, ClaimsPrincipal user, DataStore store) =>
            WithCaller(user, store, account =>
            {
                account.User.Address = address;
                return Results.Ok();
            }));

        // The Profile page sends the whole user with Address = null; only the editable fields change.
        api.MapPut("users", (User body, ClaimsPrincipal user, DataStore store) =>
            WithCaller(user, store, account =>
            {
                var email = body.Email?.Trim() ?? "";
                if (string.IsNullOrWhiteSpace(body.FirstName) || string.IsNullOrWhiteSpace(body.LastName) || email == "")
                {
                    return Results.BadRequest("First name, last name and e-mail are required.");
                }
                if (IsInUse(store, email, account))
                {
                    return Results.BadRequest("This e-mail address is already in use.");
                }
                var stored = account.User;
                if (!string.Equals(stored.Email, email, StringComparison.OrdinalIgnoreCase))
                {
                    // A user whose user name is the e-mail keeps signing in with the address.
                    if (string.Equals(account.UserName, stored.Email, StringComparison.OrdinalIgnoreCase))
                    {
                        account.UserName = email;
                    }
                    stored.IsEmailConfirmed = false;
                }
                stored.FirstName = body.FirstName.Trim();
                stored.LastName = body.LastName.Trim();
                stored.FullName = $"{stored.FirstName} {stored.LastName}";
                stored.Email = email;
                stored.Gender = body.Gender;
                stored.PhoneNumber = body.PhoneNumber ?? "";
                return Results.Ok();
            }));

        // A new account with one main role; its user name is the e-mail.
        api.MapPost("users", (CreateUserRequest request, DataStore store) =>
        {
            var role = MainRoles.FirstOrDefault(x => string.Equals(x, request.Role, StringComparison.OrdinalIgnoreCase));
            var email = request.Email?.Trim() ?? "";
            var category = string.IsNullOrEmpty(request.Category) ? null : Categories.FirstOrDefault(x => string.Equals(x, request.Category, StringComparison.OrdinalIgnoreCase));
            if (role == null || email == "" || string.IsNullOrWhiteSpace(request.FirstName) || string.IsNullOrWhiteSpace(request.LastName)
                || (!string.IsNullOrEmpty(request.Category) && category == null))
            {
                return Results.BadRequest("Role, e-mail, first and last name are required; the category is A, B or C.");
            }
            return store.Write(() =>
            {
                if (IsInUse(store, email, null))
                {
                    return Results.BadRequest("This e-mail address is already in use.");
                }
                var user = new User
                {
                    Id = Guid.NewGuid().ToString(),
                    FirstName = request.FirstName.Trim(),
                    LastName = request.LastName.Trim(),
                    Email = email,
                    Gender = request.Gender,
                    Category = role == nameof(Role.Pilot) ? category : null,
                    Roles = [role]
                };
                user.FullName = $"{user.FirstName} {user.LastName}";
                // No password: the sign-in refuses an account without one, and no endpoint of the client sets a
                // first password, so this user cannot sign in until a password is set (e.g. in seed.json).
                var account = new Account { User = user, UserName = email };
                store.Accounts.Add(account);
                return Results.Ok(UserCopy(account));
            });
        }).RequireAuthorization("CanCreateUser");

        // No mail leaves this machine; the mail is logged and the address stays unconfirmed.
        api.MapGet("users/sendverificationemail", (ClaimsPrincipal user, DataStore store, ILoggerFactory loggers) =>
        {
            if (store.FindAccount(user) is not { } account)
            {
                return Results.NotFound();
            }
            var (name, email) = store.Read(() => (account.User.FirstName, account.User.Email));
            loggers.CreateLogger(typeof(UserEndpoints).FullName!).LogInformation(
                "Verification e-mail not sent (stand-in). To: {Email}; Subject: Confirm your e-mail; Body: Hi {Name}, please confirm that {Email} is your e-mail address.",
                email, name, email);
            return Results.Ok();
        });

        // The client shows "Failed to change password." on any non-success status.
        api.MapPost("users/changepassword", (ChangePassword request, ClaimsPrincipal user, DataStore store) =>
            WithCaller(user, store, account =>
            {
                if (string.IsNullOrEmpty(account.Password) || account.Password != request.OldPassword)
                {
                    return Results.BadRequest("Incorrect password.");
                }
                if (string.IsNullOrEmpty(request.NewPassword) || request.NewPassword != request.ConfirmPassword)
                {
                    return Results.BadRequest("The new password and its confirmation do not match.");
                }
                account.Password = request.NewPassword;
                return Results.Ok();
            }));

        // The caller deletes their own account after giving the password.
        api.MapPost("users/deleteaccount", (PasswordRequest request, ClaimsPrincipal user, DataStore store) =>
            WithCaller(user, store, account =>
            {
                if (string.IsNullOrEmpty(account.Password) || account.Password != request.Password)
                {
                    return Results.BadRequest("Incorrect password.");
                }
                Remove(store, account);
                return Results.Ok();
            }));

        // The sign-in stand-in has passwords only, so no account has an external login to remove.
        api.MapDelete("users/removelogin", (string? loginProvider, string? providerKey) =>
            string.IsNullOrEmpty(loginProvider) || string.IsNullOrEmpty(providerKey) ? Results.BadRequest("Login provider and key are required.") : Results.NotFound("No such login."));

        // User management.
        api.MapGet("users/list", (DataStore store) =>
            store.Read(() => store.Accounts.OrderBy(x => x.User.FirstName).ThenBy(x => x.User.LastName).Select(UserCopy).ToList()))
            .RequireAuthorization("CanManageUsers");

        api.MapGet("users/{id:guid}", (Guid id, DataStore store) =>
            store.FindAccountById(id.ToString()) is { } account ? Results.Ok(store.Read(() => UserCopy(account))) : Results.NotFound())
            .RequireAuthorization("CanManageUsers");

        api.MapDelete("users/{id:guid}", (Guid id, DataStore store) =>
            WithAccount(id, store, account =>
            {
                Remove(store, account);
                return Results.Ok();
            }))
            .RequireAuthorization("CanManageUsers");

        // A locked user is refused by the sign-in (login form, authorize and token endpoints).
        api.MapPost("users/lock/{id:guid}", (Guid id, DataStore store) => WithAccount(id, store, account =>
            {
                account.User.IsLockedOut = true;
                return Results.Ok();
            }))
            .RequireAuthorization("CanManageUsers");
        api.MapPost("users/unlock/{id:guid}", (Guid id, DataStore store) => WithAccount(id, store, account =>
            {
                account.User.IsLockedOut = false;
                return Results.Ok();
            }))
            .RequireAuthorization("CanManageUsers");

        // {roleName}: the main role replaces Driver/Pilot/Desk; {roleName, hasRole}: an extra role is added or removed.
        // Role changes reach the token at the user's next sign-in.
        api.MapPost("users/updaterole/{id:guid}", (Guid id, RoleRequest request, DataStore store) =>
        {
            var names = request.HasRole == null ? MainRoles : ExtraRoles;
            var role = names.FirstOrDefault(x => string.Equals(x, request.RoleName, StringComparison.OrdinalIgnoreCase));
            if (role == null)
            {
                return Results.BadRequest($"The role is one of {string.Join(", ", names)}.");
            }
            return WithAccount(id, store, account =>
            {
                var roles = account.User.Roles ??= new();
                if (request.HasRole == null)
                {
                    roles.RemoveAll(x => MainRoles.Contains(x));
                    roles.Insert(0, role);
                }
                else
                {
                    roles.Remove(role);
                    if (request.HasRole == true)
                    {
                        roles.Add(role);
                    }
                }
                return Results.Ok();
            });
        }).RequireAuthorization("CanManageUsers");

        // "" clears the category.
        api.MapPost("users/setcategory/{id:guid}", (Guid id, CategoryRequest request, DataStore store) =>
        {
            var category = string.IsNullOrEmpty(request.Category) ? null : Categories.FirstOrDefault(x => string.Equals(x, request.Category, StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(request.Category) && category == null)
            {
                return Results.BadRequest("The category is A, B, C or empty.");
            }
            return WithAccount(id, store, account =>
            {
                account.User.Category = category;
                return Results.Ok();
            });
        }).RequireAuthorization("CanManageUsers");
    }

    private static User UserCopy(Account account)
    {
        var user = DataStore.Copy(account.User);
        user.HasPassword = !string.IsNullOrEmpty(account.Password);
        user.Roles ??= new();
        return user;
    }

    private static bool IsInUse(DataStore store, string email, Account? except)
    {
        return store.Accounts.Any(x => x != except
            && (string.Equals(x.User.Email, email, StringComparison.OrdinalIgnoreCase) || string.Equals(x.UserName, email, StringComparison.OrdinalIgnoreCase)));
    }

    // Changes the caller's account under the store's write lock; 404 if the account is gone.
    private static IResult WithCaller(ClaimsPrincipal user, DataStore store, Func<Account, IResult> change)
    {
        return store.FindAccount(user) is { } account ? store.Write(() => change(account)) : Results.NotFound();
    }

    private static IResult WithAccount(Guid id, DataStore store, Func<Account, IResult> change)
    {
        return store.FindAccountById(id.ToString()) is { } account ? store.Write(() => change(account)) : Results.NotFound();
    }

    // Removes the account and everything kept for it. Call under the write lock.
    private static void Remove(DataStore store, Account account)
    {
        var id = account.Id;
        store.Accounts.Remove(account);
        store.Registrations.RemoveAll(x => x.PilotId == id);
        foreach (var date in store.LeadPilots.Where(x => x.Value == id).Select(x => x.Key).ToList())
        {
            store.LeadPilots.Remove(date);
        }
        store.Confirmations.RemoveWhere(x => x.PilotId == id);
        store.PushSubscriptions.RemoveAll(x => x.UserId == id);
        store.CalendarSettings.Remove(id);
        store.LinkedCalendars.Remove(id);
        store.LastPositions.Remove(id);
    }
}
