namespace PELTELOR.ElreVia.NWLEditor
{
	using System;
	using System.Diagnostics;
	using System.Drawing;

	abstract class ILHelper
	{
		/// <summary>
		/// Return operator cell for last operand
		/// </summary>
		/// <param name="inwil">Network containing IL cell</param>
		/// <param name="cellOperand">IL cell containing operand</param>
		/// <returns>operator cell</returns>
		public static NWLILTextCell GetOperatorCell(NWLObject.INetworkWithIL inwil, NWLILTextCell cellOperand)
		{
			// Returns null when either argument is null or when no sibling cell carries the
			// operator position of the line.
			if (inwil != null && cellOperand != null)
			{
				NWLObject.IILStatement statement = inwil.GetILLine(cellOperand.LineNum);

				foreach (PELTELOR.ElreVia.Controls.Controls.GfxCell cell in cellOperand.Parent.Cells)
				{
					NWLILTextCell operatorCell = cell as NWLILTextCell; //cell is NWLILTextCell
					if (operatorCell != null && cellOperand != operatorCell && cell.Tag != null && cell.Tag is long)
					{
						// The operator of an IL line sits at column 0 of that statement, so it is
						// compared against the statement id combined with 0.
						long operatorPosition = NWLElementPosition.Combine(statement.Id, 0);

						if ((long)operatorCell.Tag == operatorPosition)
						{
							return operatorCell;
						}
					}
				}
			}
			return null;
		}
	}
	
	/// <summary>
	/// This is the mother of all formations and defines
	/// methods and properties common to all formations
	/// </summary>
	abstract class AbstractFormation : IFormation, IHasOnlineValue
	{
		#region IFormation Members
		
		public virtual IFormation[] Elements
		{
			get
			{
				return _listElements.ToArray();
			}
		}
		public virtual void AddElement(IFormation formation)
		{
			_listElements.Add(formation);
		}
		public virtual void InsertElement(IFormation formation, int index)
		{
			_listElements.Insert(index, formation);
		}
		/// <summary>
		/// Entfernen des Elements
		/// </summary>
		/// <param name="index">Position des Elements</param>
		public virtual void RemoveElement(int index)
		{
			_listElements.RemoveAt(index);
		}
		public Point Input
		{
			get
			{
				return _pInput;
			}
			set
			{
				_pInput = value;
			}
		}

		public Point Output
		{
			get
			{
				return _pOutput;
			}
			set
			{
				_pOutput = value;
			}
		}

		public virtual Rectangle BoundingBox
		{
			get
			{
				// An empty rectangle means the value is stale. A real result that is itself empty
				// gets recomputed on every call.
				if (_rBoundingBox.IsEmpty) // Es ist neu zu berechnen.
				{ 
					bool isFirstElement = true;

					foreach (IFormation element in _listElements)
					{
						Rectangle rElementBoundingBox = element.BoundingBox;
						
						// Empty children add nothing to the union, so a Neutrino does not stretch
						// the box towards the origin.
						if (!rElementBoundingBox.IsEmpty)
						{
							if (isFirstElement)
							{
								_rBoundingBox = rElementBoundingBox;
								isFirstElement = false;
							}
							else
							{
								_rBoundingBox = Rectangle.Union(_rBoundingBox, rElementBoundingBox);
							}
						}
					}
				}
				return _rBoundingBox;
			}
		}

		public virtual IFormation Auxiliary
		{
			get
			{
				return null;
			}
			set
			{
			}
		}
		public virtual void Move(int x, int y)
		{
			foreach (IFormation element in _listElements)
			{
				if (element != null)
				{
					element.Move(x, y);
				}
			}
			// The cached box is moved along with the children, so it stays valid without being
			// computed again.
			if (!_rBoundingBox.IsEmpty)
			{
				_rBoundingBox.Offset(x, y);
			}
		}
		public void MoveWithoutSkipped(int x, int y)
		{
			foreach (IFormation element in _listElements)
			{
				if (element != null)
				{
					// Skippable children stay where they are, but the cached box is still offset;
					// callers have to invalidate if this matters.
					if (element.CanBeSkipped == false)
					{
						element.Move(x, y);
					}
				}
			}
			_rBoundingBox.Offset(x, y);
		}
		public virtual void InvalidateBounds()
		{
			// Invalidation runs down through the tree because each level caches its own bounds.
			_rBoundingBox = Rectangle.Empty;
			foreach (IFormation element in _listElements)
			{
				AbstractFormation abstractFormation = element as AbstractFormation;
				if (abstractFormation != null)
				{
					abstractFormation.InvalidateBounds();
				}
			}
		}



