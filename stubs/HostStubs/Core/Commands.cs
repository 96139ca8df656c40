// Stand-in for the host's command framework (command interfaces, batch exceptions, command manager).
using System;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Commands
{
	public interface ICommand
	{
		Guid Category { get; }

		string Name { get; }

		string Description { get; }

		string ToolTipText { get; }

		Icon SmallIcon { get; }

		Icon LargeIcon { get; }

		bool Enabled { get; }

		string[] BatchCommand { get; }

		string[] CreateBatchArguments();

		bool IsVisible(bool bContextMenu);

		void AddedToUI();

		void RemovedFromUI();
	}

	public interface IStandardCommand : ICommand
	{
		void ExecuteBatch(string[] arguments);
	}

	public interface IToggleCommand : IStandardCommand
	{
		bool Checked { get; }

		bool RadioCheck { get; }
	}

	public interface ICommandCategory
	{
		string Text { get; }

		string Description { get; }
	}

	public interface IHasConditionalVisibility
	{
		bool Hidden { get; }
	}

	public interface IConsistent
	{
		bool IsConsistent { get; }
	}

	public class BatchInteractiveException : Exception
	{
		public BatchInteractiveException(string[] batchCommand)
			: base("The command '" + string.Join(" ", batchCommand ?? new string[0]) + "' needs an interactive user interface.")
		{
			BatchCommand = batchCommand;
		}

		public string[] BatchCommand { get; private set; }
	}

	public class BatchTooManyArgumentsException : Exception
	{
		public BatchTooManyArgumentsException(string[] batchCommand, int nActual, int nMaximum)
			: base("The command '" + string.Join(" ", batchCommand ?? new string[0]) + "' got " + nActual + " arguments; at most " + nMaximum + " are allowed.")
		{
			BatchCommand = batchCommand;
			Actual = nActual;
			Maximum = nMaximum;
		}

		public string[] BatchCommand { get; private set; }

		public int Actual { get; private set; }

		public int Maximum { get; private set; }
	}
}

namespace PELTELOR.ElreVia.Core
{
	public class BatchTooFewArgumentsException : Exception
	{
		public BatchTooFewArgumentsException(string[] batchCommand, int nActual, int nMinimum)
			: base("The command '" + string.Join(" ", batchCommand ?? new string[0]) + "' got " + nActual + " arguments; at least " + nMinimum + " are needed.")
		{
			BatchCommand = batchCommand;
			Actual = nActual;
			Minimum = nMinimum;
		}

		public string[] BatchCommand { get; private set; }

		public int Actual { get; private set; }

		public int Minimum { get; private set; }
	}

	public class CommandExecutingEventArgs : EventArgs
	{
		public CommandExecutingEventArgs(Guid commandGuid)
		{
			CommandGuid = commandGuid;
		}

		public Guid CommandGuid { get; private set; }
	}

	public class CommandExecutedEventArgs : EventArgs
	{
		public CommandExecutedEventArgs(Guid commandGuid)
		{
			CommandGuid = commandGuid;
		}

		public Guid CommandGuid { get; private set; }
	}

	public interface ICommandManager
	{
		ICommand GetCommand(Guid commandGuid);

		event EventHandler<CommandExecutingEventArgs> CommandExecuting;

		event EventHandler<CommandExecutedEventArgs> CommandExecuted;
	}

	public interface ICommandManager2 : ICommandManager
	{
		void ExecuteCommand(Guid commandGuid, string[] arguments);
	}

	/// <summary>Keeps the registered commands by their [TypeGuid] and runs them in batch mode.</summary>
	public class CommandManager : ICommandManager2
	{
		private readonly Dictionary<Guid, ICommand> _commands = new Dictionary<Guid, ICommand>();

		public event EventHandler<CommandExecutingEventArgs> CommandExecuting;

		public event EventHandler<CommandExecutedEventArgs> CommandExecuted;

		public void RegisterCommand(ICommand command)
		{
			_commands[TypeGuidAttribute.FromObject(command).Guid] = command;
		}

		public IEnumerable<ICommand> Commands
		{
			get { return _commands.Values; }
		}

		public ICommand GetCommand(Guid commandGuid)
		{
			ICommand cmd;
			return _commands.TryGetValue(commandGuid, out cmd) ? cmd : null;
		}

		public void ExecuteCommand(Guid commandGuid, string[] arguments)
		{
			IStandardCommand cmd = GetCommand(commandGuid) as IStandardCommand;
			if (cmd == null)
				throw new ArgumentException("No standard command with Guid " + commandGuid.ToString("B") + " is registered");
			if (CommandExecuting != null)
				CommandExecuting(this, new CommandExecutingEventArgs(commandGuid));
			cmd.ExecuteBatch(arguments);
			if (CommandExecuted != null)
				CommandExecuted(this, new CommandExecutedEventArgs(commandGuid));
		}
	}
}
