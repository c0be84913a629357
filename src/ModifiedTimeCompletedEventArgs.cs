/*
 * Carries the outcome of an asynchronous modified-time service call. ModifiedTimeResult rethrows
 * any stored error or cancellation, and otherwise returns the first result unboxed as a long.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

[DebuggerStepThrough, GeneratedCode("wsdl", "2.0.50727.42"), DesignerCategory("code")]
public sealed class ModifiedTimeCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal ModifiedTimeCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public long ModifiedTimeResult()
    {
        base.RaiseExceptionIfNecessary();
        return (long) this.results[0];
    }
}
