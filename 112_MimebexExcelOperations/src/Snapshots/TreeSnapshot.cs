// The tree snapshot WorkbookSnapshotBuilder walks a workbook with: a source says how to read a
// node, an allocator gives each node a semantic ref from its parent's, and the builder renders the
// tree as indented text and as JSON.
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Mimebex.Snapshots.Core;

/// <summary>One member a node carries: its name, its kind (e.g. "Property") and its type name.</summary>
public sealed record MemberDescriptor(string Name, string Kind, string TypeName);

/// <summary>How a snapshot reads a node of <typeparamref name="T"/>.</summary>
public interface ISnapshotSource<T>
{
    string GetLabel(T node);
    string GetTypeName(T node);
    IEnumerable<T> GetChildren(T node);
    IEnumerable<MemberDescriptor> GetMembers(T node);
}

/// <summary>Options for a snapshot build; none are read by this stand-in.</summary>
public sealed record SnapshotOptions;

/// <summary>Gives the root its own address as its ref, and each child the ref its parent's ref and the child combine to.</summary>
public sealed class SemanticRefAllocator<T>(Func<T, string> rootRef, Func<string, T, int, string> childRef)
{
    public string Root(T node) => rootRef(node);

    /// <summary>The ref of the child at <paramref name="index"/> among its parent's children.</summary>
    public string Child(string parentRef, T node, int index) => childRef(parentRef, node, index);
}

/// <summary>Walks a tree and renders it as indented text ("Type Label [ref]" with its members beneath) and as JSON.</summary>
public sealed class TreeSnapshotBuilder<T>(ISnapshotSource<T> source, SemanticRefAllocator<T> refs)
{
    public (string Text, string JsonText) Build(T root, SnapshotOptions? options = null)
    {
        var text = new StringBuilder();
        var json = Walk(root, refs.Root(root), 0, text);
        return (text.ToString(), json.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
    }

    private JsonObject Walk(T node, string reference, int depth, StringBuilder text)
    {
        var indent = new string(' ', depth * 2);
        text.Append(indent).Append(source.GetTypeName(node)).Append(' ').Append(source.GetLabel(node))
            .Append(" [").Append(reference).AppendLine("]");
        var members = new JsonArray();
        foreach (var member in source.GetMembers(node))
        {
            text.Append(indent).Append("  .").Append(member.Name).Append(" : ").AppendLine(member.TypeName);
            members.Add(new JsonObject { ["name"] = member.Name, ["kind"] = member.Kind, ["type"] = member.TypeName });
        }

        var children = new JsonArray();
        var index = 0;
        foreach (var child in source.GetChildren(node))
        {
            children.Add(Walk(child, refs.Child(reference, child, index++), depth + 1, text));
        }

        return new JsonObject
        {
            ["ref"] = reference,
            ["type"] = source.GetTypeName(node),
            ["label"] = source.GetLabel(node),
            ["members"] = members,
            ["children"] = children,
        };
    }
}
