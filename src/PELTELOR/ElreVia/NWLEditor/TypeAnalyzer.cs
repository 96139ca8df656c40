/*
 * Walks a box tree as a visitor to find the data type at the current selection, leaving the answer
 * in Type, which is null if no visit sets it. Operands report their own type. Boxes give the
 * instance type, an output type or an input type, depending on where the selection sits. Assigns,
 * demuxes and parallels pass the walk on to the relevant child tree. Output and input types are
 * then qualified with a library namespace where the language model calls for it. Reusing an
 * instance carries over Type and the subnetwork index, and the parallel visit tests Type for null.
 */
using System;
using System.Linq;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.OnlineUI;

namespace PELTELOR.ElreVia.NWLEditor
{
    class TypeAnalyzer : IBoxTreeVisitor4
    {
        #region Fields

        private readonly NWLCurrentSelection _nwlCurSel;
        private readonly int _nProjectHandle;
        private readonly Guid _guidObject;
        /// <summary>
        /// Starts as the selection's network item index and is moved to a branch source when a
        /// demux without input redirects the walk.
        /// </summary>
        private int _nActualSubnetwork;

        #endregion

        #region Constructor

        public TypeAnalyzer(NWLCurrentSelection nwlCurSel, int nProjectHandle, Guid guidObject)
        {
            Type = null;
            _nwlCurSel = nwlCurSel;
            _nProjectHandle = nProjectHandle;
            _guidObject = guidObject;
            _nActualSubnetwork = nwlCurSel.IndexNetworkItem;
        }

        #endregion

        /// <summary>
        /// Later visits overwrite this value, and a box visit may leave it unchanged when no index
        /// matches.
        /// </summary>
        public string Type { get; private set; }

        public void VisitOperand(IBoxTreeOperand ibto)
        {
            Type = ibto.Operand.Type;
        }

        public void VisitBox(IBoxTreeBox ibtb)
        {
            // Stays null when the work object is not an operand, which the output branch below
            // treats the same as an l-value; an IOperand that is not an IOperand2 counts as not an
            // l-value and so takes the input branch.
            bool? bIsLValue = null;
            if (_nwlCurSel.WorkObject is IOperand)
            {
                if (_nwlCurSel.WorkObject is IOperand2)
                    bIsLValue = (_nwlCurSel.WorkObject as IOperand2).IsLValue;
                else
                    bIsLValue = false;
            }


            string[] astTypeSignature, astTypeOutput;
            if (_nwlCurSel.PositionInBox == PositionInBox.Instance)
            {
                Type = ibtb.BoxType;
                // For call operators the type is cut to its prefix. Common.GetTypePrefix is tried
                // first; if it yields nothing, the last dotted part is removed, so "A.B.M" becomes
                // "A.B". A type with no dot, or with only a leading one, stays as it is.
                if (ibtb.CallType == Operator.CallOperator || ibtb.CallType == Operator.CallOperatorRef)
                {
                    string resultType = Common.GetTypePrefix(Type, _guidObject);
                    if (!string.IsNullOrEmpty(resultType))
                    {
                        Type = resultType;
                    }
                    else
                    {
                        int last = Type.LastIndexOf('.');
                        if (last > 0) Type = Type.Substring(0, last);
                    }
                }
            }
            else
            {
                Common.GetBoxTypes(ibtb, Guid.Empty, out astTypeSignature, out astTypeOutput);

                if (!bIsLValue.HasValue || (bIsLValue.HasValue && bIsLValue.Value))
                {
                    // if the box is the selection's parent, use the selected output index, else the box's main output
                    int i = -1;
                    // When the clicked item sits in this very box, the selected output index is
                    // used, otherwise the box's main output. If neither applies, i stays -1 and
                    // Type is left as it was.
                    if (ibtb.Id == _nwlCurSel.Parent.Id)
                        i = _nwlCurSel.IndexInParent;
                    else
                    {
                        int? mainOutIndex = Common.GetBoxMainOutputIndex(ibtb);
                        if (mainOutIndex.HasValue)
                            i = mainOutIndex.Value;
                    }

                    // current target operand is box output, return box output type
                    if (i != -1 && i < astTypeOutput.Length)
                        Type = astTypeOutput[i];
                }
                else
                {
                    // Only the upper bound is checked. A type such as "INT[REF]" is cut to "INT",
                    // while a marker at position 0 is kept.
                    if (_nwlCurSel.IndexInParent < astTypeSignature.Length)
                    {
                        Type = astTypeSignature[_nwlCurSel.IndexInParent];
                        // delete non-const marker
                        int i = Type.IndexOf("[REF]");
                        if (i > 0) Type = Type.Substring(0, i);
                    }
                }

                // try to prepend libname prefix
                Type = MaxbeAddLibPrefix(ibtb, Type, _guidObject);
            }
        }

