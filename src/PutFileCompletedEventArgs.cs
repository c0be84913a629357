using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

[GeneratedCode("wsdl", "2.0.50727.42"), DesignerCategory("code"), DebuggerStepThrough]
public sealed class PutFileCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal PutFileCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public bool PutFileResult()
    {
        base.RaiseExceptionIfNecessary();
        return (bool) this.results[0];
    }
}
