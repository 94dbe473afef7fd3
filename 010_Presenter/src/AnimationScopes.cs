using System;
using System.Collections.Generic;

/// <summary>
/// Collects the animators made while a scope is open, so that whoever opened it can dispose of
/// them all when its animation stops. Animators made outside a scope run on their own.
/// </summary>
internal static class AnimationScopes
{
    [ThreadStatic]
    private static Stack<List<IDisposable>> scopes;

    /// <summary>
    /// Opens a scope; disposing the result closes it.
    /// </summary>
    public static IDisposable BeginSmoothedAnimationContext()
    {
        if (scopes == null)
            scopes = new Stack<List<IDisposable>>();
        scopes.Push(new List<IDisposable>());
        return new Scope();
    }

    /// <summary>
    /// The animators registered in the innermost open scope.
    /// </summary>
    public static IDisposable[] CommitSmoothedAnimationContext()
    {
        return scopes.Peek().ToArray();
    }

    public static void Register(IDisposable animator)
    {
        if (scopes != null && scopes.Count > 0)
            scopes.Peek().Add(animator);
    }

    private class Scope : IDisposable
    {
        public void Dispose()
        {
            scopes.Pop();
        }
    }
}
