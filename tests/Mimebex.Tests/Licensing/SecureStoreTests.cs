/*
 * Checks the secure store against a fresh temporary cache directory: two keys are written and read
 * back separately, then one is deleted and the other overwritten with no bytes, and both must then
 * read as null. A whitespace-only key must be rejected with ArgumentException.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Mimebex.SecureStorage;

namespace Mimebex.Tests.Licensing;

public class SecureStoreTests
{
    [Fact]
    public async Task RoundTrip_KeysWithSameSanitizedNameStaySeparate_AndDeleteOrEmptyReadsNull()
    {
        // A new GUID in the folder name keeps each run's cache apart, so bytes from an earlier run
        // cannot satisfy the reads.
        var dir = Path.Combine(Path.GetTempPath(), "mimebex-store-" + Guid.NewGuid().ToString("N"));
        try
        {
            // No keyring is reachable here, so the store falls back to its unprotected file.
            var store = new MsalSecureStore(Options.Create(new SecureStorageOptions { CacheDirectory = dir }),
                NullLogger<MsalSecureStore>.Instance);

            await store.WriteAsync("a/b", [1, 2, 3]);
            await store.WriteAsync("a:b", [9]);
            Assert.Equal(new byte[] { 1, 2, 3 }, await store.ReadAsync("a/b"));
            Assert.Equal(new byte[] { 9 }, await store.ReadAsync("a:b"));

            await store.DeleteAsync("a/b");
            Assert.Null(await store.ReadAsync("a/b"));
            await store.WriteAsync("a:b", []);
            Assert.Null(await store.ReadAsync("a:b"));
            await Assert.ThrowsAsync<ArgumentException>(() => store.ReadAsync(" "));
        }
        finally
        {
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }
    }
}
