/*
 * Models one Ribbon tab and renders it as a custom UI tab element in the given namespace; optional
 * attributes appear only when set, followed by each group's XML in insertion order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Mimebex.XllExpress.Extensibility.Ribbon.Models;

public class RibbonTab : IRibbonItem
{
	public string Id { get; }
	public string Label { get; }

	public string? Keytip { get; set; }

	public string? GetVisible { get; set; }
	public bool? Visible { get; set; }

	public List<RibbonGroup> Groups { get; } = new();

	public RibbonTab(string id, string label)
	{
		// A null id or label throws ArgumentNullException, but empty strings are accepted.
		Id = id ?? throw new ArgumentNullException(nameof(id));
		Label = label ?? throw new ArgumentNullException(nameof(label));
	}

	public RibbonTab AddGroup(RibbonGroup group)
	{
		Groups.Add(group);
		return this;
	}

	public XElement ToXml(XNamespace ns)
	{
		var el = new XElement(ns + "tab",
			new XAttribute("id", Id),
			new XAttribute("label", Label));
		if (!string.IsNullOrEmpty(Keytip))
		{
			el.Add(new XAttribute("keytip", Keytip));
		}
		if(!string.IsNullOrEmpty(GetVisible))
		{
			el.Add(new XAttribute("getVisible", GetVisible));
		}
		if (Visible.HasValue)
		{
			// bool.ToString gives "True"/"False", so lowering yields the XML literals
			// "true"/"false".
			el.Add(new XAttribute("visible", Visible.Value.ToString().ToLowerInvariant()));
		}

		foreach (var group in Groups)
			el.Add(group.ToXml(ns));

		return el;
	}
}