		/// <summary>
		/// Input mit absoluteKoordinaten
		/// </summary>
		public Point InputAbsolute
		{
			get
			{
				// Input and Output are relative to the top-left corner of the bounding box. For
				// example, a box at (100,50) with Input (0,10) gives (100,60).
				return Point.Add(this.BoundingBox.Location, new Size(this._pInput));
			}
		}

		/// <summary>
		/// Output mit absoluteKoordinaten
		/// </summary>
		public Point OutputAbsolute
		{
			get
			{
				return Point.Add(this.BoundingBox.Location, new Size(this._pOutput));
			}
		}

		/// <summary>
		/// online value for this formation
		/// </summary>
		public INWLOnlineValue Online
		{
			set
			{
				this._online = value;
			}
			get
			{
				return this._online;
			}
		}

        public bool CanBeSkipped { set; get; }

		/// <summary>
		/// The list of child formations.
		/// </summary>
		protected ElreVia.Utilities.LList<IFormation> _listElements = new ElreVia.Utilities.LList<IFormation>();

		/// <summary>
		/// the bounding box
		/// </summary>
		protected Rectangle _rBoundingBox = Rectangle.Empty;
		
		#region member private

		/// <summary>
		/// input point
		/// </summary>
		Point _pInput = new Point();

		/// <summary>
		/// output point
		/// </summary>
		protected Point _pOutput = new Point();

		/// <summary>
		/// online value storage
		/// </summary>
		INWLOnlineValue _online = null;
        #endregion
		#endregion		
	}
}

namespace PELTELOR.ElreVia.NWLEditor
{
	using System;
	using System.Diagnostics;
	using System.Drawing;

	using PELTELOR.ElreVia.Controls.Controls;

	/// <summary>
	/// A placeholder without content or size. It takes part in no bounds and ignores every change.
	/// </summary>
	class Neutrino : AbstractFormation
	{
		#region IFormation Members
		public override IFormation[] Elements
		{
			get
			{
				return null;
			}
		}
		public override void AddElement(IFormation formation)
		{
		}
		public override void InsertElement(IFormation formation, int index)
		{
		}
		public override void RemoveElement(int index)
		{
		}
		public override Rectangle BoundingBox
		{
			get
			{
				return Rectangle.Empty;
			}
		}
		public override void InvalidateBounds()
		{
		}
		public override void Move(int x, int y)
		{
		}
		#endregion
	}
}

namespace PELTELOR.ElreVia.NWLEditor
{
	using System;
	using System.Diagnostics;
	using System.Drawing;

	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.NWLObject;

	class Particle : AbstractFormation
	{
		#region IFormation Members
		public override IFormation[] Elements
		{
			get
			{
				return null;
			}
		}
		public override void AddElement(IFormation formation)
		{
		}
		public override void InsertElement(IFormation formation, int index)
		{
		}
		public override void RemoveElement(int index)
		{
		}
		public override Rectangle BoundingBox
		{
			get
			{
				// Bounds are always read again from the cell, so a Particle never holds a stale
				// cache.
				_rBoundingBox = _gfxCell.Bounds;
				return _rBoundingBox;
			}
		}
		public override void Move(int x, int y)
		{
			// Moving a particle moves the cell it wraps.
			_gfxCell.Location = new Point(_gfxCell.Location.X + x, _gfxCell.Location.Y + y);
			_rBoundingBox.Offset(x, y);
		}
		#endregion

		public Particle(GfxCell gfxCell)
		{
			_gfxCell = gfxCell;
		}

		#region properties
		public GfxCell Cell
		{
			get
			{
				return _gfxCell;
			}
			set
			{
				_gfxCell = value;
			}
		}
		#endregion

		#region members
		GfxCell _gfxCell;
		#endregion
	}
}

namespace PELTELOR.ElreVia.NWLEditor
{
	using System;
	using System.Diagnostics;

	class Atom : AbstractFormation
	{
		/// <summary>
		/// This method shouldn't be overwrite by any additonal class
		/// Add a formation to the end of list
		/// </summary>
		/// <param name="formation"></param>
		public override void AddElement(IFormation formation)
		{
			// Atoms only accept Particles or Atoms; this is checked only in debug builds.
			Debug.Assert(formation is Particle || formation is Atom, "Innapropriate formation type");
			_listElements.Add(formation);
		}
		
