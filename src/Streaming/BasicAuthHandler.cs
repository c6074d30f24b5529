/*
 * Authenticates HTTP requests with a Basic-style header checked against the username and password
 * in the singleton configuration. HandleAuthenticateAsync runs checks in order (header present,
 * parses, scheme matches, parameter decodes, splits into user and password), and the first failing
 * check returns a Fail result with its own message. Matching credentials yield a ticket whose two
 * claims both carry the username.
 */
using System;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using SAT_IP_Transcoder.main;
using App.Resources;

namespace Streaming;

public class BasicAuthHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
	public BasicAuthHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, Microsoft.Extensions.Logging.ILoggerFactory logger, System.Text.Encodings.Web.UrlEncoder encoder)
		: base(options, logger, encoder)
	{
	}

	protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
	{
		if (!base.Request.Headers.ContainsKey(StringTable.GetString993()))
		{
			return AuthenticateResult.Fail(StringTable.GetString994());
		}
		AuthenticationHeaderValue authenticationHeaderValue;
		try
		{
			// A malformed header makes Parse throw FormatException, which becomes a Fail result
			// with the parser's message appended.
			authenticationHeaderValue = AuthenticationHeaderValue.Parse(base.Request.Headers[StringTable.GetString993()]);
		}
		catch (FormatException ex)
		{
			return AuthenticateResult.Fail(StringTable.GetString995() + ex.Message);
		}
		if (!authenticationHeaderValue.Scheme.Equals(StringTable.GetString767(), StringComparison.OrdinalIgnoreCase))
		{
			return AuthenticateResult.Fail(StringTable.GetString996());
		}
		string credentials;
		try
		{
			// A missing parameter or invalid Base64 throws here, and the broad catch turns either
			// into a Fail result.
			byte[] bytes = Convert.FromBase64String(authenticationHeaderValue.Parameter);
			credentials = System.Text.Encoding.UTF8.GetString(bytes);
		}
		catch (Exception ex)
		{
			return AuthenticateResult.Fail(StringTable.GetString997() + ex.Message);
		}
		// With a limit of two, only the first colon splits, so "alice:pa:ss" gives user "alice"
		// and password "pa:ss"; text without a colon yields one part and fails.
		string[] credentialParts = credentials.Split(':', 2);
		if (credentialParts.Length != 2)
		{
			return AuthenticateResult.Fail(StringTable.GetString998());
		}
		string username = credentialParts[0];
		string password = credentialParts[1];
		if (username == Singleton.Instanz.GetConfig().Settings.Username && password == Singleton.Instanz.GetConfig().Settings.Password)
		{
			Claim[] claims = new Claim[2]
			{
				new Claim(StringTable.GetString999(), username),
				new Claim(StringTable.GetString1000(), username)
			};
			ClaimsIdentity identity = new ClaimsIdentity(claims, base.Scheme.Name);
			ClaimsPrincipal principal = new ClaimsPrincipal(identity);
			return AuthenticateResult.Success(new AuthenticationTicket(principal, base.Scheme.Name));
		}
		return AuthenticateResult.Fail(StringTable.GetString1001());
	}

	protected override Task HandleChallengeAsync(AuthenticationProperties properties)
	{
		// Appends a header built around the scheme's ClaimsIssuer option, then lets the default
		// challenge set the response status.
		Response.Headers.Append(StringTable.FP(), StringTable.Fp() + Options.ClaimsIssuer + StringTable.CachedString165());
		return base.HandleChallengeAsync(properties);
	}
}
