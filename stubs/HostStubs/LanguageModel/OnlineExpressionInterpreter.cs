// Stand-in for the host's online expression interpreter (OnlineExpressionInterpreter): an expression evaluated on the running application.
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.OnlineExpressionInterpreter
{
	public interface IOnlineExpression
	{
		PELTELOR.ElreVia.Core.Online.VarRefState State { get; }

		TypeClass ResultingType { get; }

		object Value { get; }
	}
}
