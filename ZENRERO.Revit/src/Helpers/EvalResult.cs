/*
 * Holds an exception and an untyped result; both methods overwrite this same instance and return
 * it, so calls can be chained.
 */
using System;

namespace ZENRERO.Revit.Helpers
{
    class EvalResult
    {
        internal EvalResult InitializeWithType<T>()
        {
            Logger.LogDebug($"EvalResult.InitializeWithType");
            ex = null;
            // A reference type stores null here; a value type such as int is boxed as 0.
            result = default(T);
            return this;
        }
        internal EvalResult New<T>(Exception ex, T result)
        {
            Logger.LogDebug($"EvalResult.New");
            this.ex = ex;
            this.result = result;
            return this;
        }
        internal Exception ex = null;
        internal object result = null;
    }
}
