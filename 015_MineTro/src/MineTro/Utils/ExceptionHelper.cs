/*
 * Flattens an exception into a lazy, depth-first sequence: the exception itself, then each loader
 * exception of a ReflectionTypeLoadException expanded recursively, then its inner exception chain.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security;

namespace MineTro.Utils
{
    public static class ExceptionHelper
    {
        public static IEnumerable<Exception> GetAllExceptions(this Exception ex)
        {
            // A null exception yields nothing, so null entries in the loader exceptions add no
            // items.
            if (ex == null)
                yield break;
            yield return ex;
            if (ex is ReflectionTypeLoadException)
            {
                ReflectionTypeLoadException rtle = (ReflectionTypeLoadException)ex;
                foreach (Exception item in rtle.LoaderExceptions)
                {
                foreach (var i in ExceptionHelper.GetAllExceptions(item))
                                  yield return i;
                 }
            }
            if (ex.InnerException != null)
            {
                foreach (var i in ExceptionHelper.GetAllExceptions(ex.InnerException))
                    yield return i;
            }
        }
    }
}
