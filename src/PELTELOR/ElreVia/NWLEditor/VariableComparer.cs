/*
 * Treats two variables as equal when their names match ignoring case. The hash is built the same
 * way, so hashed collections agree with Equals.
 */
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.NWLEditor
{
    using PELTELOR.ElreVia.Core.LanguageModel;

    class VariableComparer : IEqualityComparer<IVariable2>
    {
        public bool Equals(IVariable2 x, IVariable2 y)
        {
            return String.Equals(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(IVariable2 obj)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Name);
        }
    }
}
