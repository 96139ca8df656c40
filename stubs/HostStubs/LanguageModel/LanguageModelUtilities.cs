// Stand-in for the host's language model utilities (LanguageModelUtilities): tool-tip texts of symbols and watched values.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.LanguageModelUtilities
{
	public interface IToolTipService
	{
		string CreateSymbolInfoToolTip(IPreCompileContext pcc, ISignature signature, IVariable variable);

		string CreateWatchBoxToolTip(PELTELOR.ElreVia.Core.Online.IOnlineVarRef onlineVarRef, IVarRef varRef, string stValue);
	}

	/// <summary>Tool-tip texts: a variable's name, type, kind, address and comment; a signature's kind and name; a watched expression with its value.</summary>
	public class ToolTipService : IToolTipService
	{
		public string CreateSymbolInfoToolTip(IPreCompileContext pcc, ISignature signature, IVariable variable)
		{
			StringBuilder sb = new StringBuilder();
			if (variable != null)
			{
				sb.Append(variable.OrgName);
				if (variable.Type != null)
				{
					sb.Append(" : ").Append(variable.Type);
				}
				string stKind = VarKind(variable);
				if (stKind != null)
				{
					sb.Append(" (").Append(stKind).Append(')');
				}
				if (variable.Address != null)
				{
					sb.Append(" AT ").Append(variable.Address);
				}
				if (variable.Initial != null)
				{
					sb.Append(" := ").Append(variable.Initial);
				}
				Variable v = variable as Variable;
				if (v != null && !string.IsNullOrEmpty(v.Comment))
				{
					sb.AppendLine().Append(v.Comment);
				}
			}
			else if (signature != null)
			{
				sb.Append(PouKind(signature.POUType)).Append(' ').Append(signature is Signature ? ((Signature)signature).OrgName : signature.Name);
				ISignature2 sig2 = signature as ISignature2;
				if (sig2 != null)
				{
					foreach (IVariable input in sig2.AllInputs)
					{
						sb.AppendLine().Append("  ").Append(input.OrgName).Append(" : ").Append(input.Type).Append(" (VAR_INPUT)");
					}
					foreach (IVariable output in sig2.Outputs)
					{
						sb.AppendLine().Append("  ").Append(output.OrgName).Append(" : ").Append(output.Type).Append(" (VAR_OUTPUT)");
					}
				}
			}
			return sb.ToString();
		}

		public string CreateWatchBoxToolTip(PELTELOR.ElreVia.Core.Online.IOnlineVarRef onlineVarRef, IVarRef varRef, string stValue)
		{
			if (varRef == null || varRef.WatchExpression == null)
			{
				return stValue ?? string.Empty;
			}
			StringBuilder sb = new StringBuilder(varRef.WatchExpression.ToString());
			if (varRef.WatchExpression.Type != null)
			{
				sb.Append(" : ").Append(varRef.WatchExpression.Type);
			}
			if (stValue != null)
			{
				sb.Append(" = ").Append(stValue);
			}
			return sb.ToString();
		}

		static string VarKind(IVariable v)
		{
			if (v.GetFlag(VarFlag.InOut))
			{
				return "VAR_IN_OUT";
			}
			if (v.GetFlag(VarFlag.Input))
			{
				return "VAR_INPUT";
			}
			if (v.GetFlag(VarFlag.Output))
			{
				return "VAR_OUTPUT";
			}
			if (v.GetFlag(VarFlag.VAR_TEMP))
			{
				return "VAR_TEMP";
			}
			if (v.GetFlag(VarFlag.VAR_STAT))
			{
				return "VAR_STAT";
			}
			if (v.GetFlag(VarFlag.VAR_CONSTANT))
			{
				return "VAR CONSTANT";
			}
			return "VAR";
		}

		static string PouKind(Operator pouType)
		{
			switch (pouType)
			{
				case Operator.Program:
					return "PROGRAM";
				case Operator.FunctionBlock:
					return "FUNCTION_BLOCK";
				case Operator.Function:
					return "FUNCTION";
				case Operator.Method:
					return "METHOD";
				case Operator.Action:
					return "ACTION";
				case Operator.Property:
					return "PROPERTY";
				case Operator.TypeDef:
					return "TYPE";
				default:
					return "VAR_GLOBAL";
			}
		}
	}
}
