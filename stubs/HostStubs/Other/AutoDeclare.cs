// Stand-in for the host's auto-declare service (AutoDeclare): a plain dialog that proposes `name : TYPE;` for an
// undeclared name and writes it into the VAR section of the object's declaration; and the automatic name proposal.
namespace PELTELOR.ElreVia.AutoDeclare
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Text.RegularExpressions;
	using System.Windows.Forms;
	using PELTELOR.ElreVia.VarDeclObject;

	public interface IAutoDeclare
	{
		string Name { get; }
	}

	public interface IAutoDeclare5 : IAutoDeclare
	{
		string OriginalName { get; }
	}

	public interface IAutoDeclareService
	{
		void Invoke(int nProjectHandle, Guid objectGuid, string stExpression, bool bInvokedByCommand, string stPreselectedType);
	}

	public interface IAutoDeclareService4 : IAutoDeclareService
	{
		IAutoDeclare[] Invoke2(int nProjectHandle, Guid objectGuid, string stSnippet, bool bInvokedByCommand, string stPreselectedType, string stName);
	}

	public interface IAutoNameService
	{
		string GetNameProposal(int nProjectHandle, Guid objectGuid, string stTypeName);
	}

	public interface IAutoNameServiceProvider
	{
		IAutoNameService AutoNameSerice { get; }
	}

	/// <summary>Marks an expression that dereferences a pointer (p^); such operands are not declared automatically.</summary>
	public interface IDeRefAccessExpression : PELTELOR.ElreVia.Core.LanguageModel.IExpression
	{
	}

	public class AutoDeclaration : IAutoDeclare5
	{
		public AutoDeclaration(string stName, string stOriginalName, string stType)
		{
			Name = stName;
			OriginalName = stOriginalName;
			Type = stType;
		}

		public string Name { get; private set; }
		public string OriginalName { get; private set; }
		public string Type { get; private set; }
	}

	/// <summary>
	/// For each undeclared name (the one given when it is an identifier, or the identifiers of the snippet that the declaration
	/// does not contain) a dialog proposes `name : TYPE;`; confirmed lines go into the first plain VAR
	/// section of the declaration (a new VAR section after the header line when there is none).
	/// </summary>
	public class AutoDeclareService : IAutoDeclareService4
	{
		private static readonly HashSet<string> KEYWORDS = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"TRUE", "FALSE", "AND", "OR", "XOR", "NOT", "MOD", "IF", "THEN", "ELSE", "ELSIF", "END_IF", "CASE", "OF", "END_CASE",
			"FOR", "TO", "BY", "DO", "END_FOR", "WHILE", "END_WHILE", "REPEAT", "UNTIL", "END_REPEAT", "RETURN", "EXIT", "CONTINUE",
			"THIS", "SUPER"
		};

		public void Invoke(int nProjectHandle, Guid objectGuid, string stExpression, bool bInvokedByCommand, string stPreselectedType)
		{
			Invoke2(nProjectHandle, objectGuid, stExpression, bInvokedByCommand, stPreselectedType, null);
		}

		public IAutoDeclare[] Invoke2(int nProjectHandle, Guid objectGuid, string stSnippet, bool bInvokedByCommand, string stPreselectedType, string stName)
		{
			string stDeclaration = DeclarationAccess.Read(nProjectHandle, objectGuid);
			if (stDeclaration == null)
			{
				return new IAutoDeclare[0];
			}
			List<string> names = new List<string>();
			if (!string.IsNullOrEmpty(stName))
			{
				// Only an undeclared identifier is a name to declare: a literal (2, TRUE, T#2S, INT#5, 'text') is none.
				if (Regex.IsMatch(stName, @"^[A-Za-z_]\w*$") && !KEYWORDS.Contains(stName) && !IsDeclared(stDeclaration, stName))
				{
					names.Add(stName);
				}
			}
			else
			{
				foreach (Match match in Regex.Matches(stSnippet ?? string.Empty, @"(?<![\w.#])[A-Za-z_]\w*(?![\w#(])"))
				{
					if (!KEYWORDS.Contains(match.Value) && !IsDeclared(stDeclaration, match.Value) && !names.Contains(match.Value, StringComparer.OrdinalIgnoreCase))
					{
						names.Add(match.Value);
					}
				}
			}
			List<IAutoDeclare> result = new List<IAutoDeclare>();
			foreach (string stOriginal in names)
			{
				string stNewName;
				string stType;
				if (!AskDeclaration(stOriginal, string.IsNullOrEmpty(stPreselectedType) ? "BOOL" : stPreselectedType, out stNewName, out stType))
				{
					continue;
				}
				stDeclaration = InsertVariable(stDeclaration, stNewName + " : " + stType + ";");
				result.Add(new AutoDeclaration(stNewName, stOriginal, stType));
			}
			if (result.Count > 0)
			{
				DeclarationAccess.Write(nProjectHandle, objectGuid, stDeclaration);
			}
			return result.ToArray();
		}

		private static bool IsDeclared(string stDeclaration, string stName)
		{
			return Regex.IsMatch(stDeclaration, @"(^|[\s,;(])" + Regex.Escape(stName) + @"\s*(,|:(?!=))", RegexOptions.IgnoreCase | RegexOptions.Multiline);
		}

		/// <summary>Adds the line before the END_VAR of the first plain VAR section, or adds such a section after the header line.</summary>
		public static string InsertVariable(string stDeclaration, string stLine)
		{
			string st = stDeclaration.Replace("\r\n", "\n");
			Match var = Regex.Match(st, @"^[ \t]*VAR[ \t]*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
			if (var.Success)
			{
				Match end = Regex.Match(st.Substring(var.Index), @"^[ \t]*END_VAR\b", RegexOptions.Multiline | RegexOptions.IgnoreCase);
				if (end.Success)
				{
					int nAt = var.Index + end.Index;
					return st.Substring(0, nAt) + "\t" + stLine + "\n" + st.Substring(nAt);
				}
			}
			int nHeaderEnd = st.IndexOf('\n');
			if (nHeaderEnd < 0)
			{
				return st + "\nVAR\n\t" + stLine + "\nEND_VAR\n";
			}
			return st.Substring(0, nHeaderEnd + 1) + "VAR\n\t" + stLine + "\nEND_VAR\n" + st.Substring(nHeaderEnd + 1);
		}

		private static bool AskDeclaration(string stName, string stType, out string stNewName, out string stNewType)
		{
			stNewName = stName;
			stNewType = stType;
			using (Form form = new Form())
			{
				form.Text = "Auto Declare";
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.StartPosition = FormStartPosition.CenterParent;
				form.ClientSize = new Size(360, 110);
				Label lName = new Label { Text = "Name:", Bounds = new Rectangle(10, 12, 60, 20) };
				TextBox tbName = new TextBox { Text = stName, Bounds = new Rectangle(75, 10, 275, 20) };
				Label lType = new Label { Text = "Type:", Bounds = new Rectangle(10, 42, 60, 20) };
				TextBox tbType = new TextBox { Text = stType, Bounds = new Rectangle(75, 40, 275, 20) };
				Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(190, 75, 75, 25) };
				Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(275, 75, 75, 25) };
				form.Controls.AddRange(new Control[] { lName, tbName, lType, tbType, ok, cancel });
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				if (form.ShowDialog() != DialogResult.OK || !Regex.IsMatch(tbName.Text.Trim(), @"^[A-Za-z_]\w*$") || tbType.Text.Trim().Length == 0)
				{
					return false;
				}
				stNewName = tbName.Text.Trim();
				stNewType = tbType.Text.Trim();
				return true;
			}
		}
	}

	/// <summary>Proposes an instance name for a type: the type's name followed by the first number not yet declared.</summary>
	public class AutoNameService : IAutoNameService, IAutoNameServiceProvider
	{
		public IAutoNameService AutoNameSerice
		{
			get { return this; }
		}

		public string GetNameProposal(int nProjectHandle, Guid objectGuid, string stTypeName)
		{
			string stDeclaration = DeclarationAccess.Read(nProjectHandle, objectGuid) ?? string.Empty;
			string stBase = Regex.Replace(stTypeName ?? "inst", @"\W", "_");
			for (int i = 1; ; i++)
			{
				string stName = stBase + "_" + i;
				if (!Regex.IsMatch(stDeclaration, @"\b" + Regex.Escape(stName) + @"\b", RegexOptions.IgnoreCase))
				{
					return stName;
				}
			}
		}
	}
}
