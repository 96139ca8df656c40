/*
 * Exercises the network editor's factories for actions, methods, property accessors and
 * transitions through the shared Host: opening objects, running batch network commands, undoing
 * them, reading small icons and driving the compare window. Most tests change an object with a
 * batch command, then read its network count back from the project through the object's
 * Implementation property, found by reflection because the kinds differ. The compare tests open a
 * CompareForm for the editor in front, step to a difference, accept a block or a single network
 * and press OK. They call Host.Pump before reading the object again. Tests that switch the default
 * view set it back to FBD in a finally block.
 */
using System;
using System.Drawing;
using System.Reflection;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.HostStart;
using PELTELOR.ElreVia.NWLEditor;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.ProjectCompare;
using Xunit;

namespace NWLEditor.Tests
{
	/// <summary>
	/// The editor factories of the action, method, property accessor and transition, their icons, and
	/// the diff viewer in the start's compare window; closing the start's editors.
	/// </summary>
	public class FactoryDiffJobsTests
	{
		public FactoryDiffJobsTests()
		{
			// xUnit makes a new instance of the class for every test, so Host.Reset runs once
			// before each one.
			Host.Reset();
		}

		// ---- jobs ----

		[Theory]
		[InlineData("Action", typeof(NWLActionEditorFactory))]
		[InlineData("Method", typeof(NWLMethodEditorFactory))]
		[InlineData("PropertyAccessor", typeof(NWLPropertyAccessorEditorFactory))]
		[InlineData("Transition", typeof(NWLTransitionEditorFactory))]
		public void ObjectOpensThroughItsFactoryAndEditsAsThePOU(string stKind, Type factoryType)
		{
			// SampleGuid reads the property named after the kind, so every InlineData kind must
			// match a SampleProject property; for example, "Method" reads MethodGuid.
			Guid guid = SampleGuid(stKind);
			Assert.IsType(factoryType, Host.Setup.FindEditorFactory(guid));
			PELTELOR.ElreVia.NWLEditor.NWLEditor editor = Host.Open(guid);
			Assert.NotNull(editor);
			Assert.Equal(guid, editor.GetObjectToRead().ObjectGuid);
			// Counted from the object in the project, so the insert and the undo are checked there
			// and not only in the editor.
			int nBefore = Implementation(guid).NetworkList.Length;

			Host.Setup.RunBatchLine("network insertnetwork");
			Assert.Equal(nBefore + 1, Implementation(guid).NetworkList.Length);

			// Undone through the Edit menu's command, so the object is as opened again.
			Assert.True(editor.CanExecuteStandardCommand(Host.Undo));
			editor.ExecuteStandardCommand(Host.Undo);
			Assert.Equal(nBefore, Implementation(guid).NetworkList.Length);
		}

		[Fact]
		public void ClosingTheLastEditorLeavesTheStartRunningAndOpensAgain()
		{
			Host.OpenProgram();
			// At most ten clicks, so the loop ends even if closing leaves an editor in front; in
			// that case the assertion below fails instead of the test looping forever.
			for (int i = 0; i < 10 && Host.Setup.Frame.EditorViewInFront != null; i++)
			{
				Host.ClickMenu("&File", "&Close editor");
			}
			Assert.Null(Host.Setup.Frame.EditorViewInFront);
			Assert.NotNull(Host.OpenProgram());
		}

		[Fact]
		public void FactoryIconFollowsObjectKindAndDefaultView()
		{
			SampleProject p = Host.Setup.Project;
			// Assert.Same compares instances, so the factory must hand out the plug-in's icon
			// fields themselves.
			Assert.Same(Icon("NWLSmall"), SmallIcon(p.ProgramGuid));
			Assert.Same(Icon("NWLActionSmall"), SmallIcon(p.ActionGuid));
			Assert.Same(Icon("NWLPropertySmall"), SmallIcon(p.PropertyAccessorGuid));
			Assert.Same(Icon("NWLTransitionSmall"), SmallIcon(p.TransitionGuid));

			// The view commands write the default view the icon follows.
			Host.Open(p.MethodGuid);
			// Before any view command the method shows the NWL icon, and it must show the same
			// icon again after the finally block sets FBD.
			Assert.Same(Icon("NWLMethodSmall"), SmallIcon(p.MethodGuid));
			try
			{
				Host.Setup.RunBatchLine("network viewasladder");
				Assert.Same(Icon("LDMethodSmall"), SmallIcon(p.MethodGuid));
				Host.Setup.RunBatchLine("network viewasil");
				Assert.Same(Icon("ILMethodSmall"), SmallIcon(p.MethodGuid));
			}
			finally
			{
				// Runs even when an assertion above fails, so the method is always set back to the
				// FBD view before the final check.
				Host.Setup.RunBatchLine("network viewasfbd");
			}
			Assert.Same(Icon("NWLMethodSmall"), SmallIcon(p.MethodGuid));
		}