		/// <summary>
		/// This method shouldn't be overwrite by any additional class.
		/// Inserts a formation at the index-position
		/// </summary>
		/// <param name="formation"></param>
		/// <param name="index"></param>
		public override void InsertElement(IFormation formation, int index)
		{
			Debug.Assert(formation is Particle || formation is Atom, "Innapropriate formation type");

			_listElements.Insert(index, formation);
		}
	}
}

namespace PELTELOR.ElreVia.NWLEditor
{
	using System;
	using System.Diagnostics;
	using System.Drawing;

	class Formation : AbstractFormation
	{
	}
}

namespace PELTELOR.ElreVia.NWLEditor
{
	using System;
	using System.Diagnostics;
	using System.Drawing;

	/// <summary>
	/// Relation of two formations
	/// </summary>
	class Network : AbstractFormation
	{
		#region members
		/// <summary>
		/// Source and Destination are not in the element list, so base InvalidateBounds does not
		/// reach them; they are invalidated explicitly.
		/// </summary>
		IFormation _formationDestination;
		IFormation _formationSource;
		
		Rectangle _rSource = Rectangle.Empty;
		#endregion

		#region properties
		/// <summary>
		/// Gets or sets the TargetFormation
		/// </summary>
		public IFormation Destination
		{
			get
			{
				return _formationDestination;
			}
			set
			{
				_formationDestination = value;
			}
		}

		/// <summary>
		/// Gets or sets the SourceFormation
		/// </summary>
		public IFormation Source
		{
			get
			{
				return _formationSource;
			}
			set
			{
				_formationSource = value;
			}
		}
		#endregion

		#region methods
		public override Rectangle BoundingBox
		{
			get
			{
				// The source box is cached while the destination box is computed on every call.
				_rBoundingBox = SourceBoundingBox;
				_rBoundingBox = Rectangle.Union(_rBoundingBox, _formationDestination.BoundingBox);

				return _rBoundingBox;
			}
		}

		public override void InvalidateBounds()
		{
			// Both ends must be set, because they are cast and invalidated without a null check.
			base.InvalidateBounds ();
			this._rSource = Rectangle.Empty;

			((AbstractFormation)_formationSource).InvalidateBounds();
			((AbstractFormation)_formationDestination).InvalidateBounds();
		}

		public Rectangle SourceBoundingBox
		{
			get
			{
				// Stays cached until InvalidateBounds, so moving the source alone does not update
				// it.
				if (_rSource.IsEmpty)
				{
					_rSource = _formationSource.BoundingBox;
				}
				return _rSource;
			}
		}

		#endregion

	}
}

namespace PELTELOR.ElreVia.NWLEditor
{
	using System;
	using System.Diagnostics;
	using System.Drawing;

	class FormationAND : Formation
	{
	}
}

namespace PELTELOR.ElreVia.NWLEditor
{
	using System;
	using System.Diagnostics;
	using System.Drawing;

	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.Utilities;

	class FormationOR : Formation
	{
		#region properties
		/// <summary>
		/// Gets or sets the StringSeparator
		/// </summary>
		public IFormation Strings
		{
			get
			{
				return _formationStrings;
			}
			set
			{
				_formationStrings = value;
			}
		}

		/// <summary>
		/// Gets or sets the auxiliary formation
		/// </summary>
		public override IFormation Auxiliary
		{
			get
			{
				return _formationAux;
			}
			set
			{
				_formationAux = value;
			}
		}
		#endregion

		#region fields

		/// <summary>
		/// the auxiliary formation
		/// </summary>
		IFormation _formationAux;
		
		/// <summary>
		/// a formation containing all particles needed by the or         
		/// - in the order of the elements displayed
		/// - only needing their size to compute the boundingbox only of this formation
		/// </summary>
		IFormation _formationStrings;

		#endregion
		#region methods
		/// <summary>
		/// Aux needs to be moved too
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		public override void Move(int x, int y)
		{
			// Aux and Strings are outside the element list, so base.Move does not move them.
			base.Move(x, y);

			if (_formationAux != null)
			{
				_formationAux.Move(x, y);
			}
			if (_formationStrings != null)
			{
				_formationStrings.Move(x, y);
			}
		}
		
