using System.Reflection;
using Mimebex.Excel.Core;
using Mimebex.XllExpress.Extensibility.Dialogs;
using Mimebex.XllExpress.Extensibility.Services;
using XL = Microsoft.Office.Interop.Excel;

namespace Mimebex.Tests.Modules;

/// <summary>Runs dispatched work at once, on the calling thread.</summary>
internal sealed class InlineDispatcher : IUIDispatcher { public void BeginInvoke(Action action) => action(); }

/// <summary>Records the snippets handed to the sheet.</summary>
internal sealed class RecordingSnippetInserter : ISnippetInserter
{
    public List<string> Inserted { get; } = [];
    public void InsertSnippet(string snippet) => Inserted.Add(snippet);
}

/// <summary>Answers every async dialog with the given button and records which dialogs were shown; the callback forms are not expected.</summary>
internal sealed class AnsweringDialogs(ButtonResult answer = ButtonResult.OK) : IDialogService
{
    public List<string> Shown { get; } = [];
    public void ShowDialog(string n, DialogCallback c) => throw new NotSupportedException();
    public void ShowDialog(string n, IDialogParameters p, DialogCallback c) => throw new NotSupportedException();
    public Task<IDialogResult> ShowDialogAsync(string n) => throw new NotSupportedException();
    public Task<IDialogResult> ShowDialogAsync(string n, IDialogParameters p) { Shown.Add(n); return Task.FromResult<IDialogResult>(new DialogResult(answer)); }
}

/// <summary>An Excel whose active workbook is the given one (none when null).</summary>
internal sealed class ActiveWorkbookApp(XL.Workbook? workbook) : IExcelApplicationProvider
{
    public object? GetApplication() => FakeCom.Of<XL.Application>(("get_ActiveWorkbook", workbook));
}

/// <summary>A COM interface answered from a member table; unlisted members return null.</summary>
internal class FakeCom : DispatchProxy
{
    public Dictionary<string, object?> Members = [];
    protected override object? Invoke(MethodInfo? m, object?[]? a) => Members.GetValueOrDefault(m!.Name);

    public static T Of<T>(params (string Member, object? Value)[] members) where T : class
    {
        var proxy = DispatchProxy.Create<T, FakeCom>();
        foreach (var (m, v) in members) ((FakeCom)(object)proxy).Members[m] = v;
        return proxy;
    }
}

/// <summary>Answers every request from the given function and keeps the requests it saw.</summary>
internal sealed class ReplyingHandler(Func<HttpRequestMessage, HttpResponseMessage> reply) : HttpMessageHandler
{
    public List<HttpRequestMessage> Requests { get; } = [];
    public int Calls => Requests.Count;

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        Requests.Add(request);
        return Task.FromResult(reply(request));
    }

    public static HttpResponseMessage Json(string json, System.Net.HttpStatusCode status = System.Net.HttpStatusCode.OK) =>
        new(status) { Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json") };
}

/// <summary>A P-256 verifier without a key: signs nothing, accepts no signature, and keeps the length of the last one offered.</summary>
internal sealed class KeylessVerifier : System.Security.Cryptography.ECDsa
{
    public int? SignatureLength;
    public KeylessVerifier() => KeySizeValue = 256;
    public override byte[] SignHash(byte[] hash) => throw new System.Security.Cryptography.CryptographicException("no key");
    public override bool VerifyHash(byte[] hash, byte[] signature)
    {
        SignatureLength = signature.Length;
        return false;
    }
}
