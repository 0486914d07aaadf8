/*
 * Keeps a stack of logging scope states for each async flow. Push links a new scope to the current
 * one, GetScopes walks from the innermost scope outward, and disposing a scope restores its
 * parent.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace PelsaRex.LibX.Console.Logging
{
    /// <summary>
    /// 用來追蹤 logger scope 堆疊（async local）
    /// </summary>
    public class LoggerScopeProvider
    {
        /// <summary>
        /// With AsyncLocal, a Push inside an awaited child flow is not seen by its caller, while
        /// the caller's scopes stay visible inside the child.
        /// </summary>
        private readonly AsyncLocal<Scope> _currentScope = new AsyncLocal<Scope>();

        public IDisposable Push(object state)
        {
            var parent = _currentScope.Value;
            var newScope = new Scope(this, state, parent);
            _currentScope.Value = newScope;
            return newScope;
        }

        public IEnumerable<object> GetScopes()
        {
            var current = _currentScope.Value;
            while (current != null)
            {
                yield return current.State;
                current = current.Parent;
            }
        }

        private void Pop(Scope scope)
        {
            // Only the current scope is popped; disposing one that is not the innermost changes
            // nothing.
            if (_currentScope.Value == scope)
            {
                _currentScope.Value = scope.Parent;
            }
        }

        private class Scope : IDisposable
        {
            private readonly LoggerScopeProvider _provider;
            public object State { get; }
            public Scope Parent { get; }

            public Scope(LoggerScopeProvider provider, object state, Scope parent)
            {
                _provider = provider;
                State = state;
                Parent = parent;
            }

            public void Dispose()
            {
                _provider.Pop(this);
            }
        }
    }
}