		/// <summary>
		/// Each element spans up to the end of its connection cell
		/// </summary>
		public override Rectangle BoundingBox
		{
			get
			{
				if (_rBoundingBox.IsEmpty)
				{
					// Strings must hold one particle per element, in the same order.
					Debug.Assert(_listElements.Count == _formationStrings.Elements.Length);

					bool isFirstElement = true;
					for(int i = 0 ; i < _listElements.Count; i++)
					{
						IFormation element = Elements[i];
						Rectangle rElementBoundingBox = element.BoundingBox;
						
						Particle particle = _formationStrings.Elements[i] as Particle;
						if (particle != null)
						{
							Debug.Assert(particle.Cell is NWLConnectionCell);
							int connectionCellWidth = (particle.Cell as NWLConnectionCell).Width;

							// The width runs from the box's left edge to the end of its connection
							// cell. With Output.X 40 and a cell width 20, the width becomes 60.
							rElementBoundingBox.Width = element.Output.X + connectionCellWidth;
						}

						if (isFirstElement)
						{
							_rBoundingBox = rElementBoundingBox;
							isFirstElement = false;
						}
						else
						{
							_rBoundingBox = Rectangle.Union(_rBoundingBox, rElementBoundingBox);
						}
					}
				}
				return _rBoundingBox;
			}
		}
		#endregion
	}
}

namespace PELTELOR.ElreVia.NWLEditor
{
	using System;
	using System.Drawing;
	using System.Diagnostics;

	/// <summary>
	/// contains only a OR but always contains a bounding box
	/// </summary>	
	class Cluster : Formation
	{
		#region methods
		public override void InvalidateBounds()
		{
			base.InvalidateBounds ();

			// The cached input box has to be cleared before the output is recomputed, because it
			// feeds BoundingBox.
			this._rInputs = Rectangle.Empty;
			((AbstractFormation)this._main).InvalidateBounds();

			// The output is the main formation's output, translated into this cluster's
			// coordinates: main location minus cluster location plus main output.
			this._pOutput = Point.Add(Point.Subtract(this._main.BoundingBox.Location, new Size(this.BoundingBox.Location))
				, new Size(this._main.Output));
		}

		#endregion

		#region properties
		/// <summary>
		/// Gets or sets the amount of pixels reserved on the right side of the box
		/// </summary>
		public int SpaceRight
		{
			get
			{
				return _xSpaceRight;
			}
			set
			{
				_xSpaceRight = value;
			}
		}

		/// <summary>
		/// Gets or sets the SpaceLeft
		/// </summary>
		public int SpaceLeft
		{
			get
			{
				return _xSpaceLeft;
			}
			set
			{
				_xSpaceLeft = value;
			}
		}

		/// <summary>
		/// Gets or sets the MainFormation
		/// </summary>
		public IFormation Main
		{
			get
			{
				return _main;
			}
			set
			{
				_main = value;
			}
		}

		/// <summary>
		/// Gets or sets the InputConnectors
		/// </summary>
		public Point[] Inputs
		{
			get
			{
				return _pInputs;
			}
			set
			{
				_pInputs = value;
			}
		}

		/// <summary>
		/// Gets or sets the StringsFormation
		/// </summary>
		public IFormation Strings
		{
			get
			{
				return _formationStrings;
			}
			set
			{
				_formationStrings = value;
			}
		}

		/// <summary>
		/// Not cached; it is rebuilt on every call. Any child elements are united with Main, and
		/// SpaceRight is always added to the width.
		/// </summary>
		public override Rectangle BoundingBox
		{
			get
			{
				if (_listElements.Count > 0)
				{
					_rBoundingBox = InputsBoundingBox; // formationInputs
					_rBoundingBox = Rectangle.Union(_rBoundingBox, this._main.BoundingBox);
				}
				else
				{
					_rBoundingBox = this._main.BoundingBox;
				}
				_rBoundingBox.Width += _xSpaceRight;
				return _rBoundingBox;
			}
		}

		/// <summary>
		/// nur diese greanze ist wichtg
		/// </summary>
		public Rectangle InputsBoundingBox
		{
			get
			{
				if (_rInputs.IsEmpty)
				{
					_rInputs = base.BoundingBox;
				}
				return _rInputs;
			}
		}

		/// <summary>
		/// ist nicht mehr so wichtig
		/// </summary>
		public Rectangle ParentsBoundingBox
		{
			get
			{
				Rectangle result = Rectangle.Empty ; 
				bool bFirstElement = true;
				
				foreach (IFormation formation in _listElements)
				{
					Rectangle elementBoundingBox = formation.BoundingBox;
					if (!elementBoundingBox.IsEmpty && formation is Cluster)
					{
						// Only the Main of nested clusters counts, not their inputs, and empty
						// clusters are left out.
						elementBoundingBox = ((Cluster)formation).Main.BoundingBox;

						if (bFirstElement)
						{
							result = elementBoundingBox;
							bFirstElement = false;
						}
						else
						{
							result = Rectangle.Union(result, elementBoundingBox);
						}
					}
				}
				return result;
			}
		}
		#endregion
	
