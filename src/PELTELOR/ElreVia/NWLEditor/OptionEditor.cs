using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// IOptionEditor-Implementation.
	/// Hier werden die Mussfunktionen des Interfaces implementiert.
	/// Uebergebende Parameter und Rueckgabewerte werden von der Spezifikation vorgegeben.
	/// </summary>
	[TypeGuid("{F3EC30DF-47E2-4c3e-8011-D79D961D8D25}")]
	public class OptionEditor : IOptionEditor
	{
		/// <summary>
		/// Gibt die Option zurueck, unter der die Optionen abgelegt werden sollen.
		/// </summary>
		public OptionRoot OptionRoot
		{
			// The settings page is filed under the editors branch of the options dialog, while the
			// values it edits may live under other roots.
			get { return OptionRoot.Editors; }
		}

		/// <summary>
		/// Gibt die Beschreibung der Option zurueck.
		/// </summary>
		public string Description
		{
			get { return AdStrings.OptionEditorDescription; }
		}

		/// <summary>
		/// Gibt den Namen der Option zurueck.
		/// </summary>
		public string Name
		{
			get { return AdStrings.OptionEditorName; }
		}

		/// <summary>
		/// Die Methode erzeugt das zugehoerige Control.
		/// </summary>
		/// <returns>Ein Verweis auf ein gueltiges Optionseditorcontrol.</returns>
		public Control CreateControl()
		{
			// A new control is created per call; Save casts back to this type, so the two must
			// stay paired.
			return new OptionControl();
		}

		/// <summary>
		/// Gibt ein Icon zurueck.
		/// </summary>
		public Icon LargeIcon
		{
			// Both icon sizes return the same icon.
			get { return SmallIcon; }
		}

		/// <summary>
		/// Gibt ein Icon zurueck.
		/// </summary>
		public Icon SmallIcon
		{
			get { return Ad.OptionEditorIcon; }
		}

		/// <summary>
		/// Speichert die Einstellungen des uebergebenen Optionseditors.
		/// </summary>
		/// <param name="control">Erwartet das passende OptionControl</param>
		/// <param name="stMessage">Fehlermeldung</param>
		/// <param name="failedControl">unkorrekt ausgefueltes Control</param>
		/// <returns>false, falls was danebengeht</returns>
		public bool Save(Control control, ref string stMessage, ref Control failedControl)
		{
			// Throws InvalidCastException if the control did not come from CreateControl; the
			// control fills in the message and failed control itself.
			return ((OptionControl)control).Save(ref stMessage, ref failedControl);
		}
	}
}