		[Fact]
		public void CompareShowsCountsAndFinishCommitsTheAcceptedBlock()
		{
			Guid guid = Host.Setup.Project.TransitionGuid;
			PELTELOR.ElreVia.NWLEditor.NWLEditor editor = Host.Open(guid);
			int nOpened = Implementation(guid).NetworkList.Length;
			Host.Setup.RunBatchLine("network insertnetwork");

			using (CompareForm form = ShowCompare())
			{
				// One inserted network is counted as one addition, with nothing deleted or
				// changed.
				Assert.Equal("1 added, 0 deleted, 0 changed", form.CountsText);
				// The accept items are checked only after stepping to the first difference.
				form.NextItem.PerformClick();
				Assert.True(form.AcceptBlockItem.Enabled);
				form.AcceptBlockItem.PerformClick();
				Assert.True(form.Viewer.IsDirty());
				form.OkButton.PerformClick();
			}
			Host.Pump();
			// Accepting the block of the added network and pressing OK removes it, so the count
			// returns to the one seen when the object was opened.
			Assert.Equal(nOpened, Implementation(guid).NetworkList.Length);
			// Checked again through the editor's own object, so the committed state is also what
			// the open editor reads.
			Assert.Equal(nOpened, ((INWLImplementationObject)editor.GetObjectToRead().Object.GetType().GetProperty("Implementation").GetValue(editor.GetObjectToRead().Object)).NetworkList.Length);
		}

		// ---- rules the jobs rest on ----

		[Fact]
		public void SafetyLevelOutranksTheViewAndUnloadedObjectsGetTheGenericIcon()
		{
			ObjectManager om = Host.Setup.ObjectManager;
			const int nProject = 17;
			NWLPOUEditorFactory factory = new NWLPOUEditorFactory();

			// A basic safety POU with the Ld view must still get the safety icon, so the level is
			// checked before the view mode.
			Guid basic = AddPOU(nProject, POULevel.SafetyBasic, "Ld");
			Guid extended = AddPOU(nProject, POULevel.SafetyExtended, "Il");
			Guid standard = AddPOU(nProject, POULevel.Standard, "Ld");
			Guid upperCase = AddPOU(nProject, POULevel.Standard, "LD");
			Assert.Same(Icon("NWLSafetyBasicSmall"), factory.GetSmallIcon(om.GetMetaObjectStub(nProject, basic)));
			Assert.Same(Icon("NWLSafetyExtendedSmall"), factory.GetSmallIcon(om.GetMetaObjectStub(nProject, extended)));
			Assert.Same(Icon("LDSmall"), factory.GetSmallIcon(om.GetMetaObjectStub(nProject, standard)));
			// The view mode is matched case-sensitively.
			Assert.Same(Icon("NWLSmall"), factory.GetSmallIcon(om.GetMetaObjectStub(nProject, upperCase)));

			// Marked as not loaded, the same safety POU falls back to the generic NWL icon.
			om.SetLoaded(nProject, basic, false);
			Assert.Same(Icon("NWLSmall"), factory.GetSmallIcon(om.GetMetaObjectStub(nProject, basic)));
		}

		[Fact]
		public void FactoriesAcceptOnlyTheirKindWithItsEmbeddedObjectsInOrder()
		{
			// The same two embedded types in both orders, so the tests can show that order
			// matters.
			Type[] declAndNwl = { typeof(PELTELOR.ElreVia.VarDeclObject.IVarDeclObject), typeof(INWLImplementationObject) };
			Type[] nwlAndDecl = { typeof(INWLImplementationObject), typeof(PELTELOR.ElreVia.VarDeclObject.IVarDeclObject) };
			Type[] nwlOnly = { typeof(INWLImplementationObject) };

			Assert.True(new NWLMethodEditorFactory().AcceptsObjectType(typeof(PELTELOR.ElreVia.MethodObject.IPOUMethodObject), declAndNwl));
			// With the network before the declaration, the method factory refuses the type.
			Assert.False(new NWLMethodEditorFactory().AcceptsObjectType(typeof(PELTELOR.ElreVia.MethodObject.IPOUMethodObject), nwlAndDecl));
			// An action that comes with a declaration as well as the network is refused.
			Assert.False(new NWLActionEditorFactory().AcceptsObjectType(typeof(PELTELOR.ElreVia.ActionObject.IActionObject), declAndNwl));
			Assert.True(new NWLTransitionEmbeddedDiffViewFactory().AcceptsObjectType(typeof(PELTELOR.ElreVia.TransitionObject.ITransitionObject), nwlOnly));
			// The transition factory refuses an action type even when the embedded types fit a
			// transition.
			Assert.False(new NWLTransitionEditorFactory().AcceptsObjectType(typeof(PELTELOR.ElreVia.ActionObject.IActionObject), nwlOnly));
			// A null list of embedded types gives false rather than an exception.
			Assert.False(new NWLPropertyAccessorEditorFactory().AcceptsObjectType(typeof(PELTELOR.ElreVia.PropertyObject.IPropertyAccessorObject), null));
		}

