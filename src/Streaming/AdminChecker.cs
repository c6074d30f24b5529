/*
 * Reports whether the current Windows account belongs to the built-in Administrators role.
 */
using System.Security.Principal;

namespace Streaming;

public static class AdminChecker
{
	public static bool IsAdministrator()
	{
		using WindowsIdentity ntIdentity = WindowsIdentity.GetCurrent();
		return new WindowsPrincipal(ntIdentity).IsInRole(WindowsBuiltInRole.Administrator);
	}
}
