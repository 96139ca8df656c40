// Stand-in for the host's UI controls library (Controls and Controls.Controls): icon combo box, syntax editor shell, path codes, UI automation interface.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls
{
	/// <summary>
	/// Kinds of element paths, kept in bits 44..47 of a combined element position (an assignment's
	/// incoming main connector, box output, operand, main output connector).
	/// </summary>
	public enum PathCode : long
	{
		Input = 0x00500000000000L,
		BoxOutput = 0x00200000000000L,
		Operand = 0x00300000000000L,
		MainOutput = 0x00500000000000L
	}

	/// <summary>
	/// Implemented by cells that UI automation can read.
	/// </summary>
	public interface IUiaVisibleContentProvider
	{
		Dictionary<string, string> GetSerializedRepresentation();
	}
}

namespace PELTELOR.ElreVia.Controls.Controls
{
	/// <summary>
	/// An entry of an IconComboBox: a text with an icon and an optional value.
	/// </summary>
	public class IconComboBoxItem
	{
		public IconComboBoxItem(string stText, Icon icon, object value)
		{
			Text = stText;
			Icon = icon;
			Value = value;
		}

		public string Text { get; private set; }
		public Icon Icon { get; private set; }
		public object Value { get; private set; }

		public override string ToString()
		{
			return Text;
		}
	}

	/// <summary>
	/// A drop-down list that draws each IconComboBoxItem with its icon before the text.
	/// </summary>
	public class IconComboBox : ComboBox
	{
		public IconComboBox()
		{
			DrawMode = DrawMode.OwnerDrawFixed;
			DropDownStyle = ComboBoxStyle.DropDownList;
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			e.DrawBackground();
			if (e.Index >= 0 && e.Index < Items.Count)
			{
				object item = Items[e.Index];
				IconComboBoxItem iconItem = item as IconComboBoxItem;
				int x = e.Bounds.X + 2;
				if (iconItem != null && iconItem.Icon != null)
				{
					int size = Math.Min(16, e.Bounds.Height);
					e.Graphics.DrawIcon(iconItem.Icon, new Rectangle(x, e.Bounds.Y + (e.Bounds.Height - size) / 2, size, size));
					x += size + 4;
				}
				using (Brush brush = new SolidBrush(e.ForeColor))
				{
					StringFormat format = new StringFormat();
					format.LineAlignment = StringAlignment.Center;
					Rectangle r = new Rectangle(x, e.Bounds.Y, Math.Max(0, e.Bounds.Right - x), e.Bounds.Height);
					e.Graphics.DrawString(GetItemText(item), e.Font ?? Font, brush, r, format);
				}
			}
			e.DrawFocusRectangle();
			base.OnDrawItem(e);
		}
	}

	/// <summary>
	/// Shell of the syntax editor control: a text area filling the control.
	/// </summary>
	public class SynEdControl : UserControl
	{
		private readonly TextBox _textArea;

		public SynEdControl()
		{
			_textArea = new TextBox();
			_textArea.Multiline = true;
			_textArea.BorderStyle = BorderStyle.None;
			_textArea.Dock = DockStyle.Fill;
			Controls.Add(_textArea);
		}

		public Control TextArea
		{
			get { return _textArea; }
		}
	}
}