		[Fact]
		public void AcceptSingleTakesOneNetworkAcceptBlockTogglesTheWholeBlockAndCancelKeepsTheObject()
		{
			Guid guid = Host.Setup.Project.ActionGuid;
			Host.Open(guid);
			int nOpened = Implementation(guid).NetworkList.Length;
			// Two networks are inserted, so accepting a single one can be told apart from
			// accepting the whole block.
			Host.Setup.RunBatchLine("network insertnetworkbelow");
			Host.Setup.RunBatchLine("network insertnetworkbelow");
			Assert.Equal(nOpened + 2, Implementation(guid).NetworkList.Length);
			try
			{
				// Cancel: nothing is written, even with accepted changes.
				using (CompareForm form = ShowCompare())
				{
					Assert.Equal("2 added, 0 deleted, 0 changed", form.CountsText);
					form.NextItem.PerformClick();
					form.AcceptBlockItem.PerformClick();
					Assert.True(form.Viewer.IsDirty());
					form.Close();
				}
				// Still two more than opened, so closing the form without OK wrote nothing back.
				Assert.Equal(nOpened + 2, Implementation(guid).NetworkList.Length);

				// The block accepted and accepted again is open again: nothing to commit.
				using (CompareForm form = ShowCompare())
				{
					form.NextItem.PerformClick();
					form.AcceptBlockItem.PerformClick();
					form.AcceptBlockItem.PerformClick();
					Assert.False(form.Viewer.IsDirty());
					// A single accepted network of the two.
					form.AcceptSingleItem.PerformClick();
					form.OkButton.PerformClick();
				}
				Host.Pump();
				// Only the one accepted network is removed, which leaves one more network than
				// when the action was opened.
				Assert.Equal(nOpened + 1, Implementation(guid).NetworkList.Length);
			}
			finally
			{
				// Runs even when the try part fails: every block that is still different is
				// accepted, so the action goes back to its opened count for the last assertion.
				using (CompareForm form = ShowCompare())
				{
					// Steps until NextItem is disabled, which is how the loop knows no difference
					// is left.
					while (form.NextItem.Enabled)
					{
						form.NextItem.PerformClick();
						form.AcceptBlockItem.PerformClick();
					}
					form.OkButton.PerformClick();
				}
			}
			Assert.Equal(nOpened, Implementation(guid).NetworkList.Length);
		}

		[Fact]
		public void ChangedNetworkCountsAsChangeAndAcceptingItRestoresIt()
		{
			Guid guid = Host.Setup.Project.PropertyAccessorGuid;
			PELTELOR.ElreVia.NWLEditor.NWLEditor editor = Host.Open(guid);
			INetwork network = Implementation(guid).NetworkList[0];
			// The label is part of this text, so setting only a label still changes it.
			string stOpened = NetworkText(network);
			// The first element of the network selected (as find does), then the label set.
			editor.Select(PELTELOR.ElreVia.Utilities.PositionHelper.CombinePosition(network.GetTree(0).Id, 0), 0);
			Host.Pump();
			Host.Setup.RunBatchLine("network insertlabel");
			Host.Pump();
			// The network keeps its place and only its text differs, which the compare below must
			// count as a change, not as an insert plus a delete.
			Assert.NotEqual(stOpened, NetworkText(Implementation(guid).NetworkList[0]));

			using (CompareForm form = ShowCompare())
			{
				Assert.Equal("0 added, 0 deleted, 1 changed", form.CountsText);
				form.NextItem.PerformClick();
				Assert.True(form.AcceptSingleItem.Enabled);
				// Accepting the single changed network puts back the label and text it had when
				// opened.
				form.AcceptSingleItem.PerformClick();
				form.OkButton.PerformClick();
			}
			Host.Pump();
			Assert.Equal(stOpened, NetworkText(Implementation(guid).NetworkList[0]));
		}