		#region fields
		private int _xSpaceLeft;
		private int _xSpaceRight;
		
		Point[] _pInputs; // the cluster inputs, which can be connected to a network
		Rectangle _rInputs = Rectangle.Empty; // bounding-box of the complete cluster inputs

		IFormation _main; // may be a OR
		
		/// <summary>
		/// A formation containing all particles needed by the box ordered by the connectors on it.
		/// </summary>
		IFormation _formationStrings;
		#endregion

		#region IFormation Members

		/// <param name="x"></param>
		/// <param name="y"></param>
		public override void Move(int x, int y)
		{
			// Skippable children are not moved, while the cached input box is still offset.
			MoveWithoutSkipped(x, y);

			_rInputs.Offset(x, y);

			((AbstractFormation)_main).Move(x, y);

			if (_formationStrings != null)
			{
				_formationStrings.Move(x, y);
			}
		}

		#endregion
	}//class Cluster
}//namespace

namespace PELTELOR.ElreVia.NWLEditor
{
	using System;
	using System.Diagnostics;
	using System.Windows.Forms;

	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Commands;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Globalization;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.Online;
	using PELTELOR.ElreVia.Core.OnlineHelp;
	using PELTELOR.ElreVia.InputAssistant;
	using PELTELOR.ElreVia.LanguageModelUtilities;
	using PELTELOR.ElreVia.NWLObject;
	using PELTELOR.ElreVia.Utilities;

	#region ExtensionCommands
	
	//
	// INSERT BOX
	//

