// Stand-in for the host's compiler (Compiler): the plug-in names this namespace only in using lines.
namespace PELTELOR.ElreVia.Compiler
{
	internal class CompilerNamespaceMarker
	{
	}
}
