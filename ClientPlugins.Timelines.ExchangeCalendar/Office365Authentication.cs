/*
 * Obtains Microsoft Graph calendar-read tokens through MSAL and hands each result, together with a
 * serialized token cache, to the shared Office365Credentials. RefreshTokenSilentlyAsync first
 * seeds _tokenCache from the stored credentials and lets the before-access hook load it into MSAL.
 * It then tries a silent acquisition and falls back to AuthenticateAsync's interactive prompt when
 * MSAL requires user interaction. The after-access hook copies any changed cache back into
 * _tokenCache before that cache is handed on.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar {
  using System;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;
  using ManicTime.Office365Calendar;
  using Microsoft.Identity.Client;
  using Finkit.ManicTime.Shared.Logging;


  public static class AuthenticationConstants {
    public const string ClientId = "YOUR_CLIENT_ID";

    public const string ReplyUri = "http://localhost";

    public static string[] GraphScopes = new string[] {
      "https://graph.microsoft.com/Calendars.Read"
    };
  }


  public class Office365Authentication {
    private readonly Office365Credentials _globalCredentials;
    private byte[]? _tokenCache;
    private const string CacheFormat = "MsalV3";


    public Office365Authentication(Office365Credentials globalCredentials) {
      _globalCredentials = globalCredentials;
    }

    public async Task AuthenticateAsync(CancellationToken cancellationToken) {
      var publicClientApplication =
        PublicClientApplicationBuilder.Create(AuthenticationConstants.ClientId)
          .WithAuthority(AadAuthorityAudience.AzureAdAndPersonalMicrosoftAccount, true)
          .WithRedirectUri(AuthenticationConstants.ReplyUri)
          .Build();

      // Registered before the token is acquired so that the cache written by the sign-in is
      // captured in _tokenCache. No before-access hook is set here, so this sign-in starts from an
      // empty cache.
      publicClientApplication.UserTokenCache.SetAfterAccess(this.AfterAccessNotification);

      var result =
        await publicClientApplication.AcquireTokenInteractive(AuthenticationConstants.GraphScopes)
          .ExecuteAsync(cancellationToken);

      this._globalCredentials.SetGlobalCredentials(result, this._tokenCache, AuthenticationConstants.ReplyUri);
    }


    public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate, CancellationToken cancellationToken) {
      try {
        this._tokenCache = this._globalCredentials.SerializedTokenCache;

        if(shouldAuthenticate) {
          await this.AuthenticateAsync(cancellationToken).ConfigureAwait(false);
          return;
        }

        var publicClientApplication =
          PublicClientApplicationBuilder.Create(AuthenticationConstants.ClientId)
            .WithRedirectUri(AuthenticationConstants.ReplyUri)
            .Build();

        // Loads the stored cache before GetAccountsAsync runs; without this hook the new client
        // would find no account.
        publicClientApplication.UserTokenCache.SetBeforeAccess(this.BeforeAccessNotification);

        var accounts = await publicClientApplication.GetAccountsAsync().ConfigureAwait(false);

        // With no cached account, FirstOrDefault yields null, which MSAL rejects with
        // MsalUiRequiredException, and that leads to the interactive path below.
        var request = publicClientApplication.AcquireTokenSilent(AuthenticationConstants.GraphScopes,
          accounts.FirstOrDefault());
        publicClientApplication.UserTokenCache.SetAfterAccess(this.AfterAccessNotification);
        var result = await request.ExecuteAsync();
        this._globalCredentials.SetGlobalCredentials(result, this._tokenCache, AuthenticationConstants.ReplyUri);
      } catch(MsalUiRequiredException) {
        await this.AuthenticateAsync(cancellationToken).ConfigureAwait(false);
      } catch(Exception e) {
        ApplicationLog.WriteError(e);
      }
    }

    /// <summary>
    /// Tries the MSAL v3 format first and the ADAL v3 format second. If both fail, both errors are
    /// logged and the call goes on without throwing.
    /// </summary>
    private void BeforeAccessNotification(TokenCacheNotificationArgs args) {
      if(this._tokenCache != null) {
        try {
          args.TokenCache.DeserializeMsalV3(this._tokenCache, false);
        } catch(Exception exception) {
          ApplicationLog.WriteError(exception);

          try {
            args.TokenCache.DeserializeAdalV3(this._tokenCache);
          } catch(Exception ex2) {
            ApplicationLog.WriteError(ex2);
          }
        }
      }
    }


    private void AfterAccessNotification(TokenCacheNotificationArgs args) {
      // Serializes only when MSAL changed the cache; otherwise the bytes seeded earlier are kept.
      if(args.HasStateChanged)
        this._tokenCache = args.TokenCache.SerializeMsalV3();
    }
  }
}
