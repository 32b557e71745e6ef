using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Loader;

namespace Mimebex.XllExpress.Hosting;

/// <summary>
///   Resolves native libraries against the runtime-identifier asset layout
///   (<c>runtimes/{rid}/native/{name}.dll</c>).
/// </summary>
/// <remarks>
///   Libraries are looked up under <c>runtimes/win-{arch}/native/</c> first and then in the
///   base directory itself.
/// </remarks>
public static class NativeAssetResolver
{
	/// <summary>
	/// 0 means not installed and 1 means installed. It is only changed through Interlocked.
	/// </summary>
	private static int _installed;

	/// <summary>
	///   The runtime identifier for the process architecture (e.g. <c>win-x64</c>).
	/// </summary>
	public static string RuntimeIdentifier => RuntimeInformation.ProcessArchitecture switch
	{
		Architecture.X86 => "win-x86",
		Architecture.Arm64 => "win-arm64",
		_ => "win-x64",
	};

	/// <summary>
	///   Enumerates the candidate paths for a native library, preferring the runtime-identifier
	///   asset layout over the add-in root.
	/// </summary>
	/// <param name="baseDirectory">The add-in's base directory.</param>
	/// <param name="libraryName">The library name or file name (with or without extension).</param>
	public static IEnumerable<string> CandidatePaths(string baseDirectory, string libraryName)
	{
		ArgumentException.ThrowIfNullOrWhiteSpace(baseDirectory);
		ArgumentException.ThrowIfNullOrWhiteSpace(libraryName);

		// ".dll" is appended unless already present in any case: "foo" becomes "foo.dll", while
		// "foo.DLL" is kept as is.
		var withExtension = libraryName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)
			? libraryName
			: libraryName + ".dll";

		// Order matters: the architecture-specific copy wins over one in the base directory.
		yield return Path.Combine(baseDirectory, "runtimes", RuntimeIdentifier, "native", withExtension);
		yield return Path.Combine(baseDirectory, withExtension);
	}

	/// <summary>
	///   Installs the runtime-identifier fallback into the default assembly load context's
	///   <c>ResolvingUnmanagedDll</c> event. Idempotent — only the first call takes effect.
	/// </summary>
	/// <param name="baseDirectoryProvider">
	///   Supplies the base directory at resolve time.
	/// </param>
	public static void Install(Func<string> baseDirectoryProvider)
	{
		ArgumentNullException.ThrowIfNull(baseDirectoryProvider);

		// Exchange returns the previous value, so only the first caller sees 0 and attaches the
		// handler.
		if (Interlocked.Exchange(ref _installed, 1) == 1)
			return;

		// The provider is called on every resolve, so the base directory is read at load time
		// rather than at install time.
		AssemblyLoadContext.Default.ResolvingUnmanagedDll += (_, name)
			=> Resolve(baseDirectoryProvider(), name);
	}

	internal static nint Resolve(string baseDirectory, string libraryName)
	{
		// Blank input returns Zero instead of letting CandidatePaths throw inside the runtime's
		// resolve event.
		if (string.IsNullOrWhiteSpace(baseDirectory) || string.IsNullOrWhiteSpace(libraryName))
			return nint.Zero;

		foreach (var candidate in CandidatePaths(baseDirectory, libraryName))
		{
			// A candidate that exists but fails to load falls through to the next one.
			if (File.Exists(candidate) && NativeLibrary.TryLoad(candidate, out var handle))
				return handle;
		}

		// Zero tells the runtime that this handler did not resolve the library.
		return nint.Zero;
	}

	/// <summary>Clears the install guard so a new provider can be installed.</summary>
	internal static void Reset() => Interlocked.Exchange(ref _installed, 0);
}
