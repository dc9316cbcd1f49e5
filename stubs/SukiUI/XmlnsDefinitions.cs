// Stand-in for the SukiUI library, written from the program's callers (not from SukiUI's source).
// Maps the SukiUI XML namespace onto the stand-in's CLR namespaces.
using Avalonia.Metadata;

[assembly: XmlnsDefinition("https://github.com/kikipoulet/SukiUI", "SukiUI.Controls")]
[assembly: XmlnsDefinition("https://github.com/kikipoulet/SukiUI", "SukiUI.Theme")]
