using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// Manages a group of pins of an NWL (stream cfc) block.
	/// Since internally a block is represented by some NWLBoxCell
	/// the member functions give ElreVia informations about the size 
	/// and format of the entire pin group.
	/// </summary>
	internal abstract class AbstractPinGroup : IPinGroup, System.Collections.IEnumerable
	{
		protected long _lIdBox;

		/// <summary>
		/// Insertion order is kept; the indexer and the enumerator both follow it.
		/// </summary>
		LList<AbstractPin> _pins = new LList<AbstractPin>();

		/// <summary>
		/// Returns the pin group name
		/// </summary>
		public abstract string Name { get; }

		/// <summary>
		/// Returns the Box id
		/// </summary>
		public long IdBox
		{
			get { return _lIdBox; }
			set { _lIdBox = value; }
		}

		/// <summary>
		/// Gets the state of the pin group
		/// </summary>
		public abstract GroupState State { get; }

		/// <summary>
		/// Add a pin to the group
		/// </summary>
		/// <param name="pin"></param>
		public void AddPin(AbstractPin pin)
		{
			_pins.Add(pin);
		}

		/// <summary>
		/// Gets an array of all pins
		/// </summary>
		public AbstractPin[] AllPins
		{
			get { return _pins.ToArray(); }
		}
		
		/// <summary>
		/// Gets an array of input pins 
		/// </summary>
		public InputPin[] InputPins
		{
			get { return _pins.OfType<InputPin>().ToArray(); }
		}

		/// <summary>
		/// Gets an array of output pins 
		/// </summary>
		public OutputPin[] OutputPins
		{
			get { return _pins.OfType<OutputPin>().ToArray(); }
		}

		/// <summary>
		/// Check if the group has a pin with the specified name
		/// </summary>
		/// <param name="stName">Name of the pin</param>
		public bool HasPin(string stName)
		{
			return _pins.FirstOrDefault(p => p.Name.Equals(stName, StringComparison.OrdinalIgnoreCase)) != null;
		}

		/// <summary>
		/// Check if the group has a specific pin
		/// </summary>
		/// <param name="pin">Pin</param>
		/// <returns>true if the group contains the pin</returns>
		public bool HasPin(AbstractPin pin)
		{
			return _pins.Contains(pin, new PinComparer());
		}

		/// <summary>
		/// Returns the total height of this pin group in pins
		/// </summary>
		public virtual int TotalHeight
		{
			get 
			{ 
				// Calculate how many pins there are in total
				return Math.Max(InputPins.Length, OutputPins.Length);
			}
		}

		/// <summary>
		/// Returns the total cell wideth of this pin group
		/// </summary>
		public virtual int TotalWidth
		{
			get
			{
				// Find the longest name of pins in the group
				int nMaxLenName1 = 0;
				int nMaxLenOutput = 0;

				if (InputPins.Any())
				{
					nMaxLenName1 = InputPins.Max(pin => pin.Name.Length);
				}

				if (OutputPins.Any())
				{
					nMaxLenOutput = OutputPins.Max(pin => pin.Name.Length);
				}

				// The longest input name plus the longest output name, in characters: "IN1" and
				// "OUT" give 3 + 3 = 6.
				return nMaxLenName1 + nMaxLenOutput;
			}
		}

		public int InputNameCellsWidth
		{
			get
			{
				if (InputPins.Any(pin => pin.NameCell != null))
				{
					// The extra zero keeps Max from throwing on an empty sequence, although the
					// Any check already rules that out.
					return
						Enumerable.Max((from pin in InputPins
										where pin.NameCell != null
										select pin.NameCell.Width)
										.Concat(new int[] { 0 }));
				}
				else
					return 0;
			}
		}

		public int OutputNameCellsWidth
		{
			get
			{
				if (OutputPins.Any(pin => pin.NameCell != null))
				{
					return
						Enumerable.Max((from pin in OutputPins
										where pin.NameCell != null
										select pin.NameCell.Width)
										.Concat(new int[] { 0 }));
				}
				else
					return 0;
			}
		}

		public int OutputItemsCellsWidth
		{
			get
			{
				if (
					OutputPins.Any(pin => pin.OutputCell != null))
				{
					// Max cannot throw here, because the Any check ensures at least one output
					// cell.
					return OutputPins.Where(pin => pin.OutputCell != null)
										.Max(pin => pin.OutputCell.Width);
				}
				else
					return 0;
			}
		}

		/// <summary>
		/// Returns the rectangle containing all cells of the pin group.
		/// </summary>
		public virtual Rectangle BoundingBoxNames
		{
			get
			{
				// Seeding Union with the first rectangle keeps Rectangle.Empty at the origin out
				// of the result; with no name cells the result is Rectangle.Empty.
				Rectangle rectDefault = _pins.Where(pin => pin.NameCell != null)
											.Select(pin => pin.NameCell.Bounds)
											.FirstOrDefault();

				return _pins.Where
							(pin => pin.NameCell != null)
							.Select(pin => pin.NameCell.Bounds)
							.Aggregate(rectDefault, Rectangle.Union);
			}
		}

		/// <summary>
		/// Gets the overall bounding box that is used by the pingroup
		/// </summary>
		public abstract Rectangle BoundingBoxOverall { get; }


		/// <summary>
		/// Retrieve a pin from its name
		/// </summary>
		/// <param name="stPinName"></param>
		public AbstractPin GetPin(string stPinName)
		{
			return _pins.FirstOrDefault(p => p.Name.Equals(stPinName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Remove a specific pin from the group
		/// </summary>
		public bool RemovePin(AbstractPin pin)
		{
			return _pins.Remove(pin);
		}

		/// <summary>
		/// Removes the pin with the given name
		/// </summary>
		/// <param name="stPinName"></param>
		public bool RemovePin(string stPinName)
		{
			// Name lookup ignores case and removes only the first match.
			AbstractPin pin = GetPin (stPinName);

			if (pin != null)
				return RemovePin(pin);
			else
				return false;
		}

		/// <summary>
		/// Get the pin at position i.
		/// </summary>
		public AbstractPin this[int i]
		{
			get { return _pins[i]; }
		}

		/// <summary>
		/// Move the pin pin to group toGroup.
		/// </summary>
		public void Move(AbstractPin pin, IPinGroup toGroup)
		{
			// Removing by name in the target first keeps a same-named pin there from being
			// duplicated; it also removes a same-named pin of the other direction.
			RemovePin (pin);
			toGroup.RemovePin(pin.Name);
			toGroup.AddPin(pin);
		}

		/// <summary>
		/// Allows foreach enumeration of this pin group.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator()
		{
			return _pins.GetEnumerator();
		}

		/// <summary>
		/// Move the pin pin to group toGroup.
		/// </summary>
		public void Move(AbstractPin pin, IPinGroup toGroup, bool bDeleteInToGroup)
		{
			// With bDeleteInToGroup false, the target may end up with two pins of the same name.
			RemovePin(pin);
			if (bDeleteInToGroup)
				toGroup.RemovePin(pin.Name);
			toGroup.AddPin(pin);
		}
	}

	/// <summary>
	/// Manages a default group of pins of an FBD block. Obviously 
	/// this is the pin group that handles all unnamed pins of the block.
	/// </summary>
	internal class PrimaryPinGroup : AbstractPinGroup
	{
		public PrimaryPinGroup(long lIdBox)
		{
			_lIdBox = lIdBox;
		}

        /// <summary>
        /// Gets amount of inputs pins within the box
        /// </summary>
        public int InputsHeight
        {
            get;
            set;
        }

		/// <summary>
		/// Gets the overall bounding box that is used by the primary pingroup
		/// </summary>
		public override Rectangle BoundingBoxOverall
		{
			// The primary group has no group cell, so its overall bounds are just the bounds of
			// its pin names.
			get { return BoundingBoxNames; }
		}

		/// <summary>
		/// Gets the name of the pin group (returns an empty string)
		/// </summary>
		public override string Name
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// Gets the state of the pin group
		/// </summary>
		public override GroupState State
		{
			// The primary group is always expanded and has no toggle.
			get { return GroupState.Expanded; }
		}
	}

	/// <summary>
	/// Manages a pin group with name.
	/// </summary>
	internal class NamedPinGroup : AbstractPinGroup, ICollapsiblePinGroup
	{
		GroupState _state;

		NWLPinGroupCell _pinGroupCell;

		string _stName;

		public NamedPinGroup(string stName, long lIdBox)
		{
			_stName = stName;
			_lIdBox = lIdBox;
		}

		/// <summary>
		/// Gets/sets the NWLPinGroupCell this pingroup belongs to.
		/// </summary>
		public NWLPinGroupCell PinGroupCell
		{
			get { return _pinGroupCell; }
			set { _pinGroupCell = value; }
		}

		/// <summary>
		/// Returns the total height of this pin group in pins,
		/// taking into account the display state of the pin 
		/// group
		/// </summary>
		public override int TotalHeight
		{
			get 
			{ 
				// A collapsed group takes no rows or width, whatever pins it holds.
				if (_state == GroupState.Collapsed)
					return 0;

				return base.TotalHeight; 
			}
		}

		/// <summary>
		/// Returns the total cell wideth of this pin group
		/// taking into account the display state of the pin group
		/// </summary>
		public override int TotalWidth
		{
			get
			{
				if (_state == GroupState.Collapsed)
					return 0;
				else
					return base.TotalWidth;
			}
		}

		/// <summary>
		/// Gets the state of the pin group
		/// </summary>
		public override GroupState State
		{
			get { return _state; }
		}

		/// <summary>
		/// Gets the bounding box of the pin names and the group name
		/// </summary>
		public override Rectangle BoundingBoxNames
		{
			get
			{
				if (_state == GroupState.Collapsed)
				{
					// Requires the pin group cell and its name cell to be set; unlike the expanded
					// branch, there is no null check.
					return _pinGroupCell.GroupNameTextCell.Bounds;
				}
				else
				{
					Rectangle rect =  base.BoundingBoxNames;

					if(_pinGroupCell != null && _pinGroupCell.GroupNameTextCell != null)
						rect = Rectangle.Union(rect, _pinGroupCell.GroupNameTextCell.Bounds);

					return rect;
				}
			}
		}

		/// <summary>
		/// Gets the overall bounding box that is used by the pingroup
		/// </summary>
		public override Rectangle BoundingBoxOverall
		{
			get
			{
                if (_pinGroupCell != null)
                {
                    return _pinGroupCell.Bounds;
                }
                else
                {
                    return Rectangle.Empty;
                }
			}
		}

		/// <summary>
		/// Gets the name of the pin group
		/// </summary>
		public override string Name
		{
			get { return _stName; }
		}

		/// <summary>
		/// Toggles Expanded / Collapsed
		/// </summary>
		public void ToggleState()
		{
			// A refused collapse leaves the state unchanged, but StateToggled is still raised with
			// the current state.
			if (_state == GroupState.Collapsed)
				_state = GroupState.Expanded;
			else
			{
				// Can't collapse if this group contains the outputs
				if (CollapseEnabled)
					_state = GroupState.Collapsed;
			}
			if (StateToggled != null)
				StateToggled(this, new BoxPinGroupEventArgs(_lIdBox, _stName, _state));
		}

		/// <summary>
		/// Returns if the pin group can be collapsed
		/// </summary>
		public bool CollapseEnabled
		{
			get 
			{
				// True for a group with no outputs at all.
				return OutputPins.All(pin => pin.MainOutputPin == false);
			}
		} 

		/// <summary>
		/// Sets the state of the pin group
		/// </summary>
		/// <param name="state"></param>
		public void SetState(GroupState state)
		{
			// Sets the state directly, without the collapse check and without raising
			// StateToggled, so it suits restoring a stored state.
			_state = state;
		}

		/// <summary>
		/// Event when the user toggles display state.
		/// </summary>
        public event System.EventHandler<BoxPinGroupEventArgs> StateToggled;
    }
}
