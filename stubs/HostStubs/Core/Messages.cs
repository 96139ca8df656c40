// Stand-in for the host's message system (message storage with categories, message service).
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.Core.Messages
{
	public enum Severity
	{
		Information,
		Warning,
		Error,
		SemanticError,
		Alarm
	}

	public interface IMessage
	{
		string Text { get; }

		Severity Severity { get; }

		int ProjectHandle { get; }

		Guid ObjectGuid { get; }

		/// <summary>Position in the object (see PositionHelper), -1 when none.</summary>
		long Position { get; }

		short PositionOffset { get; }

		int Length { get; }
	}

	public interface IMessageCategory
	{
		string Text { get; }
	}

	public delegate void MessageEventHandler(IMessageCategory category, IMessage message);

	public delegate void MessageCategoryEventHandler(IMessageCategory category);

	public class MessagesRemovedEventArgs : EventArgs
	{
		private readonly Predicate<IMessage> _match;

		public MessagesRemovedEventArgs(IMessageCategory category, Predicate<IMessage> match)
		{
			Category = category;
			_match = match;
		}

		public IMessageCategory Category { get; private set; }

		/// <summary>True when the message is one of those removed.</summary>
		public bool Match(IMessage message)
		{
			return _match(message);
		}
	}

	public interface IMessageStorage2
	{
		IMessageCategory[] Categories { get; }

		IMessage[] GetMessages(IMessageCategory category);

		event MessageEventHandler MessageAdded;

		event MessageCategoryEventHandler MessagesCleared;

		event EventHandler<MessagesRemovedEventArgs> MessagesRemoved;
	}

	public interface IMessageServiceWithKeys
	{
		void Error(string stMessage, string stKey);
	}

	/// <summary>A plain message with the fields the code reads.</summary>
	public class Message : IMessage
	{
		public Message(string stText, Severity severity, int nProjectHandle, Guid objectGuid, long nPosition, short nPositionOffset, int nLength)
		{
			Text = stText;
			Severity = severity;
			ProjectHandle = nProjectHandle;
			ObjectGuid = objectGuid;
			Position = nPosition;
			PositionOffset = nPositionOffset;
			Length = nLength;
		}

		public string Text { get; private set; }

		public Severity Severity { get; private set; }

		public int ProjectHandle { get; private set; }

		public Guid ObjectGuid { get; private set; }

		public long Position { get; private set; }

		public short PositionOffset { get; private set; }

		public int Length { get; private set; }
	}

	/// <summary>Keeps the messages per category in lists and raises the change events.</summary>
	public class MessageStorage : IMessageStorage2
	{
		private readonly List<IMessageCategory> _categories = new List<IMessageCategory>();
		private readonly Dictionary<IMessageCategory, List<IMessage>> _messages = new Dictionary<IMessageCategory, List<IMessage>>();

		public event MessageEventHandler MessageAdded;

		public event MessageCategoryEventHandler MessagesCleared;

		public event EventHandler<MessagesRemovedEventArgs> MessagesRemoved;

		public IMessageCategory[] Categories
		{
			get { return _categories.ToArray(); }
		}

		public IMessage[] GetMessages(IMessageCategory category)
		{
			List<IMessage> list;
			return _messages.TryGetValue(category, out list) ? list.ToArray() : new IMessage[0];
		}

		public void AddMessage(IMessageCategory category, IMessage message)
		{
			List<IMessage> list;
			if (!_messages.TryGetValue(category, out list))
			{
				_categories.Add(category);
				_messages[category] = list = new List<IMessage>();
			}
			list.Add(message);
			if (MessageAdded != null)
				MessageAdded(category, message);
		}

		public void ClearMessages(IMessageCategory category)
		{
			List<IMessage> list;
			if (_messages.TryGetValue(category, out list))
				list.Clear();
			if (MessagesCleared != null)
				MessagesCleared(category);
		}

		public void RemoveMessages(IMessageCategory category, Predicate<IMessage> match)
		{
			List<IMessage> list;
			if (_messages.TryGetValue(category, out list))
				list.RemoveAll(match);
			if (MessagesRemoved != null)
				MessagesRemoved(this, new MessagesRemovedEventArgs(category, match));
		}
	}

	/// <summary>
	/// Shows messages in a message box, or, with ShowDialogs false, only keeps them in Shown.
	/// </summary>
	public class MessageService : IMessageService, IMessageServiceWithKeys
	{
		public MessageService()
		{
			ShowDialogs = true;
			Shown = new List<KeyValuePair<Severity, string>>();
		}

		public bool ShowDialogs { get; set; }

		public IWin32Window Owner { get; set; }

		public List<KeyValuePair<Severity, string>> Shown { get; private set; }

		public void Information(string stMessage)
		{
			Show(Severity.Information, stMessage, MessageBoxIcon.Information);
		}

		public void Error(string stMessage)
		{
			Show(Severity.Error, stMessage, MessageBoxIcon.Error);
		}

		public void Error(string stMessage, string stKey)
		{
			Error(stMessage);
		}

		private void Show(Severity severity, string stMessage, MessageBoxIcon icon)
		{
			Shown.Add(new KeyValuePair<Severity, string>(severity, stMessage));
			if (ShowDialogs)
				MessageBox.Show(Owner, stMessage, System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, icon);
		}
	}
}
