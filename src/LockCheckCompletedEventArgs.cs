/*
 * Carries the outcome of an asynchronous lock-check service call. LockCheckResult rethrows any
 * error or cancellation stored by the base class, and otherwise returns the first result as a
 * bool.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

[DesignerCategory("code"), GeneratedCode("wsdl", "2.0.50727.42"), DebuggerStepThrough]
public sealed class LockCheckCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal LockCheckCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public bool LockCheckResult()
    {
        base.RaiseExceptionIfNecessary();
        return (bool) this.results[0];
    }
}
