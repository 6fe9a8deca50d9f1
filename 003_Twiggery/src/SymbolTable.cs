/*
 * Keeps shared name-to-number tables for the compiler. Variables, functions and strings each get a
 * dense index from 0, in first-seen order, and variables can also be looked up by index. One
 * instance is created on the first GetInstance call, so every caller sees the same tables until
 * Initialize clears them all. Temporary variable names come from a reusable pool of GUID-based
 * names that are handed out in order and rewound by ResetRandomUniqueVariable.
 */
namespace Twiggery
{
    using System.Collections.Generic;

    public sealed class SymbolTable
    {
        private static SymbolTable self;

        private Dictionary<string, int> symbolTableVariable;
        /// <summary>
        /// Reverse of symbolTableVariable, mapping index to name, and filled in step with it so
        /// GetVariableUsage can answer by index.
        /// </summary>
        private Dictionary<int, string> symbolTableVariableEx;
        private Dictionary<string, int> symbolTableFunction;
        private Dictionary<string, int> symbolTableString;
        /// <summary>
        /// Pool of temporary names that survives resets; symbolRndVarInUse counts how many have
        /// been handed out since the last reset.
        /// </summary>
        private List<string> symbolTableRandomVariable;
        private int symbolRndVarInUse;

        private SymbolTable()
        {
            symbolTableVariable = new Dictionary<string, int>();
            symbolTableVariableEx = new Dictionary<int, string>();
            symbolTableFunction = new Dictionary<string, int>();
            symbolTableString = new Dictionary<string, int>();
            symbolTableRandomVariable = new List<string>();
        }

        public static SymbolTable GetInstance()
        {
            if (null == self)
            {
                self = new SymbolTable();
            }

            return self;
        }

        public void Initialize()
        {
            symbolTableVariable.Clear();
            symbolTableVariableEx.Clear();
            symbolTableFunction.Clear();
            symbolTableString.Clear();
            symbolTableRandomVariable.Clear();
            symbolRndVarInUse = 0;
        }

        public int GetVariableIndex(string var)
        {
            int ret;
            // An unknown name takes the current count as its index, so indexes stay 0..Count-1:
            // "a" gets 0, "b" gets 1, and "a" again returns 0.
            if (!symbolTableVariable.TryGetValue(var, out ret))
            {
                ret = symbolTableVariable.Count;
                symbolTableVariable.Add(var, ret);
                symbolTableVariableEx.Add(ret, var);
            }

            return ret;
        }

        public int GetVariableCount()
        {
            return symbolTableVariable.Count;
        }

        public string GetVariableUsage(int index)
        {
            string ret = string.Empty;
            // An index that was never assigned yields an empty string instead of an exception.
            if (symbolTableVariableEx.ContainsKey(index))
            {
                ret = symbolTableVariableEx[index];
            }

            return ret;
        }

        public int GetFunctionIndex(string var)
        {
            int ret;
            if (!symbolTableFunction.TryGetValue(var, out ret))
            {
                ret = symbolTableFunction.Count;
                symbolTableFunction.Add(var, ret);
            }

            return ret;
        }

        public int GetStringIndex(string var)
        {
            int ret;
            if (!symbolTableString.TryGetValue(var, out ret))
            {
                ret = symbolTableString.Count;
                symbolTableString.Add(var, ret);
            }

            return ret;
        }

        /// <summary>
        /// Get Random Variable
        /// </summary>
        /// <returns>
        /// Random variable. System.Guid string as dummy variable name.
        /// </returns>
        public string GetRandomUniqueVariable()
        {
            symbolRndVarInUse++;
            // A new name is made only when the pool is shorter than the number in use, so after a
            // reset the first call returns the same name as the first call before it.
            if (symbolTableRandomVariable.Count < symbolRndVarInUse)
            {
                string ret = "VAR_" + System.Guid.NewGuid().ToString("N");
                symbolTableRandomVariable.Add(ret);
            }

            return symbolTableRandomVariable[symbolRndVarInUse - 1];
        }

        public void ResetRandomUniqueVariable()
        {
            symbolRndVarInUse = 0;
        }
    }
}
