/*
 * Carries the outcome of an asynchronous revision service call. RevisionResult rethrows any error
 * or cancellation stored by the base class, and otherwise returns the first result unboxed as an
 * int.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

[DesignerCategory("code"), GeneratedCode("wsdl", "2.0.50727.42"), DebuggerStepThrough]
public sealed class RevisionCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal RevisionCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public int RevisionResult()
    {
        base.RaiseExceptionIfNecessary();
        return (int) this.results[0];
    }
}
