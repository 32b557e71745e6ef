/*
 * Pairs one file of an ECLIPSE case with the role it plays.
 */
using System.IO;

namespace Mimebex.Eclipse.Common;

public sealed record EclipseCaseMember(EclipseCaseRole Role, FileInfo File);
