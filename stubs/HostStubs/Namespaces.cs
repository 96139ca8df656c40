// Stand-in for the host program's assemblies: namespaces that the plug-in names only in using lines.
namespace PELTELOR.ElreVia.NWLObject { internal class NamespaceMarker { } }
