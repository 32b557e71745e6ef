namespace Mimebex.Account.Client;

/// <summary><see cref="IAccessTokenSource"/> served by the account client's held (and refreshed) token.</summary>
public sealed class AccountClientAccessTokenSource : IAccessTokenSource
{
    private readonly IAccountClient _account;

    public AccountClientAccessTokenSource(IAccountClient account)
    {
        _account = account ?? throw new ArgumentNullException(nameof(account));
    }

    public Task<string> GetAccessTokenAsync(CancellationToken ct = default) => _account.GetAccessTokenAsync(ct);
}