		[Fact]
		public void OtherViewModeRejectsTheCompare()
		{
			Guid guid = Host.Setup.Project.MethodGuid;
			Host.Open(guid);
			PELTELOR.ElreVia.Core.Messages.MessageService messages = Host.Setup.MessageService;
			int nShown = messages.Shown.Count;
			// With dialogs off, the message the compare raises must still be counted in Shown, as
			// the assertion inside the form checks.
			messages.ShowDialogs = false;
			Host.Setup.RunBatchLine("network viewasladder");
			try
			{
				using (CompareForm form = ShowCompare())
				{
					Assert.Equal(nShown + 1, messages.Shown.Count);
					// In the ladder view the whole object is counted as one change, but no step or
					// accept is offered and nothing becomes dirty.
					Assert.Equal("0 added, 0 deleted, 1 changed", form.CountsText);
					Assert.False(form.NextItem.Enabled);
					Assert.False(form.AcceptBlockItem.Enabled);
					Assert.False(form.Viewer.IsDirty());
				}
			}
			finally
			{
				messages.ShowDialogs = true;
				// Sets the view back to FBD even when an assertion fails, so later steps see the
				// method's usual view.
				Host.Setup.RunBatchLine("network viewasfbd");
			}
		}

		// ---- helpers ----

		private static Guid SampleGuid(string stKind)
		{
			// If no property has that name, GetProperty returns null and the GetValue call throws.
			return (Guid)typeof(SampleProject).GetProperty(stKind + "Guid").GetValue(Host.Setup.Project);
		}

		/// <summary>The network implementation of the object in the project (whatever its kind).</summary>
		private static INWLImplementationObject Implementation(Guid guid)
		{
			IObject obj = Host.Setup.ObjectManager.GetObjectToRead(Host.Setup.ProjectHandle, guid).Object;
			// An object type without a public Implementation property makes GetProperty return
			// null, so this line throws.
			return (INWLImplementationObject)obj.GetType().GetProperty("Implementation").GetValue(obj);
		}

		private static string NetworkText(INetwork network)
		{
			// The cast throws if the network is not an NWLItem.
			return network.Label + ": " + ((NWLItem)network).GetText();
		}

		/// <summary>The plug-in's icon of that name (the factories hand out these instances).</summary>
		private static Icon Icon(string stName)
		{
			Type icons = typeof(NWLPOUEditorFactory).Assembly.GetType("PELTELOR.ElreVia.NWLEditor.Icons");
			// Looks up a static field, public or not, on the plug-in's Icons type; the factories
			// must return these very instances for Assert.Same to pass.
			return (Icon)icons.GetField(stName, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
		}

		/// <summary>The small icon the object's editor factory gives it, as the start's project tree asks.</summary>
		private static Icon SmallIcon(Guid guid)
		{
			// The cast throws InvalidCastException when the object's factory does not implement
			// IHasDynamicIcons.
			IHasDynamicIcons factory = (IHasDynamicIcons)Host.Setup.FindEditorFactory(guid);
			return factory.GetSmallIcon(Host.Setup.ObjectManager.GetMetaObjectStub(Host.Setup.ProjectHandle, guid));
		}

		private static Guid AddPOU(int nProject, POULevel level, string stViewMode)
		{
			NWLImplementationObject impl = new NWLImplementationObject();
			// Stored exactly as given, which lets the test pass "LD" in upper case to check that
			// the view mode is matched case-sensitively.
			impl.DefaultViewMode = stViewMode;
			Guid guid = Guid.NewGuid();
			PELTELOR.ElreVia.POUObject.POUObject pou = new PELTELOR.ElreVia.POUObject.POUObject(new PELTELOR.ElreVia.VarDeclObject.VarDeclObject("PROGRAM P\n"), impl, level);
			Host.Setup.ObjectManager.AddObject(nProject, Guid.Empty, guid, "P", pou);
			return guid;
		}

		/// <summary>The start's compare window for the editor in front, shown and settled.</summary>
		private static CompareForm ShowCompare()
		{
			// Uses the editor in front, so each compare test opens an editor first and edits it
			// before calling this.
			CompareForm form = CompareForm.Create(Host.Setup, Host.Setup.Frame.EditorViewInFront);
			form.Show();
			Host.Pump();
			// The start shows it modal, so the focus stays in it; shown modeless here, a late update
			// of the editor may take the focus back: the user clicks into the left pane.
			form.Viewer.Panes[0].Focus();
			return form;
		}
	}
}