        public void VisitAssign(IBoxTreeAssign ibta)
        {
            ibta.RValue.Visit(this);
        }

        public void VisitDemux(IBoxTreeDemux ibtdm)
        {
            // if demux has an Input, use it
            if (ibtdm.Input != null)
            {
                ibtdm.Input.Visit(this);
            }
            else
            {
                // if demux is located below an group-fork, use the type of the output which has been clicked on ...
                BranchExplorer objExpl = new BranchExplorer(_nwlCurSel.CurrentNetwork);
                // Without an input, the demux takes the type of the tree that feeds its input
                // branch; if there is no such branch, Type stays as it was. Updating the
                // subnetwork index before visiting lets a chain of such demuxes be followed tree
                // by tree.
                BranchInformation objInfo = Common.GetInputBranchBySource(objExpl.Branches, _nActualSubnetwork);
                if (objInfo == null)
                    return;
                _nActualSubnetwork = objInfo.Source;
                // ... else the demux tree can be retrieved by the source from it's input branch
                _nwlCurSel.CurrentNetwork.GetTree(_nActualSubnetwork).Visit(this);
            }
        }

        public void VisitMux(IBoxTreeMux ibtm)
        {
        }

        public void Visit(IBoxTreeTerminator ibtt)
        {
            // nothing to do
        }

        public void Visit(IBoxTreeParallel ibtp)
        {
            if (ibtp.Input != null)
                ibtp.Input.Visit(this);

            // Trees are visited only when the input left no type, and the loop does not stop
            // early, so the last tree that sets Type decides.
            if (Type == null)
            {
                foreach (IBoxTree ibt in ibtp.Trees)
                    ibt.Visit(this);
            }
        }

        /// <summary>
        /// A unique match by name decides the library. With several matches or none, the parent
        /// box's own unique signature picks the match in the same library; if none matches,
        /// currentType is returned. Any exception also yields currentType unchanged.
        /// </summary>
        private string MaxbeAddLibPrefix(IBoxTreeBox parent, string currentType, Guid callingObjectGuid)
        {
            try
            {
                IPreCompileContext pcc;
                APEnvironment.LanguageModelMgr.FindSignature(callingObjectGuid, out pcc);
                int? iProjectHandle = APEnvironment.Engine.Projects?.PrimaryProject?.Handle;

                if (pcc != null && iProjectHandle.HasValue)
                {
                    // look for signatures with the currentType
                    ISignature[] signatures = APEnvironment.LanguageModelMgr.FindSignaturesByName(iProjectHandle.Value, callingObjectGuid, currentType);

                    if (signatures == null) return currentType;

                    if (signatures.Length == 1) // found unique signature with currentType
                    {
                        return GetLibPrefixOrDefault(signatures[0], pcc, currentType);
                    }

                    // look for signatures with the parent
                    ISignature[] sigsParent = APEnvironment.LanguageModelMgr.FindSignaturesByName(iProjectHandle.Value, callingObjectGuid, parent.BoxType);

                    if (sigsParent != null && sigsParent.Length == 1 && sigsParent[0].LibraryPath != null) // found unique signature with parent type
                    {
                        ISignature rightSig = signatures.FirstOrDefault(s => s.LibraryPath == sigsParent[0].LibraryPath);
                        return GetLibPrefixOrDefault(rightSig, pcc, currentType);
                    }
                }
            }
            catch { } // just return currentType ...

            return currentType;
        }

        private string GetLibPrefixOrDefault(ISignature signType, IPreCompileContext pcc, string currentType)
        {
            // A prefix is added only when the precompile context offers an ILibraryTable3, the
            // signature has a library path, and that library is qualified-only. A namespace "Lib"
            // then turns "TON" into "Lib.TON".
            IPreCompileContext12 pc12 = pcc as IPreCompileContext12;
            ILibraryTable3 libTable = pc12?.LibraryTable as ILibraryTable3;
            string stLibPrefix = string.Empty;

            if (libTable != null && !string.IsNullOrEmpty(signType?.LibraryPath))
            {
                if (libTable.GetQualifiedOnly(pcc, signType.LibraryPath))
                {
                    // qualified only! get namespace: maybe differs to lib name
                    stLibPrefix = libTable.GetNamespaceOfLibrary(signType.LibraryPath, pc12);
                }

                if (!string.IsNullOrEmpty(stLibPrefix))
                {
                    return stLibPrefix + "." + currentType;
                }
            }
            return currentType;
        }
    }
}