	/// <summary>
	/// class to insert an eneno conversion box in an FBD or LD network.
	/// </summary>
	[TypeGuid("{FA85EDD6-A520-4f44-8427-0ED1D370952B}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box_with_en_eno.htm")]
    [AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Insert_Box_ENENO.htm")]
    public class InsertFBDBoxENENOCommand : BaseNetworkCommand, IStandardCommand, ICommand
	{
		#region methods
		private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertboxeneno" };

		/// <summary>
		/// Create arguments to execute this command in batch
		/// </summary>
		/// <returns>arguments to execute this command in batch</returns>
		public override string[] CreateBatchArguments()
		{
			NWLEditor editor = Common.FocusedNWLEditor;

			// Existiert eine NWL-Datei im Fokus ?
			if (editor != null)
			{
				LList<string> arguments = new LList<string>();
				IInputAssistantService service = APEnvironment.CreateInputAssistantService();
				Debug.Assert(service != null);
				
				LList<IInputAssistantCategory> categories = new LList<IInputAssistantCategory>();
				IStructuredTypesInputAssistantCategory structuredTypesCategory =
						APEnvironment.CreateStructuredTypesInputAssistantCategory();
				structuredTypesCategory.Name = Strings.Functionblocks;
				structuredTypesCategory.SetFlag(CategoryFlags.InstantiablesOnly, false);
				structuredTypesCategory.POUTypes = new Operator[]{ Operator.FunctionBlock, Operator.ProgInstance };
				categories.Add(structuredTypesCategory);

				categories.Add(APEnvironment.CreatePOUsInputAssistantCategory());                
                categories.Add(editor.Adapter.InputAssistantKeywordsCategory);
                if (!editor.Adapter.IsSafetyBasicPOUObject)
                {
                    categories.Add(editor.Adapter.InputAssistantConversionOperatorsCategory);
                }

				// A null name means the input assistant was cancelled, and then the command
				// produces no batch arguments.
				string strName = service.Invoke(categories.ToArray(), null, null, null, null, null,
					editor.ProjectHandle, editor.ObjectGuid, editor);
				if (strName != null)
				{
					arguments.Add(strName);
					arguments.Add(string.Empty);
					// -1 goes in as the third batch argument; the other commands here pass -3, 2
					// or 1 there.
					arguments.Add((-1).ToString());
					arguments.Add("eneno");
					arguments.Add(string.Empty);

					return editor.GetSelectionAsArgument(arguments, false);
				}
			}
			return null;
		}
		#endregion

		#region ICommand members

		/// <summary>
		/// Get the description.
		/// </summary>
		public string Description
		{
			get
			{
				return Strings.InsertBoxEnEnoCommand_Description;
			}
		}

		/// <summary>
		/// Get the name.
		/// </summary>
		public override string Name
		{
			get
			{
				return Strings.InsertBoxEnEnoCommand_Name;
			}
		}

		/// <summary>
		/// Execute the command in a batch.
		/// </summary>
		/// <param name="editor">Editor that contains the batch.</param>
		/// <param name="arguments">Arguments to the command.</param>
		public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
		{
			InsertBox insertBoxENENO = new InsertBox(editor);
			insertBoxENENO.ByArguments(arguments);
		}//ExecuteBatchSpecific

		/// <summary>
		/// get the posistion
		/// </summary>
		public override Pos OptionalPositionArgument
		{
			get
			{
				NWLEditor editor = Common.FocusedNWLEditor;
				// The focused navigation connector decides the side only when editing offline in
				// the LD view; otherwise the box goes to the left.
				if (editor != null && editor.IsOnline == false && this.Mode == NWLDisplayMode.LD)
				{
					GfxCell gfxCell = editor.FocusedCell;
					if (gfxCell is NWLNavigationConnectorCell)
					{
						return ((NWLNavigationConnectorCell)gfxCell).Position;
					}
				}
				return Pos.Left;
			}
		}

		/// <summary>
		/// Returns true, if the command may be displayed.
		/// </summary>
		/// <param name="bContextMenu"></param>
		public override bool IsVisible(bool bContextMenu)
		{
			// This command never shows in context menus.
			if (bContextMenu) 
				return false;

			NWLEditor editor = Common.NWLEditorInFront;
			if (editor != null && editor.View == NWLDisplayMode.IL)
				return false;

			return Common.IsEditingNWLObject;
		}

		/// <summary>
		/// Get the small icon.
		/// </summary>
		public override System.Drawing.Icon SmallIcon
		{
			get
			{
				return Icons.NWLBoxEnEnoSmall;
			}
		}

		public override bool Enabled
		{
			get
			{
				if (base.Enabled)
				{
					switch(this.Mode)
					{
						//je ne cell ausgewahlt ist soll die Box vorne eingefügt werden ...
						case NWLDisplayMode.FBD:
						case NWLDisplayMode.LD:
						{
							// A network cell qualifies only if insertion at its end is not hidden.
							// A connector qualifies only if it accepts a box. Contact cells are
							// not accepted here, unlike the other insert commands.
							if (  (this._cell is NWLNetworkCell && (((NWLNetworkCell)this._cell).HiddenInsertion & Pos.End) == 0) 
								|| (this._cell is AbstractNWLConnectorCell && ((AbstractNWLConnectorCell)this._cell).AcceptsBox) )
								return true;
						}
							break;
						case NWLDisplayMode.IL:
						default:
							break;
					}
				}
				return false;
			}
		}

		#endregion ICommand members

		#region IBatchCommand members

		/// <summary>
		/// Get the batch command.
		/// </summary>
		public string[] BatchCommand
		{
			get
			{
				return BATCH_COMMAND;
			}
		}
		#endregion IBatchCommand members
	}//class InsertFBDBoxENENOCommand


	//
	// INSERT EXECUTE BOX
	//

	/// <summary>
	///	command insert execute box, insert execute box	
	///	BATCH_COMMAND Network InsertExecuteBox boxtype posUnused
	/// </summary>
	[TypeGuid("{133C60C9-905C-48D2-A19F-E99A38954BA9}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_fbd_il_ld_element_execute.htm")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/cds_cmd_fbd_ld_il_execute.htm")]
    public class InsertExecuteBoxCommand : BaseNetworkCommand, IStandardCommand, ICommand
	{
		#region methods
		private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertexecutebox" };

		/// <summary>
		/// Create arguments to execute this command in batch
		/// </summary>
		/// <returns>arguments to execute this command in batch</returns>
		public override string[] CreateBatchArguments()
		{
			NWLEditor editor = Common.FocusedNWLEditor;

			// Existiert eine NWL-Datei im Fokus ?
			if (editor != null)
			{
				LList<string> arguments = new LList<string>();

				// The name "???" and the number -3 are passed through unchanged to
				// InsertBox.ByArguments, which reads them.
				arguments.Add(Common.EXECUTEBOX_TYPE);
				arguments.Add("???");
				arguments.Add("-3");
				arguments.Add("eneno");
				arguments.Add("");
				arguments.Add(string.Empty);

				return editor.GetSelectionAsArgument(arguments, false);
			}
			return null;
		}
		#endregion

		#region ICommand members

		/// <summary>
		/// Get the description.
		/// </summary>
		public string Description
		{
			get
			{
				return Strings.InsertExecuteBoxCommandDescription;
			}
		}

		/// <summary>
		/// Get the name.
		/// </summary>
		public override string Name
		{
			get
			{
				return Strings.InsertExecuteBoxCommandName;
			}
		}

		/// <summary>
		/// Execute the command in a batch.
		/// </summary>
		/// <param name="editor">Editor that contains the batch.</param>
		/// <param name="arguments">Arguments to the command.</param>
		public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
		{
			InsertBox insertBoxENENO = new InsertBox(editor);
			insertBoxENENO.ByArguments(arguments);
		}//ExecuteBatchSpecific

		/// <summary>
		/// Get the small icon.
		/// </summary>
		public override System.Drawing.Icon SmallIcon
		{
			get
			{
				return Icons.NWLBoxExecute;
			}
		}

		public override bool Enabled
		{
			get
			{
				if (base.Enabled)
				{
					switch(this.Mode)
					{
						//je ne cell ausgewahlt ist soll die Box vorne eingefügt werden ...
						case NWLDisplayMode.FBD:
						case NWLDisplayMode.LD:
						{
							if (  (this._cell is NWLNetworkCell && (((NWLNetworkCell)this._cell).HiddenInsertion & Pos.End) == 0) 
								|| ( (this._cell is NWLContactCell && ((NWLContactCell)this._cell).NoDropBoxes == false)
								|| (this._cell is AbstractNWLConnectorCell && ((AbstractNWLConnectorCell)this._cell).AcceptsBox) ) )
								return true;
						}
							break;
						case NWLDisplayMode.IL:
						default:
							break;
					}
				}
				return false;
			}
		}

		#endregion ICommand members
		#region IBatchCommand members

		/// <summary>
		/// Get the batch command.
		/// </summary>
		public string[] BatchCommand
		{
			get
			{
				return BATCH_COMMAND;
			}
		}
		#endregion IBatchCommand members
	}//class InsertExecuteBoxCommand

	/// <summary>
	/// class to insert a empty eneno box in an FBD or LD network.
	/// </summary>
	[TypeGuid("{3E1A1CDE-F53D-4761-A144-AEB0D3089786}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_empty_box_with_en_eno.htm")]
    [AssociatedOnlineHelpTopic("core.nwleditor.fbdld.chm::/insert_empty_box_eneno.htm")]
    public class InsertEmptyFBDBoxENENOCommand : BaseNetworkCommand, IStandardCommand, ICommand
	{
		#region methods
		private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertemptyboxeneno" };

		/// <summary>
		/// Create arguments to execute this command in batch
		/// </summary>
		/// <returns>arguments to execute this command in batch</returns>
		public override string[] CreateBatchArguments()
		{
			NWLEditor editor = Common.FocusedNWLEditor;

			// Existiert eine NWL-Datei im Fokus ?
			if (editor != null)
			{
				LList<string> arguments = new LList<string>();
				// An empty box uses "???" as placeholders for both the type and the instance.
				arguments.Add("???");
				arguments.Add("???");
				arguments.Add("2");
				arguments.Add("eneno");
				arguments.Add(String.Empty);
				return editor.GetSelectionAsArgument(arguments, false);
			}
			return null;
		}
		#endregion

		#region ICommand members

		/// <summary>
		/// Get the description.
		/// </summary>
		public string Description
		{
			get
			{
				return Strings.InsertBoxEmptyEnEnoCommand_Description;
			}
		}

		/// <summary>
		/// Get the name.
		/// </summary>
		public override string Name
		{
			get
			{
				return Strings.InsertBoxEmptyEnEnoCommand_Name;
			}
		}

		/// <summary>
		/// Execute the command in a batch.
		/// </summary>
		/// <param name="editor">Editor that contains the batch.</param>
		/// <param name="arguments">Arguments to the command.</param>
		public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
		{
			InsertBox insertBoxENENO = new InsertBox(editor);
			insertBoxENENO.ByArguments(arguments);
		}//ExecuteBatchSpecific

		/// <summary>
		/// Get the small icon.
		/// </summary>
		public override System.Drawing.Icon SmallIcon
		{
			get
			{
				return Icons.NWLBoxEmptyEnEnoSmall;
			}
		}

		public override bool Enabled
		{
			get
			{
				if (base.Enabled)
				{
					switch(this.Mode)
					{
						//je ne cell ausgewahlt ist soll die Box vorne eingefügt werden ...
						case NWLDisplayMode.FBD:
						case NWLDisplayMode.LD:
						{
							if (  (this._cell is NWLNetworkCell && (((NWLNetworkCell)this._cell).HiddenInsertion & Pos.End) == 0) 
								|| ( (this._cell is NWLContactCell && ((NWLContactCell)this._cell).NoDropBoxes == false)
								|| (this._cell is AbstractNWLConnectorCell && ((AbstractNWLConnectorCell)this._cell).AcceptsBox) ) )
								return true;
						}
							break;
						case NWLDisplayMode.IL:
						default:
							break;
					}
				}
				return false;
			}
		}

		#endregion ICommand members

		#region IBatchCommand members

		/// <summary>
		/// Get the batch command.
		/// </summary>
		public string[] BatchCommand
		{
			get
			{
				return BATCH_COMMAND;
			}
		}
		#endregion IBatchCommand members
	}//class InsertEmptyFBDBoxENENOCommand

    /// <summary>
    /// class to insert an command to convert box.
    /// </summary>
    [TypeGuid("{E73ED671-B674-4513-8B07-2EC380AB02B9}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
    [AssociatedOnlineHelpTopic("core.nwleditor.fbdld.chm::/insert_box.htm")]
    public class InsertConversionBoxCommand : BaseNetworkCommand, IStandardCommand, ICommand
    {
        #region methods
        private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertconversionbox" };
        
        /// <summary>
        /// Create arguments to execute this command in batch
        /// </summary>
        /// <returns>arguments to execute this command in batch</returns>
        public override string[] CreateBatchArguments()
        {
            NWLEditor editor = Common.FocusedNWLEditor;

            // Existiert eine NWL-Datei im Fokus ?
            if (editor != null)
            {
                LList<string> arguments = new LList<string>();
                arguments.Add("BOOL_TO_INT");
                arguments.Add("???");
                arguments.Add("1");
                arguments.Add("Left");

                return editor.GetSelectionAsArgument(arguments, false);
            }
            return null;
        }
        #endregion

        #region ICommand members

        /// <summary>
        /// Get the description.
        /// </summary>
        public string Description
        {
            get
            {
                return Strings.InsertConversionBoxCommand_Description;
            }
        }

        /// <summary>
        /// Get the name.
        /// </summary>
        public override string Name
        {
            get
            {
                return Strings.InsertConversionBoxCommand_Name;
            }
        }

        /// <summary>
        /// Execute the command in a batch.
        /// </summary>
        /// <param name="editor">Editor that contains the batch.</param>
        /// <param name="arguments">Arguments to the command.</param>
        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            // The arguments are handed to the editor first, and only then to the insertion.
            editor.ProcessConversionBox(arguments);

            InsertBox insertConversionBox = new InsertBox(editor);
            insertConversionBox.ByArguments(arguments);
        }//ExecuteBatchSpecific

        /// <summary>
        /// Get the small icon.
        /// </summary>
        public override System.Drawing.Icon SmallIcon
        {
            get
            {
                return Icons.NWLBoxConversionSmall;
            }
        }

        public override bool Enabled
        {
            get
            {
                if (base.Enabled)
                {
                    switch(this.Mode)
                    {
                            //je ne cell ausgewahlt ist soll die Box vorne eingefügt werden ...
                        case NWLDisplayMode.FBD:
                        case NWLDisplayMode.LD:
                        {
                            if (  (this._cell is NWLNetworkCell && (((NWLNetworkCell)this._cell).HiddenInsertion & Pos.End) == 0) 
                                || ( (this._cell is NWLContactCell && ((NWLContactCell)this._cell).NoDropBoxes == false)
                                || (this._cell is AbstractNWLConnectorCell && ((AbstractNWLConnectorCell)this._cell).AcceptsBox) ) )
                                return true;
                        }
                            break;
                        case NWLDisplayMode.IL:
                        default:
                            break;
                    }
                }
                return false;
            }
        }

        #endregion ICommand members

        #region IBatchCommand members

        /// <summary>
        /// Get the batch command.
        /// </summary>
        public string[] BatchCommand
        {
            get
            {
                return BATCH_COMMAND;
            }
        }
        #endregion IBatchCommand members
    }//class InsertConversionBoxCommand
	#endregion ExtensionCommands
}//namespace
