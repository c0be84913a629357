using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

[GeneratedCode("wsdl", "2.0.50727.42"), DesignerCategory("code"), DebuggerStepThrough]
public sealed class UnlockCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal UnlockCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public bool UnlockResult()
    {
        base.RaiseExceptionIfNecessary();
        return (bool) this.results[0];
    }
}
